// Small replacement of the Dropbox.Api client for DropboxStorage (010): DropboxClient, its Files routes (upload,
// upload session) and Sharing routes (shared links), sending the Dropbox v2 HTTP calls. With SELSARIX_STORAGE_URL set
// the calls go to that server (the storage replacement, stubs/StorageServer) under the Dropbox host names; not the real SDK.
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Dropbox.Api.Files;
using Dropbox.Api.Sharing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dropbox.Api
{
    public class DropboxClient : IDisposable
    {
        private readonly HttpClient http = new HttpClient();
        private readonly string apiUrl = Host("api.dropboxapi.com");
        private readonly string contentUrl = Host("content.dropboxapi.com");

        public DropboxClient(string oauth2AccessToken)
        {
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", oauth2AccessToken);
            Files = new FilesRoutes(this);
            Sharing = new SharingRoutes(this);
        }

        public FilesRoutes Files { get; }
        public SharingRoutes Sharing { get; }

        public void Dispose() => http.Dispose();

        private static string Host(string host)
        {
            var server = Environment.GetEnvironmentVariable("SELSARIX_STORAGE_URL");
            return string.IsNullOrEmpty(server) ? "https://" + host : server.TrimEnd('/') + "/" + host;
        }

        /// <summary>An RPC call: JSON argument in the body, JSON answer.</summary>
        internal Task<JObject> Rpc(string route, object arg) =>
            Send(apiUrl + "/2/" + route, new StringContent(JsonConvert.SerializeObject(arg), Encoding.UTF8, "application/json"));

        /// <summary>A content upload: JSON argument in the Dropbox-API-Arg header, the bytes in the body.</summary>
        internal Task<JObject> Upload(string route, object arg, Stream body)
        {
            var content = new StreamContent(body);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            content.Headers.Add("Dropbox-API-Arg", JsonConvert.SerializeObject(arg));
            return Send(contentUrl + "/2/" + route, content);
        }

        private async Task<JObject> Send(string url, HttpContent content)
        {
            using (var response = await http.PostAsync(url, content).ConfigureAwait(false))
            {
                var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                    throw new ApiException((int)response.StatusCode, text);
                return string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
            }
        }
    }

    /// <summary>A call the server refused; the message is its answer.</summary>
    public class ApiException : Exception
    {
        public ApiException(int status, string body) : base($"Dropbox call failed ({status}): {body}") { StatusCode = status; }
        public int StatusCode { get; }
    }
}

namespace Dropbox.Api.Files
{
    public class FilesRoutes
    {
        private readonly DropboxClient client;
        internal FilesRoutes(DropboxClient client) { this.client = client; }

        public async Task<FileMetadata> UploadAsync(string path, WriteMode mode, bool autorename, DateTime? clientModified, bool mute, Stream body)
        {
            var answer = await client.Upload("files/upload", new { path, mode = mode.Tag, autorename, mute }, body).ConfigureAwait(false);
            return answer.ToObject<FileMetadata>();
        }

        public async Task<UploadSessionStartResult> UploadSessionStartAsync(bool close, Stream body)
        {
            var answer = await client.Upload("files/upload_session/start", new { close }, body).ConfigureAwait(false);
            return answer.ToObject<UploadSessionStartResult>();
        }

        public Task UploadSessionAppendV2Async(UploadSessionCursor cursor, bool close, Stream body) =>
            client.Upload("files/upload_session/append_v2", new { cursor, close }, body);

        public async Task<FileMetadata> UploadSessionFinishAsync(UploadSessionCursor cursor, CommitInfo commit, Stream body)
        {
            var answer = await client.Upload("files/upload_session/finish", new { cursor, commit }, body).ConfigureAwait(false);
            return answer.ToObject<FileMetadata>();
        }
    }

    /// <summary>What to do when a file is already at the path; only overwrite is used.</summary>
    public class WriteMode
    {
        [JsonProperty(".tag")] public string Tag { get; }
        private WriteMode(string tag) { Tag = tag; }

        public static class Overwrite
        {
            public static readonly WriteMode Instance = new WriteMode("overwrite");
        }
    }

    public class FileMetadata
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("path_display")] public string PathDisplay { get; set; }
        [JsonProperty("rev")] public string Rev { get; set; }
        [JsonProperty("size")] public ulong Size { get; set; }
    }

    public class UploadSessionStartResult
    {
        [JsonProperty("session_id")] public string SessionId { get; set; }
    }

    /// <summary>Where the next chunk goes: the session and the number of bytes sent so far.</summary>
    public class UploadSessionCursor
    {
        public UploadSessionCursor(string sessionId, ulong offset) { SessionId = sessionId; Offset = offset; }
        [JsonProperty("session_id")] public string SessionId { get; }
        [JsonProperty("offset")] public ulong Offset { get; }
    }

    public class CommitInfo
    {
        public CommitInfo(string path, WriteMode mode) { Path = path; Mode = mode.Tag; }
        [JsonProperty("path")] public string Path { get; }
        [JsonProperty("mode")] public string Mode { get; }
    }
}

namespace Dropbox.Api.Sharing
{
    public class SharingRoutes
    {
        private readonly DropboxClient client;
        internal SharingRoutes(DropboxClient client) { this.client = client; }

        public async Task<ListSharedLinksResult> ListSharedLinksAsync(string path, string cursor, bool directOnly)
        {
            var answer = await client.Rpc("sharing/list_shared_links", new { path, cursor, direct_only = directOnly }).ConfigureAwait(false);
            return answer.ToObject<ListSharedLinksResult>();
        }

        public async Task<SharedLinkMetadata> CreateSharedLinkWithSettingsAsync(string path, SharedLinkSettings settings)
        {
            var answer = await client.Rpc("sharing/create_shared_link_with_settings", new { path, settings }).ConfigureAwait(false);
            return answer.ToObject<SharedLinkMetadata>();
        }
    }

    public class ListSharedLinksResult
    {
        [JsonProperty("links")] public System.Collections.Generic.List<SharedLinkMetadata> Links { get; set; }
        [JsonProperty("has_more")] public bool HasMore { get; set; }
    }

    public class SharedLinkMetadata
    {
        [JsonProperty("url")] public string Url { get; set; }
        [JsonProperty("path_lower")] public string PathLower { get; set; }
    }

    /// <summary>Who may open a link; AsPublic is the public visibility.</summary>
    public class RequestedVisibility
    {
        public RequestedVisibility() : this(null) { }
        private RequestedVisibility(string tag) { Tag = tag; }
        [JsonProperty(".tag")] public string Tag { get; }
        public RequestedVisibility AsPublic => new RequestedVisibility("public");
    }

    public class SharedLinkSettings
    {
        public SharedLinkSettings(RequestedVisibility requestedVisibility) { RequestedVisibility = requestedVisibility?.Tag; }
        [JsonProperty("requested_visibility")] public string RequestedVisibility { get; }
    }
}
