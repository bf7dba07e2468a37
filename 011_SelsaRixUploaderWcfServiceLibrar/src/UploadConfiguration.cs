/*
 * Wire contract for the login, target folder and optional upload settings a client sends.
 * Deserializing fails if any of the three connection members is absent. Every member is left out
 * of serialized output at its default value, so a null string or a false flag is never written.
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;

namespace SelsaRix.UploaderWcfServiceLibrary
{
  [DataContract]
  public class UploadConfiguration
  {
    /// <summary>
    /// Required but not emitted when null: serializing an instance whose value here is null throws
    /// rather than writing the member.
    /// </summary>
    [DataMember(EmitDefaultValue = false, IsRequired = true)]
    public string selsaRixUrl;
    [DataMember(EmitDefaultValue = false, IsRequired = true)]
    public string selsaRixLogin;
    [DataMember(EmitDefaultValue = false, IsRequired = true)]
    public string selsaRixPassword;

    [DataMember(EmitDefaultValue = false, IsRequired = false)]
    public string folderPath;
    [DataMember(EmitDefaultValue = false, IsRequired = false)]
    public string storageSettings;
    [DataMember(EmitDefaultValue = false, IsRequired = false)]
    public string bomType;
    [DataMember(EmitDefaultValue = false, IsRequired = false)]
    public string cloudType;

    [DataMember(EmitDefaultValue = false, IsRequired = false)]
    public bool viewsGeneration;

    [DataMember(EmitDefaultValue = false, IsRequired = false)]
    public string viewColumnFilter;

    [DataMember(EmitDefaultValue = false, IsRequired = false)]
    public string namingDictionary;

    [DataMember(EmitDefaultValue = false, IsRequired = false)]
    public bool useBetaFeatures;

    [DataMember(EmitDefaultValue = false, IsRequired = false)]
    public bool ignoreResults;
  }
}
