/*
 * Onshape owner kinds, written by StringEnumConverter as the digit strings "0" to "2". Undefined
 * is 100 and is written as the string "null".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace SelsaRix.UploaderStorage.Onshape.Models.User
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum OnshapeOwnerType
    {
        [EnumMember(Value = "0")]
        User,
        [EnumMember(Value = "1")]
        Company,
        [EnumMember(Value = "2")]
        Onshape,
        [EnumMember(Value = "null")]
        Undefined = 100
    }
}
