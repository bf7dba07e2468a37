/*
 * One file entry of an upload request, with its source id, naming data, parent link, path and
 * type.
 */
using System.Runtime.Serialization;

namespace SelsaRix.UploaderWcfServiceLibrary
{
  [DataContract]
  public class UploadFile
  {
    [DataMember(EmitDefaultValue = false, IsRequired = true)]
    public string sourceId;
    [DataMember(EmitDefaultValue = false, IsRequired = false)]
    public string nameId;
    [DataMember(EmitDefaultValue = false, IsRequired = false)]
    public string partNumber;
    [DataMember(EmitDefaultValue = false, IsRequired = false)]
    public string parentId;
    [DataMember(EmitDefaultValue = false, IsRequired = true)]
    public string filePath;
    [DataMember(EmitDefaultValue = false, IsRequired = false)]
    public string fileType;
    /// <summary>
    /// Unlike the other members, delete is written even when false, and input without it fails.
    /// </summary>
    [DataMember(EmitDefaultValue = true, IsRequired = true)]
    public bool delete;
  }
}
