/*
 * Kinds of Box items. StringEnumConverter makes Newtonsoft read and write them as their lowercase
 * EnumMember strings, such as "upload_session".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace SelsaRix.UploaderStorage.BoxCom.Models
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum BoxComItemType
    {
        [EnumMember(Value = "file")]
        File,
        [EnumMember(Value = "folder")]
        Folder,
        [EnumMember(Value = "upload_session")]
        UploadSession,
    }
}
