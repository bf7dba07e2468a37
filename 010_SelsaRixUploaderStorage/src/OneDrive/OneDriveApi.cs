using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RestSharp;
using SelsaRix.InternalLogger;
using SelsaRix.UploaderStorage.Models;
using SelsaRix.UploaderStorage.OneDrive.Models;

namespace SelsaRix.UploaderStorage.OneDrive
{
    /// <summary>
    /// Client for the OneDrive endpoints of Microsoft Graph that OneDriveStorage uses: the app root
    /// folder, search, folder creation, simple upload and upload sessions.
    /// </summary>
    public class OneDriveApi : BaseApi
    {
        private static readonly string BASE_URL = StorageUrl.Of("https://graph.microsoft.com/v1.0");

        private const string APPROOT_ENDPOINT = "/me/drive/special/approot";
        private const string SEARCH_ENDPOINT = "/me/drive/items/{itemId}/search(q='{query}')";
        private const string CHILDREN_ENDPOINT = "/me/drive/items/{itemId}/children";
        private const string CONTENT_ENDPOINT = "/me/drive/items/{itemId}:/{fileName}:/content";
        private const string UPLOAD_SESSION_ENDPOINT = "/me/drive/items/{itemId}:/{fileName}:/createUploadSession";

        public OneDriveApi(string token)
            : base(BASE_URL, token)
        {
        }

        protected override string Authorization => "Bearer " + Token;

        /// <summary>
        /// The application's own folder; the service creates it on first use.
        /// </summary>
        public OneDriveItem GetAppRootFolder()
        {
            return ExecuteRequest<OneDriveItem>(InitRequest(APPROOT_ENDPOINT));
        }

        /// <summary>
        /// Items under the folder (at any depth) whose name contains the text.
        /// </summary>
        public List<OneDriveItem> GetItems(string folderId, string name)
        {
            string resource = SEARCH_ENDPOINT.Replace("{itemId}", folderId)
                .Replace("{query}", Uri.EscapeDataString(name.Replace("'", "''")));
            return ExecuteRequest<OneDriveItemList>(InitRequest(resource))?.Value;
        }

        public OneDriveItem CreateFolder(string parentId, string name)
        {
            RestRequest request = InitRequest(CHILDREN_ENDPOINT.Replace("{itemId}", parentId), Method.POST);
            request.AddParameter("application/json", JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "name", name },
                { "folder", new Dictionary<string, object>() },
                { "@microsoft.graph.conflictBehavior", "fail" }
            }), ParameterType.RequestBody);
            return ExecuteRequest<OneDriveItem>(request);
        }

        /// <summary>
        /// One request upload; an existing file of that name gets a new version.
        /// </summary>
        public OneDriveItem UploadFile(string parentId, string fileName, byte[] content)
        {
            RestRequest request = InitRequest(ItemPath(CONTENT_ENDPOINT, parentId, fileName), Method.PUT);
            request.AddParameter("application/octet-stream", content, ParameterType.RequestBody);
            return ExecuteRequest<OneDriveItem>(request);
        }

        public OneDriveUploadSession CreateUploadSession(string parentId, string fileName)
        {
            RestRequest request = InitRequest(ItemPath(UPLOAD_SESSION_ENDPOINT, parentId, fileName), Method.POST);
            request.AddParameter("application/json", JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "item", new Dictionary<string, object> { { "@microsoft.graph.conflictBehavior", "replace" } } }
            }), ParameterType.RequestBody);
            return ExecuteRequest<OneDriveUploadSession>(request);
        }

        /// <summary>
        /// Sends the bytes at startIndex of a file of totalLength bytes. Returns the item once the last
        /// chunk is in, and null while more chunks are expected.
        /// </summary>
        public OneDriveItem UploadChunk(string uploadUrl, byte[] chunk, long startIndex, long totalLength)
        {
            // The upload URL is absolute and carries its own authorization, so no token is sent.
            var request = new RestRequest(uploadUrl, Method.PUT);
            request.AddHeader("Content-Range", string.Format("bytes {0}-{1}/{2}", startIndex, startIndex + chunk.Length - 1, totalLength));
            request.AddParameter("application/octet-stream", chunk, ParameterType.RequestBody);
            Log.Trace("OneDriveApi.UploadChunk(). start:'{0}'. size:'{1}'. total:'{2}'", startIndex, chunk.Length, totalLength);

            OneDriveItem item = ExecuteRequest<OneDriveItem>(request);
            return string.IsNullOrEmpty(item?.Id) ? null : item;
        }

        private static string ItemPath(string endpoint, string parentId, string fileName)
        {
            return endpoint.Replace("{itemId}", parentId).Replace("{fileName}", Uri.EscapeDataString(fileName));
        }
    }
}
