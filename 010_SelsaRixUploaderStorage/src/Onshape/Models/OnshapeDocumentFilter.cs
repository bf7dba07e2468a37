/*
 * Onshape document filter values. StringEnumConverter writes each one as its EnumMember string, a
 * digit, so MyDocs is sent as "0".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace SelsaRix.UploaderStorage.Onshape.Models
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum OnshapeDocumentFilter
    {
        [EnumMember(Value = "0")]
        MyDocs,
        [EnumMember(Value = "1")]
        Created,
        [EnumMember(Value = "2")]
        Shared,
        [EnumMember(Value = "3")]
        Trash,
        [EnumMember(Value = "4")]
        Public,
        [EnumMember(Value = "5")]
        Recent,
        [EnumMember(Value = "6")]
        ByOwner,
        [EnumMember(Value = "7")]
        ByCompany,
        /// <summary>
        /// ByTeam is set to 9 so its number matches its string. No member uses 8.
        /// </summary>
        [EnumMember(Value = "9")]
        ByTeam = 9,
        /// <summary>
        /// Undefined is 100 and is written as the string "null", not as a JSON null.
        /// </summary>
        [EnumMember(Value = "null")]
        Undefined = 100
    }
}
