/*
 * Maps Google Drive kind strings to enum values through EnumMember. It has no converter attribute,
 * so the strings apply only where one is configured.
 */
using System.Runtime.Serialization;

namespace SelsaRix.UploaderStorage.GoogleDrive.Models;

public enum EGoogleKind
{
    [EnumMember(Value = "drive#fileList")]
    FileList,
    [EnumMember(Value = "drive#file")]
    File,
    [EnumMember(Value = "drive#user")]
    User,
    [EnumMember(Value = "drive#permission")]
    Permission
}
