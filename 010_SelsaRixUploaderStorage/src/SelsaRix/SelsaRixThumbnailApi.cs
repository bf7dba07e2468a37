using RestSharp;

using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using SelsaRix.InternalLogger;
using SelsaRix.UploaderStorage;

namespace SelsaRix.UploaderStorage.SelsaRix
{
    /// <summary>
    /// The class representing web api for import thumbnail files 
    /// </summary>
    public class SelsaRixThumbnailApi : SelsaRixCommonApi
    {
        #region Constants

        private const string api_v1_importBom_endpoint = "/v1/api/import/bom";
        private const string api_v1_importPartCatalog_endpoint = "/v1/api/import/inventory";

        private const string api_v1_importCustomObject_endpoint = "/v1/api/import/customobject/design";

        #endregion

        #region Constructors

        public SelsaRixThumbnailApi(string baseUrl)
            : base(baseUrl)
        {
        }

        #endregion

        #region Methods


        /// <summary>
        /// Sends a post request to import a BOM document's thumbnail
        /// </summary>
        /// <param name="userId">The ID of the authenticated user</param>
        /// <param name="bomDocumentId">The ID of the BOM document</param>
        /// <param name="thumbnails">The thumbnails which are to be sent</param>
        public void ImportBOMThumbnails(string userId, string bomDocumentId, IDictionary<string, byte[]> thumbnails)
        {
            Log.Info("SelsaRixThumbnailApi. ImportBOMThumbnails(). Login " + userId + ", CatalogId " + bomDocumentId +
                     ".");

            // The token goes in the query string; ImportThumbnails masks it before logging the
            // URL.
            var resource = $"{api_v1_importBom_endpoint}/{bomDocumentId}/image?token={Token}";
            ImportThumbnails(resource, thumbnails);
        }

        /// <summary>
        /// Sends a post request to import a part catalog's thumbnail
        /// </summary>
        /// <param name="userId">The ID of the authenticated user</param>
        /// <param name="catalogId">Id of the Part Catalog/WorkingCopy</param>
        /// <param name="thumbnails">The thumbnails which are to be sent</param>
        public void ImportPartCatalogThumbnails(string userId, string catalogId, IDictionary<string, byte[]> thumbnails)
        {
            Log.Info("SelsaRixThumbnailApi. ImportPartCatalogThumbnails(). Login " + userId + ", CatalogId " + catalogId +
                     ".");

            var resource = $"{api_v1_importPartCatalog_endpoint}/{catalogId}/image?token={Token}";
            ImportThumbnails(resource, thumbnails);
        }

        /// <summary>
        /// Sends a post request to import a thumbnail
        /// </summary>
        /// <param name="userId">The ID of the authenticated user</param>
        /// <param name="customObjectId">The ID of the CustomObject</param>
        /// <param name="thumbnails">The thumbnails which are to be sent</param>
        public void ImportCustomObjectThumbnails(string userId, string customObjectId,
            IDictionary<string, byte[]> thumbnails)
        {
            Log.Info("SelsaRixThumbnailApi. ImportCustomObjectThumbnails(). Login " + userId + ", CustomObjectId " +
                     customObjectId + ".");

            var resource = $"{api_v1_importCustomObject_endpoint}/{customObjectId}/image?token={Token}";
            ImportThumbnails(resource, thumbnails);
        }

        /// <summary>
        /// Sends a post request to import thumbnail
        /// </summary>
        /// <param name="endPoint">The endpoint of the request</param>
        /// <param name="thumbnails">The thumbnails which are to be sent</param>
        private void ImportThumbnails(string endPoint, IDictionary<string, byte[]> thumbnails)
        {
            // Does nothing for null or empty input.
            if (thumbnails == null || !thumbnails.Any())
            {
                return;
            }

            Log.Debug("SelsaRixThumbnailApi. ImportThumbnails(). Start. thumbnails count:'{0}'", thumbnails.Count);

            // Sends at most 20 thumbnails per request; for example 45 thumbnails give requests of
            // 20, 20 and 5.
            const int maxThumbnailsInRequest = 20;

            for (int skip = 0; skip < thumbnails.Count; skip += maxThumbnailsInRequest)
            {
                // Despite its name this is the end index of the batch, capped at the total count.
                var partialThumbnailsCount = System.Math.Min(thumbnails.Count, skip + maxThumbnailsInRequest);

                var request = new RestRequest(endPoint, Method.POST);
                request.AddParameter("contentType", "image/png");

                string body = string.Empty;
                for (int i = skip; i < partialThumbnailsCount; i++)
                {
                    // ElementAt walks the dictionary each time, so order depends on the
                    // dictionary's enumeration.
                    var kvp = thumbnails.ElementAt(i);
                    var fileName = Path.GetFileName(kvp.Key);
                    body += fileName + ",";
                    request.AddFile("file", kvp.Value, System.Uri.EscapeDataString(kvp.Key), "image/png");

                    Log.Debug("SelsaRixThumbnailApi. ImportThumbnails(). File added to request. fileName:'{0}'", fileName);
                }

                // Hides the token value before the URL is written to the log.
                var obscuredRequestResource = System.Text.RegularExpressions.Regex.Replace(request.Resource, "token=[^& ]*", "token=...");
                var url = $"{request.Method}:{BaseUrl}{obscuredRequestResource}";
                Log.Debug("SelsaRixThumbnailApi. ImportThumbnails(). Execution. url:'" + url + "'. body:'" + body + "'.");

                // Each batch is tried up to 3 times, 5000 ms apart.
                ExecuteWithRetry(request, () => ExecuteRequest<string>(request), 3, 5000);
            }
        }

        #endregion
    }
}
