using Newtonsoft.Json;
using SelsaRix.UploaderStorage.A360.Models.Relationship;
using System;

namespace SelsaRix.UploaderStorage.A360.Models.Folder
{
    /// <summary>
    /// Used for folders, items, versions and storage objects alike; Type tells them apart.
    /// </summary>
    public class A360Item : A360Object
    {
        [JsonProperty("attributes")]
        public A360ItemAttributes Attributes { get; set; }

        [JsonProperty("relationships")]
        public A360ItemRelationships Relationships { get; set; }
    }

    /// <summary>
    /// Extra fields of items and versions; none are set on requests except the names.
    /// </summary>
    public class A360ItemAttributes : A360Attributes
    {
        /// <summary>
        /// The user-friendly name of an item in its project.
        /// This is a legacy string that is no longer used on the field.
        /// The displayName field now stores this information. 
        /// For example: "fileName.dwg".
        /// </summary>
        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        /// <summary>
        /// The date and time when the item was created.
        /// The timestamp uses ISO 8601 format and UTC time:
        /// YYYY-MM-DDTHH:mm:ss.sssZ.
        /// </summary>
        [JsonProperty("createTime")]
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// The unique identifier generated for the user upon account creation and
        /// recorded in the user's Autodesk profile.
        /// </summary>
        [JsonProperty("createUserId")]
        public string CreateUserId { get; set; }

        /// <summary>
        /// The name of the user who created the item.
        /// </summary>
        [JsonProperty("createUserName")]
        public string CreateUserName { get; set; }

        /// <summary>
        /// The time stamp when the item was last modified.
        /// The timestamp uses ISO 8601 format and UTC time: YYYY-MM-DDTHH:mm:ss.sssZ.
        /// </summary>
        [JsonProperty("lastModifiedTime")]
        public DateTime LastModifiedTime { get; set; }

        /// <summary>
        /// The unique identifier generated for the user upon account creation and
        /// recorded in the user's Autodesk profile.
        /// </summary>
        [JsonProperty("lastModifiedUserId")]
        public string LastModifiedUserId { get; set; }

        /// <summary>
        /// The name of the user who last modified the item.
        /// </summary>
        [JsonProperty("lastModifiedUserName")]
        public string LastModifiedUserName { get; set; }

        /// <summary>
        /// An incremental number representing the current version of an item 
        /// assigned when the item is first created and updated automatically 
        /// each time a new version is created.
        /// The number returned as a string. 
        /// </summary>
        [JsonProperty("versionNumber")]
        public long VersionNumber { get; set; }

        /// <summary>
        /// The Multipurpose Internet Mail Extension (MIME) type of the item.
        /// A MIME type identifies the format of a web document.
        /// MIME is a standard that prevents ambiguity
        /// when transferring files from one system to another.
        /// This field can be stored with the extension schema type.
        /// For example: application/autocad
        /// </summary>
        [JsonProperty("mimeType")]
        public string MimeType { get; set; }

        /// <summary>
        /// The size of the file in bytes.
        /// This field can be stored with the extension schema type.
        /// </summary>
        [JsonProperty("storageSize")]
        public long StorageSize { get; set; }

        /// <summary>
        /// The type of the entity.
        /// This field can be stored with the extension schema type.
        /// For example: drawing
        /// </summary>
        [JsonProperty("fileType")]
        public string FileType { get; set; }

    }
}
