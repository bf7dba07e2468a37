namespace SelsaRix.Monitor.UploaderServiceReference {
    using System.Runtime.Serialization;
    using System;
    
    // The rest of the service reference (the enums and IUploaderService are in Reference.cs): the
    // data contracts and the client of the background uploader's IUploaderService
    // (SelsaRix.UploaderWcfServiceLibrary), with arrays for its collections.
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="UploadConfiguration", Namespace="http://schemas.datacontract.org/2004/07/SelsaRix.UploaderWcfServiceLibrary")]
    [System.SerializableAttribute()]
    public partial class UploadConfiguration : object {
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false)]
        public string selsaRixUrl;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false)]
        public string selsaRixLogin;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false)]
        public string selsaRixPassword;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string folderPath;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string storageSettings;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string bomType;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string cloudType;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public bool viewsGeneration;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string viewColumnFilter;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string namingDictionary;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public bool useBetaFeatures;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public bool ignoreResults;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="UploadFile", Namespace="http://schemas.datacontract.org/2004/07/SelsaRix.UploaderWcfServiceLibrary")]
    [System.SerializableAttribute()]
    public partial class UploadFile : object {
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false)]
        public string sourceId;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string nameId;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string partNumber;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string parentId;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false)]
        public string filePath;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string fileType;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public bool delete;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="UploadFilesRequest", Namespace="http://schemas.datacontract.org/2004/07/SelsaRix.UploaderWcfServiceLibrary")]
    [System.SerializableAttribute()]
    public partial class UploadFilesRequest : object {
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false)]
        public SelsaRix.Monitor.UploaderServiceReference.UploadConfiguration configuration;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false)]
        public string requestId;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false)]
        public string bomDocumentId;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string bomDocumentType;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false)]
        public string projectName;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public SelsaRix.Monitor.UploaderServiceReference.EStorageType storageType;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false)]
        public SelsaRix.Monitor.UploaderServiceReference.UploadFile[] files;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="DataType", Namespace="http://schemas.datacontract.org/2004/07/SelsaRix.GarmeTia.Models.Session")]
    public enum DataType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BOM = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Catalog = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        View = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Project = 3,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="UploadDataInfo", Namespace="http://schemas.datacontract.org/2004/07/SelsaRix.UploaderWcfServiceLibrary")]
    [System.SerializableAttribute()]
    public partial class UploadDataInfo : object {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string name;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string displayName;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SelsaRix.Monitor.UploaderServiceReference.DataType type;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SelsaRix.Monitor.UploaderServiceReference.DataStatus state;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string toolTip;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public long dateAdded;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string id;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="UploadFileInfo", Namespace="http://schemas.datacontract.org/2004/07/SelsaRix.UploaderWcfServiceLibrary")]
    [System.SerializableAttribute()]
    public partial class UploadFileInfo : object {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SelsaRix.Monitor.UploaderServiceReference.EStorageType storage;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string name;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SelsaRix.Monitor.UploaderServiceReference.EUploadStatus status;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string comment;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime dateAdded;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="GetUploadsState", Namespace="http://schemas.datacontract.org/2004/07/SelsaRix.UploaderWcfServiceLibrary")]
    [System.SerializableAttribute()]
    public partial class GetUploadsState : object {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool activeStatus;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string serviceVersion;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string selsaRixUrl;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string bomType;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int warnMessageCount;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int errorMessageCount;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int fatalMessageCount;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SelsaRix.Monitor.UploaderServiceReference.UploadDataInfo[] data;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SelsaRix.Monitor.UploaderServiceReference.UploadFileInfo[] files;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IUploaderServiceChannel : SelsaRix.Monitor.UploaderServiceReference.IUploaderService, System.ServiceModel.IClientChannel {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class UploaderServiceClient : System.ServiceModel.ClientBase<SelsaRix.Monitor.UploaderServiceReference.IUploaderService>, SelsaRix.Monitor.UploaderServiceReference.IUploaderService {
        
        public UploaderServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public void SendData(SelsaRix.Monitor.UploaderServiceReference.UploadConfiguration configuration, System.Collections.Generic.Dictionary<string, SelsaRix.Monitor.UploaderServiceReference.UploadFile[]> uploadFiles, System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> linkMapping) {
            base.Channel.SendData(configuration, uploadFiles, linkMapping);
        }
        
        public System.Threading.Tasks.Task SendDataAsync(SelsaRix.Monitor.UploaderServiceReference.UploadConfiguration configuration, System.Collections.Generic.Dictionary<string, SelsaRix.Monitor.UploaderServiceReference.UploadFile[]> uploadFiles, System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> linkMapping) {
            return base.Channel.SendDataAsync(configuration, uploadFiles, linkMapping);
        }
        
        public bool UploadFiles(SelsaRix.Monitor.UploaderServiceReference.UploadFilesRequest data) {
            return base.Channel.UploadFiles(data);
        }
        
        public System.Threading.Tasks.Task<bool> UploadFilesAsync(SelsaRix.Monitor.UploaderServiceReference.UploadFilesRequest data) {
            return base.Channel.UploadFilesAsync(data);
        }
        
        public SelsaRix.Monitor.UploaderServiceReference.GetUploadsState GetUploads() {
            return base.Channel.GetUploads();
        }
        
        public System.Threading.Tasks.Task<SelsaRix.Monitor.UploaderServiceReference.GetUploadsState> GetUploadsAsync() {
            return base.Channel.GetUploadsAsync();
        }
        
        public void ClearUploadsData() {
            base.Channel.ClearUploadsData();
        }
        
        public System.Threading.Tasks.Task ClearUploadsDataAsync() {
            return base.Channel.ClearUploadsDataAsync();
        }
        
        public void SetActiveState(bool state) {
            base.Channel.SetActiveState(state);
        }
        
        public System.Threading.Tasks.Task SetActiveStateAsync(bool state) {
            return base.Channel.SetActiveStateAsync(state);
        }
    }
}
