/*
 * Builds the SelsaRix cloud file requests: a multipart POST that uploads one file under a document
 * name, and a plain download URL for the same name. Upload failures whose message carries two
 * bracketed numbers, requested then available, become InsufficientStorageException when available
 * is smaller; all others are rethrown.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

using RestSharp;

using SelsaRix.InternalLogger;
using SelsaRix.GarmeTia;

namespace SelsaRix.UploaderStorage.SelsaRixStorage
{
    /// <summary>
    /// The class representing web api for sending files
    /// </summary>
    public class SelsaRixStorageApi : SelsaRixCommonApi
    {
        private const string FILEUPLOAD_ENDPOINT = "/v2/api/files/cloud/multi";

        private const string FILEDOWNLOAD_ENDPOINT = "/v2/api/files/cloud";

        public SelsaRixStorageApi(string baseUrl) : base(baseUrl)
        {
        }
        /// <summary>
        /// Rebuilds the key of document id, hyphen and escaped file name that SelsaRixStorage
        /// uploads under.
        /// </summary>
        public string GetDownloadLink(string fileName, string documentId)
        {
            var localFileName = documentId + "-" + System.Uri.EscapeDataString(fileName);
            return $"{BaseUrl}{FILEDOWNLOAD_ENDPOINT}/{localFileName}";
        }

        public SelsaRixStorageResponse UploadFile(byte[] content, string fileName, string documentName, string documentId)
        {
            var uploadRequest = new RestRequest($"{FILEUPLOAD_ENDPOINT}/{documentName}?token={Token}", Method.POST);
            uploadRequest.AddHeader("Accept", "application/json, text/plain, */*");
            uploadRequest.AddHeader("Content-Type", "multipart/form-data");

            var localFileName = fileName;
            // The multipart file name can be replaced by a mapped value keyed by document id and
            // the name without extension; the content type still follows the original name.
            var mappingFileName = Utils.GetMappingValue(documentId, Path.GetFileNameWithoutExtension(fileName));
            if (!string.IsNullOrEmpty(mappingFileName))
            {
                localFileName = mappingFileName;
            }

            uploadRequest.AddFile("parts", content, localFileName, GetContentType(fileName));

            try
            {
                return ExecuteWithRetry(uploadRequest, () => ExecuteRequest<SelsaRixStorageResponse>(uploadRequest), 3, 5000);
            }
            catch (Models.ApiException e)
            {
                var message = e?.InnerException?.Message;
                
                if (!string.IsNullOrEmpty(message))
                {
                    // Example: a message "...[500]...[200]" gives requested 500 and available 200,
                    // so InsufficientStorageException is thrown. The two booleans are true when
                    // parsing succeeded; with fewer than two bracketed values one string is empty,
                    // parsing fails and the original exception is rethrown.
                    var match = Regex.Match(message, @"\[([^]]*)\]");
                    string availableBytesString = match.NextMatch().Groups[1].Value;
                    string requestedBytesString = match.Groups[1].Value;
                    bool availableBytesIncorrectFormat = int.TryParse(availableBytesString, out var availableBytes);
                    bool requestedBytesIncorrectFormat = int.TryParse(requestedBytesString, out var requestedBytes);
                    if (availableBytesIncorrectFormat && requestedBytesIncorrectFormat && availableBytes < requestedBytes)
                    {
                        Log.Error("SelsaRixStorageAPI().UploadFile. Message " + message);
                        throw new Models.InsufficientStorageException();
                    }
                }
                
                throw;
            }
        }

        #region Utils

        /// <summary>
        /// Only a .pdf extension, in any case, gives application/pdf; everything else is
        /// application/octet-stream.
        /// </summary>
        private string GetContentType(string fileName)
        {
            string type = "octet-stream";

            if (Path.GetExtension(fileName).Equals(".pdf", StringComparison.InvariantCultureIgnoreCase))
            {
                type = "pdf";
            }

            return "application/" + type;
        }

        #endregion

    }
}
