namespace SelsaRix.Monitor.UploaderServiceReference {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="DataStatus", Namespace="http://schemas.datacontract.org/2004/07/SelsaRix.UploaderWcfServiceLibrary")]
    public enum DataStatus : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        New = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InProgress = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Created = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Rejected = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InternalError = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Failed = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Exists = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Completed = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Warning = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SourceVersionChanged = 10,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Active = 11,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Pending = 12,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Anticipated = 13,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="EStorageType", Namespace="http://schemas.datacontract.org/2004/07/SelsaRix.UploaderStorage")]
    public enum EStorageType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Undefined = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Dropbox = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GoogleDrive = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Onshape = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OnshapeDemoC = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        A360 = 10,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OneDrive = 15,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BoxCom = 20,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SelsaRix = 30,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ForgeSelsaRix = 40,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SelsaRixStorage = 45,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="EUploadStatus", Namespace="http://schemas.datacontract.org/2004/07/SelsaRix.UploaderWcfServiceLibrary")]
    public enum EUploadStatus : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        New = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InProgress = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Uploaded = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Shared = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RefUpdated = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RefError = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UploadError = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FileError = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AuthorizationError = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InsufficientStorage = 9,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="UploaderServiceReference.IUploaderService")]
    public interface IUploaderService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUploaderService/SendData", ReplyAction="http://tempuri.org/IUploaderService/SendDataResponse")]
        void SendData(UploadConfiguration configuration, System.Collections.Generic.Dictionary<string, UploadFile[]> uploadFiles, System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> linkMapping);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUploaderService/SendData", ReplyAction="http://tempuri.org/IUploaderService/SendDataResponse")]
        System.Threading.Tasks.Task SendDataAsync(UploadConfiguration configuration, System.Collections.Generic.Dictionary<string, UploadFile[]> uploadFiles, System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> linkMapping);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUploaderService/UploadFiles", ReplyAction="http://tempuri.org/IUploaderService/UploadFilesResponse")]
        bool UploadFiles(UploadFilesRequest data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUploaderService/UploadFiles", ReplyAction="http://tempuri.org/IUploaderService/UploadFilesResponse")]
        System.Threading.Tasks.Task<bool> UploadFilesAsync(UploadFilesRequest data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUploaderService/GetUploads", ReplyAction="http://tempuri.org/IUploaderService/GetUploadsResponse")]
        GetUploadsState GetUploads();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUploaderService/GetUploads", ReplyAction="http://tempuri.org/IUploaderService/GetUploadsResponse")]
        System.Threading.Tasks.Task<GetUploadsState> GetUploadsAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUploaderService/ClearUploadsData", ReplyAction="http://tempuri.org/IUploaderService/ClearUploadsDataResponse")]
        void ClearUploadsData();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUploaderService/ClearUploadsData", ReplyAction="http://tempuri.org/IUploaderService/ClearUploadsDataResponse")]
        System.Threading.Tasks.Task ClearUploadsDataAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUploaderService/SetActiveState", ReplyAction="http://tempuri.org/IUploaderService/SetActiveStateResponse")]
        void SetActiveState(bool state);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUploaderService/SetActiveState", ReplyAction="http://tempuri.org/IUploaderService/SetActiveStateResponse")]
        System.Threading.Tasks.Task SetActiveStateAsync(bool state);
    }
}
