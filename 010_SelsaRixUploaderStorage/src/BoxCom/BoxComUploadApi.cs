using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
using RestSharp;
using SelsaRix.UploaderStorage.BoxCom.Models;
using SelsaRix.UploaderStorage.Models;

namespace SelsaRix.UploaderStorage.BoxCom
{
    /// <summary>
    /// Client for the Box upload host: one-request uploads of a new file or a new version, and chunked
    /// upload sessions (create, send parts, commit with the SHA-1 of the whole file).
    /// </summary>
    public class BoxComUploadApi : BaseApi
    {
        private static readonly string BASE_URL = StorageUrl.Of("https://upload.box.com/api/2.0");

        private const string FILES_CONTENT_ENDPOINT = "/files/content";
        private const string FILE_CONTENT_ENDPOINT = "/files/{fileId}/content";
        private const string SESSIONS_ENDPOINT = "/files/upload_sessions";
        private const string FILE_SESSIONS_ENDPOINT = "/files/{fileId}/upload_sessions";
        private const string SESSION_ENDPOINT = "/files/upload_sessions/{sessionId}";
        private const string SESSION_COMMIT_ENDPOINT = "/files/upload_sessions/{sessionId}/commit";

        public BoxComUploadApi(string token)
            : base(BASE_URL, token)
        {
        }

        protected override string Authorization => "Bearer " + Token;

        public BoxComItem UploadFile(byte[] content, string fileName, string folderId)
        {
            return Upload(FILES_CONTENT_ENDPOINT, new { name = fileName, parent = new { id = folderId } }, content, fileName);
        }

        public BoxComItem UploadFileVersion(byte[] content, string fileId)
        {
            return Upload(FILE_CONTENT_ENDPOINT.Replace("{fileId}", fileId), new { }, content, "file");
        }

        public BoxComSession CreateFileUploadSession(string fileName, string folderId, long fileSize)
        {
            RestRequest request = InitRequest(SESSIONS_ENDPOINT, Method.POST);
            request.AddParameter("application/json", JsonConvert.SerializeObject(new { folder_id = folderId, file_size = fileSize, file_name = fileName }), ParameterType.RequestBody);
            return ExecuteRequest<BoxComSession>(request);
        }

        public BoxComSession CreateVersionUploadSession(string fileName, string fileId, long fileSize)
        {
            RestRequest request = InitRequest(FILE_SESSIONS_ENDPOINT.Replace("{fileId}", fileId), Method.POST);
            request.AddParameter("application/json", JsonConvert.SerializeObject(new { file_size = fileSize, file_name = fileName }), ParameterType.RequestBody);
            return ExecuteRequest<BoxComSession>(request);
        }

        /// <summary>
        /// Sends one part at the given offset; the Digest header carries the part's SHA-1.
        /// </summary>
        public BoxComSessionPart UploadSessionChunk(string sessionId, byte[] part, long offset, long totalSize)
        {
            RestRequest request = InitRequest(SESSION_ENDPOINT.Replace("{sessionId}", sessionId), Method.PUT);
            using (var sha1 = SHA1.Create())
            {
                request.AddHeader("Digest", "sha=" + Convert.ToBase64String(sha1.ComputeHash(part)));
            }
            request.AddHeader("Content-Range", string.Format("bytes {0}-{1}/{2}", offset, offset + part.Length - 1, totalSize));
            request.AddParameter("application/octet-stream", part, ParameterType.RequestBody);
            return ExecuteRequest<BoxComPartAnswer>(request)?.Part;
        }

        /// <summary>
        /// Ends the session; digest is the Base64 SHA-1 of the whole file. Returns the file.
        /// </summary>
        public BoxComItem CommitFileUploadSession(string sessionId, List<BoxComSessionPart> parts, string digest)
        {
            RestRequest request = InitRequest(SESSION_COMMIT_ENDPOINT.Replace("{sessionId}", sessionId), Method.POST);
            request.AddHeader("Digest", "sha=" + digest);
            request.AddParameter("application/json", JsonConvert.SerializeObject(new { parts }), ParameterType.RequestBody);
            return ExecuteRequest<BoxComCollection>(request)?.Entries?.FirstOrDefault();
        }

        /// <summary>
        /// Multipart upload: the "attributes" JSON part comes before the file part.
        /// </summary>
        private BoxComItem Upload(string resource, object attributes, byte[] content, string fileName)
        {
            RestRequest request = InitRequest(resource, Method.POST);
            request.AlwaysMultipartFormData = true;
            request.AddParameter("attributes", JsonConvert.SerializeObject(attributes));
            request.AddFile("file", content, fileName);
            return ExecuteRequest<BoxComCollection>(request)?.Entries?.FirstOrDefault();
        }
    }
}
