using System;
using System.IO;
using System.Text;
using RestSharp;
using SelsaRix.UploaderStorage.GoogleDrive.Models;
using SelsaRix.UploaderStorage.Models;

namespace SelsaRix.UploaderStorage.GoogleDrive
{
    /// <summary>
    /// Client for the Drive v3 endpoints GoogleDriveStorage uses: search files and folders by name,
    /// create a folder, upload a new file (metadata and content in one multipart request) and upload
    /// a new content of an existing file.
    /// </summary>
    internal class GoogleDriveApi : BaseApi
    {
        private static readonly string BASE_URL = StorageUrl.Of("https://www.googleapis.com");

        private const string FILES_ENDPOINT = "/drive/v3/files";
        private const string UPLOAD_ENDPOINT = "/upload/drive/v3/files";
        /// <summary>
        /// The answers carry these fields; the link is webViewLink.
        /// </summary>
        private const string FILE_FIELDS = "kind,id,name,mimeType,parents,version,size,md5Checksum,webViewLink,webContentLink";

        public GoogleDriveApi(string token)
            : base(BASE_URL, token)
        {
        }

        protected override string Authorization => "Bearer " + Token;

        /// <summary>
        /// Files (not folders, not trashed) of that name in the folder.
        /// </summary>
        public GoogleDriveFileList GetFiles(string name, string parentId)
        {
            return Search(string.Format("name = '{0}' and '{1}' in parents and mimeType != '{2}' and trashed = false",
                Quote(name), Quote(parentId), EGoogleMimeType.GoogleDriveFolder.GetValue()));
        }

        /// <summary>
        /// Folders (not trashed) of that name, in the folder when parentId is given, else anywhere.
        /// </summary>
        public GoogleDriveFileList GetFolders(string name, string parentId = null)
        {
            string query = string.Format("name = '{0}' and mimeType = '{1}' and trashed = false", Quote(name), EGoogleMimeType.GoogleDriveFolder.GetValue());
            if (parentId != null)
            {
                query += string.Format(" and '{0}' in parents", Quote(parentId));
            }
            return Search(query);
        }

        public GoogleDriveFile CreateFolder(string name, string parentId = null)
        {
            RestRequest request = InitRequest(FILES_ENDPOINT, Method.POST);
            request.AddQueryParameter("fields", FILE_FIELDS);
            request.AddParameter("application/json", new GoogleDriveFileMetadata(EGoogleMimeType.GoogleDriveFolder, name, parentId).ToString(), ParameterType.RequestBody);
            return ExecuteRequest<GoogleDriveFile>(request);
        }

        /// <summary>
        /// Creates the file in the folder: a multipart/related body of the metadata JSON and the content.
        /// </summary>
        public GoogleDriveFile UploadFile(byte[] content, string name, string parentId)
        {
            const string boundary = "selsarix_upload_boundary";
            var body = new MemoryStream();
            byte[] head = Encoding.UTF8.GetBytes(
                "--" + boundary + "\r\nContent-Type: application/json; charset=UTF-8\r\n\r\n" +
                new GoogleDriveFileMetadata(name, parentId) + "\r\n" +
                "--" + boundary + "\r\nContent-Type: application/octet-stream\r\n\r\n");
            byte[] tail = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
            body.Write(head, 0, head.Length);
            body.Write(content, 0, content.Length);
            body.Write(tail, 0, tail.Length);

            RestRequest request = InitRequest(UPLOAD_ENDPOINT, Method.POST);
            request.AddQueryParameter("uploadType", "multipart");
            request.AddQueryParameter("fields", FILE_FIELDS);
            request.AddParameter("multipart/related; boundary=" + boundary, body.ToArray(), ParameterType.RequestBody);
            return ExecuteRequest<GoogleDriveFile>(request);
        }

        /// <summary>
        /// Replaces the content of the file (a new revision); the name stays.
        /// </summary>
        public GoogleDriveFile UpdateFile(byte[] content, string name, string fileId)
        {
            RestRequest request = InitRequest(UPLOAD_ENDPOINT + "/" + Uri.EscapeDataString(fileId), Method.PATCH);
            request.AddQueryParameter("uploadType", "media");
            request.AddQueryParameter("fields", FILE_FIELDS);
            request.AddParameter("application/octet-stream", content, ParameterType.RequestBody);
            return ExecuteRequest<GoogleDriveFile>(request);
        }

        private GoogleDriveFileList Search(string query)
        {
            RestRequest request = InitRequest(FILES_ENDPOINT);
            request.AddQueryParameter("q", query);
            request.AddQueryParameter("spaces", "drive");
            request.AddQueryParameter("fields", "kind,incompleteSearch,files(" + FILE_FIELDS + ")");
            return ExecuteRequest<GoogleDriveFileList>(request);
        }

        /// <summary>
        /// Escapes a value for a quoted string of the search language.
        /// </summary>
        private static string Quote(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }
    }
}
