/*
 * Top-level upload request bundling the configuration, the request and BOM document ids, the
 * project name, the target storage and the list of files.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelsaRix.UploaderStorage.Models;

namespace SelsaRix.UploaderWcfServiceLibrary
{
  [DataContract]
  public class UploadFilesRequest
  {
    [DataMember(EmitDefaultValue = false, IsRequired = true)]
    public UploadConfiguration configuration;
    [DataMember(EmitDefaultValue = false, IsRequired = true)]
    public string requestId;
    [DataMember(EmitDefaultValue = false, IsRequired = true)]
    public string bomDocumentId;
    [DataMember(EmitDefaultValue = false, IsRequired = false)]
    public string bomDocumentType;
    [DataMember(EmitDefaultValue = false, IsRequired = true)]
    public string projectName;
    /// <summary>
    /// Emitted even at its default, so the enum's zero member is still sent instead of being
    /// dropped from the message.
    /// </summary>
    [DataMember(EmitDefaultValue = true, IsRequired = true)]
    public EStorageType storageType;
    [DataMember(EmitDefaultValue = false, IsRequired = true)]
    public List<UploadFile> files;
  }
}
