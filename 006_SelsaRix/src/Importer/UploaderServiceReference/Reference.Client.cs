namespace SelsaRix.Importer.UploaderServiceReference {
    using System.Runtime.Serialization;
    using System;
    
    // The data contracts and the client of the background uploader's IUploaderService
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
        public SelsaRix.Importer.UploaderServiceReference.UploadConfiguration configuration;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false)]
        public string requestId;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false)]
        public string bomDocumentId;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string bomDocumentType;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false)]
        public string projectName;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public SelsaRix.Importer.UploaderServiceReference.EStorageType storageType;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false)]
        public SelsaRix.Importer.UploaderServiceReference.UploadFile[] files;
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="DataType", Namespace="http://schemas.datacontract.org/2004/07/SelsaRix.UploaderWcfServiceLibrary.Models")]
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
    [System.Runtime.Serialization.DataContractAttribute(Name="DataStatus", Namespace="http://schemas.datacontract.org/2004/07/SelsaRix.UploaderWcfServiceLibrary.Models")]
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
        public SelsaRix.Importer.UploaderServiceReference.DataType type;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SelsaRix.Importer.UploaderServiceReference.DataStatus state;
        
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
        public SelsaRix.Importer.UploaderServiceReference.EStorageType storage;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string name;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SelsaRix.Importer.UploaderServiceReference.EUploadStatus status;
        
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
        public SelsaRix.Importer.UploaderServiceReference.UploadDataInfo[] data;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SelsaRix.Importer.UploaderServiceReference.UploadFileInfo[] files;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IUploaderServiceChannel : SelsaRix.Importer.UploaderServiceReference.IUploaderService, System.ServiceModel.IClientChannel {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class UploaderServiceClient : System.ServiceModel.ClientBase<SelsaRix.Importer.UploaderServiceReference.IUploaderService>, SelsaRix.Importer.UploaderServiceReference.IUploaderService {
        
        public UploaderServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public void SendData(SelsaRix.Importer.UploaderServiceReference.UploadConfiguration configuration, System.Collections.Generic.Dictionary<string, SelsaRix.Importer.UploaderServiceReference.UploadFile[]> uploadFiles, System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> linkMapping) {
            base.Channel.SendData(configuration, uploadFiles, linkMapping);
        }
        
        public System.Threading.Tasks.Task SendDataAsync(SelsaRix.Importer.UploaderServiceReference.UploadConfiguration configuration, System.Collections.Generic.Dictionary<string, SelsaRix.Importer.UploaderServiceReference.UploadFile[]> uploadFiles, System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> linkMapping) {
            return base.Channel.SendDataAsync(configuration, uploadFiles, linkMapping);
        }
        
        public bool UploadFiles(SelsaRix.Importer.UploaderServiceReference.UploadFilesRequest data) {
            return base.Channel.UploadFiles(data);
        }
        
        public System.Threading.Tasks.Task<bool> UploadFilesAsync(SelsaRix.Importer.UploaderServiceReference.UploadFilesRequest data) {
            return base.Channel.UploadFilesAsync(data);
        }
        
        public SelsaRix.Importer.UploaderServiceReference.GetUploadsState GetUploads() {
            return base.Channel.GetUploads();
        }
        
        public System.Threading.Tasks.Task<SelsaRix.Importer.UploaderServiceReference.GetUploadsState> GetUploadsAsync() {
            return base.Channel.GetUploadsAsync();
        }
        
        public void ClearUploadsData() {
            base.Channel.ClearUploadsData();
        }
        
        public void SetActiveState(bool state) {
            base.Channel.SetActiveState(state);
        }
        
        public System.Threading.Tasks.Task SetActiveStateAsync(bool state) {
            return base.Channel.SetActiveStateAsync(state);
        }
    }
}
