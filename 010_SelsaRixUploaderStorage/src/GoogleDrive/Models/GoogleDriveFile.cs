/*
 * Newtonsoft.Json data classes that map Google Drive file, file-list and user JSON onto C#
 * properties, each JsonProperty naming the camelCase JSON key. GoogleDriveStorage reads Files from
 * a list result and uses Id and WebViewLink from each file. Keys absent from the JSON leave the
 * property at its default: null for strings, lists and nullable times, false for bools.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
namespace SelsaRix.UploaderStorage.GoogleDrive.Models {
	/// <summary>
	/// Kind is shared by every derived class, so files, lists and users all carry the response's
	/// kind string.
	/// </summary>
	public class GoogleDriveBase {
		[JsonProperty("kind")]
		public string Kind { get; set; }
	}
	public class GoogleDriveFile : GoogleDriveBase {
		[JsonProperty("id")]
		public string Id { get; set; }
		[JsonProperty("name")]
		public string Name { get; set; }
		[JsonProperty("mimeType")]
		public string MimeType { get; set; }
		/// <summary>
		/// Holds parent folder ids; GoogleDriveFileMetadata fills the same key with the parentId
		/// passed when creating.
		/// </summary>
		[JsonProperty("parents")]
		public List<string> Parents { get; set; }
		[JsonProperty("trashed")]
		public bool Trashed { get; set; }
		[JsonProperty("version")]
		public string Version { get; set; }
		[JsonProperty("webContentLink")]
		public string WebContentLink { get; set; }
		[JsonProperty("webViewLink")]
		public string WebViewLink { get; set; }
		[JsonProperty("iconLink")]
		public string IconLink { get; set; }
		[JsonProperty("hasThumbnail")]
		public bool HasThumbnail { get; set; }
		[JsonProperty("thumbnailVersion")]
		public string ThumbnailVersion { get; set; }
		[JsonProperty("viewedByMe")]
		public bool ViewedByMe { get; set; }
		/// <summary>
		/// Non-nullable: a missing createdTime leaves DateTime.MinValue rather than null.
		/// </summary>
		[JsonProperty("createdTime")]
		public DateTime CreatedTime { get; set; }
		[JsonProperty("modifiedTime")]
		public DateTime ModifiedTime { get; set; }
		/// <summary>
		/// Nullable, so an absent value stays null and can be told apart from a real time.
		/// </summary>
		[JsonProperty("modifiedByMeTime")]
		public DateTime? ModifiedByMeTime { get; set; }
		[JsonProperty("modifiedByMe")]
		public bool ModifiedByMe { get; set; }
		[JsonProperty("owners")]
		public List<GoogleDriveUser> Owners { get; set; }
		[JsonProperty("lastModifyingUser")]
		public GoogleDriveUser LastModifyingUser { get; set; }
		[JsonProperty("shared")]
		public bool Shared { get; set; }
		[JsonProperty("ownedByMe")]
		public bool OwnedByMe { get; set; }
		[JsonProperty("viewersCanCopyContent")]
		public bool ViewersCanCopyContent { get; set; }
		[JsonProperty("writersCanShare")]
		public bool WritersCanShare { get; set; }
		[JsonProperty("permissionIds")]
		public List<string> PermissionIds { get; set; }
		[JsonProperty("originalFilename")]
		public string OriginalFilename { get; set; }
		[JsonProperty("fullFileExtension")]
		public string FullFileExtension { get; set; }
		[JsonProperty("fileExtension")]
		public string FileExtension { get; set; }
		[JsonProperty("md5Checksum")]
		public string Md5Checksum { get; set; }
		/// <summary>
		/// Size and QuotaBytesUsed are kept as strings; callers must parse them before doing
		/// arithmetic.
		/// </summary>
		[JsonProperty("size")]
		public string Size { get; set; }
		[JsonProperty("quotaBytesUsed")]
		public string QuotaBytesUsed { get; set; }
		[JsonProperty("headRevisionId")]
		public string HeadRevisionId { get; set; }
		[JsonProperty("isAppAuthorized")]
		public bool IsAppAuthorized { get; set; }
		[JsonProperty("viewedByMeTime")]
		public DateTime? ViewedByMeTime { get; set; }
		[JsonProperty("folderColorRgb")]
		public string FolderColorRgb { get; set; }
		[JsonProperty("thumbnailLink")]
		public string ThumbnailLink { get; set; }
		[JsonProperty("sharedWithMeTime")]
		public DateTime? SharedWithMeTime { get; set; }
		[JsonProperty("sharingUser")]
		public GoogleDriveUser SharingUser { get; set; }
	}

	/// <summary>
	/// Search result wrapper, internal to this assembly; GoogleDriveStorage takes Files[0] as the
	/// match.
	/// </summary>
	internal class GoogleDriveFileList : GoogleDriveBase {
		[JsonProperty("incompleteSearch")]
		public bool IncompleteSearch { get; set; }
		/// <summary>
		/// Null when the response has no files key, which is why callers check it before Count.
		/// </summary>
		[JsonProperty("files")]
		public List<GoogleDriveFile> Files { get; set; }
	}
	/// <summary>
	/// Describes an owner, last modifier or sharer attached to a file.
	/// </summary>
	public class GoogleDriveUser : GoogleDriveBase {
		[JsonProperty("displayName")]
		public string DisplayName { get; set; }
		[JsonProperty("me")]
		public bool Me { get; set; }
		[JsonProperty("permissionId")]
		public string PermissionId { get; set; }
		[JsonProperty("emailAddress")]
		public string EmailAddress { get; set; }
		[JsonProperty("photoLink")]
		public string PhotoLink { get; set; }
	}
}
