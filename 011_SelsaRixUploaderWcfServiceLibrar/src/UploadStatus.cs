/*
 * Response shapes describing upload state. GetUploadsState combines the service status and
 * version, the warn, error and fatal message counts, the data entries and the per-file entries.
 * UploadDataStatus carries a URL, a BOM type and data entries.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Web;
using SelsaRix.GarmeTia.Models.Session;
using SelsaRix.UploaderStorage.Models;
using SelsaRix.UploaderWcfServiceLibrary.Models;

namespace SelsaRix.UploaderWcfServiceLibrary
{
  public class UploadDataStatus
  {
    [DataMember]
    public string selsaRixUrl;
    [DataMember]
    public string bomType;
    [DataMember]
    public List<UploadDataInfo> data;
  }

  [DataContract]
  public class UploadDataInfo
  {
    [DataMember]
    public string name;
    [DataMember]
    public string displayName;
    [DataMember]
    public DataType type;
    [DataMember]
    public DataStatus state;
    [DataMember]
    public string toolTip;
    /// <summary>
    /// A numeric timestamp, unlike UploadFileInfo.dateAdded, which is a DateTime.
    /// </summary>
    [DataMember]
    public long dateAdded;
    [DataMember]
    public string id;
  }

  [DataContract]
  public class UploadFileInfo
  {
    [DataMember]
    public EStorageType storage;
    [DataMember]
    public string name;
    [DataMember]
    public EUploadStatus status;
    [DataMember]
    public string comment;
    [DataMember]
    public DateTime dateAdded;
  }

  [DataContract]
  public class GetUploadsState
  {
    [DataMember]
    public bool activeStatus;
    [DataMember]
    public string serviceVersion;
    [DataMember]
    public string selsaRixUrl;
    [DataMember]
    public string bomType;
    [DataMember]
    public int warnMessageCount;
    [DataMember]
    public int errorMessageCount;
    [DataMember]
    public int fatalMessageCount;

    /// <summary>
    /// This initializer only runs for instances built with new. DataContractSerializer skips
    /// constructors and field initializers, so a deserialized object missing this member keeps it
    /// null.
    /// </summary>
    [DataMember]
    public List<UploadDataInfo> data = new List<UploadDataInfo>();

    [DataMember]
    public List<UploadFileInfo> files = new List<UploadFileInfo>();
  }
}
