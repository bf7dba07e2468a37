using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SelsaRix.UploaderStorage.Models;

namespace SelsaRix.UploaderStorage.OneDrive.Models
{
    /// <summary>
    /// A drive item (file or folder) as the OneDrive API returns it. Folder is set only for folders.
    /// </summary>
    public class OneDriveItem
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("webUrl")]
        public string WebUrl { get; set; }
        [JsonProperty("size")]
        public long Size { get; set; }
        [JsonProperty("folder")]
        public OneDriveFolder Folder { get; set; }
        [JsonProperty("file")]
        public OneDriveFile File { get; set; }
        [JsonProperty("parentReference")]
        public OneDriveItemReference ParentReference { get; set; }
    }

    public class OneDriveFolder
    {
        [JsonProperty("childCount")]
        public int ChildCount { get; set; }
    }

    public class OneDriveFile
    {
        [JsonProperty("mimeType")]
        public string MimeType { get; set; }
    }

    public class OneDriveItemReference
    {
        [JsonProperty("id")]
        public string Id { get; set; }
    }

    /// <summary>
    /// List answers wrap their items in "value".
    /// </summary>
    internal class OneDriveItemList
    {
        [JsonProperty("value")]
        public List<OneDriveItem> Value { get; set; }
    }

    /// <summary>
    /// A resumable upload: chunks are PUT to UploadUrl, which needs no token.
    /// </summary>
    public class OneDriveUploadSession
    {
        [JsonProperty("uploadUrl")]
        public string UploadUrl { get; set; }
        [JsonProperty("expirationDateTime")]
        public DateTime? ExpirationDateTime { get; set; }
        [JsonProperty("nextExpectedRanges")]
        public List<string> NextExpectedRanges { get; set; }
    }

    public class OneDriveApiException : ApiException
    {
        public OneDriveApiException(string format, params object[] args)
            : base(format, args)
        {
        }
    }
}
