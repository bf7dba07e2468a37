/*
 * Lists the Google Workspace MIME types, each mapped through EnumMember to its
 * "application/vnd.google-apps.*" string, so Drive metadata can be matched to a document, folder
 * or media kind. Like EGoogleKind, it has no converter attribute, so the strings apply only where
 * a string enum converter is set up.
 */
using System.Runtime.Serialization;

namespace SelsaRix.UploaderStorage.GoogleDrive.Models;

public enum EGoogleMimeType
{
    [EnumMember(Value = "application/vnd.google-apps.document")]
    GoogleDocs,
    [EnumMember(Value = "application/vnd.google-apps.drawing")]
    GoogleDrawing,
    [EnumMember(Value = "application/vnd.google-apps.file")]
    GoogleDriveFile,
    /// <summary>
    /// Drive marks folders with this MIME type, so this value separates folders from files.
    /// </summary>
    [EnumMember(Value = "application/vnd.google-apps.folder")]
    GoogleDriveFolder,
    [EnumMember(Value = "application/vnd.google-apps.form")]
    GoogleForms,
    [EnumMember(Value = "application/vnd.google-apps.fusiontable")]
    GoogleFusionTables,
    [EnumMember(Value = "application/vnd.google-apps.map")]
    GoogleMyMaps,
    [EnumMember(Value = "application/vnd.google-apps.presentation")]
    GoogleSlides,
    [EnumMember(Value = "application/vnd.google-apps.script")]
    GoogleAppsScripts,
    [EnumMember(Value = "application/vnd.google-apps.site")]
    GoogleSites,
    [EnumMember(Value = "application/vnd.google-apps.spreadsheet")]
    GoogleSheets,
    [EnumMember(Value = "application/vnd.google-apps.photo")]
    Photo,
    [EnumMember(Value = "application/vnd.google-apps.video")]
    Video,
    [EnumMember(Value = "application/vnd.google-apps.audio")]
    Audio,
    /// <summary>
    /// Unknown is not first: its numeric value is 14, and a default EGoogleMimeType is GoogleDocs,
    /// which is 0.
    /// </summary>
    [EnumMember(Value = "application/vnd.google-apps.unknown")]
    Unknown,
    [EnumMember(Value = "application/vnd.google-apps.drive-sdk")]
    SdkShortcut
}
