/*
 * Onshape element kinds, mapped through EnumMember to uppercase strings such as "PARTSTUDIO". It
 * has no converter attribute, unlike OnshapeDocumentFilter.
 */
using System.Runtime.Serialization;

namespace SelsaRix.UploaderStorage.Onshape.Models.Element;

public enum EElementType
{
    [EnumMember(Value = "PARTSTUDIO")]
    PartStudio,  
    [EnumMember(Value = "ASSEMBLY")]
    Assembly,           
    [EnumMember(Value = "APPLICATION")]        
    Application,           
    [EnumMember(Value = "BLOB")]
    Blob
}
