/*
 * Wraps calls to the Onshape REST API: listing and creating documents, listing a document's
 * elements of one type, uploading a local file as a blob element, and building a link to an
 * element. Endpoint paths are templates whose placeholders CookUriString fills from the document,
 * version and element ids. Most requests are built by the base class's InitRequest and sent
 * through its ExecuteRequest, which also turns the response into the model type. The upload
 * instead builds its own RestRequest and sets the Authorization header from Token.
 */
namespace SelsaRix.UploaderStorage.Onshape
{
    using RestSharp;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using global::SelsaRix.InternalLogger;
    using global::SelsaRix.UploaderStorage.Models;
    using global::SelsaRix.UploaderStorage.Onshape.Models;
    using global::SelsaRix.UploaderStorage.Onshape.Models.Document;
    using global::SelsaRix.UploaderStorage.Onshape.Models.Element;
    using global::SelsaRix.UploaderStorage.Onshape.Models.User;

    public class OnshapeApi : BaseApi
    {
        private const string DOCUMENTS_ENDPOINT = "/api/documents";
        /// <summary>
        /// The :did, [wvm] and :wvm placeholders are filled by CookUriString; [wvm] becomes the id
        /// EnumHelper.GetID gives for the version type.
        /// </summary>
        private const string ELEMENTS_ENDPOINT = "/api/documents/d/:did/[wvm]/:wvm/elements";
        private const string BLOBS_ENDPOINT = "/api/blobelements/d/:did/[wvm]/:wvm";
        private const string HREF_PATTERN = "/documents/:did/[wvm]/:wvm/e/:eid";

        public OnshapeApi(string baseURL, string token)
            : base(baseURL, token)
        {
        }

        /// <summary>
        /// Each placeholder is swapped by plain text replacement. A null elementId or partId makes
        /// string.Replace remove that placeholder rather than fail, so patterns without :eid or
        /// :pid pass through unchanged.
        /// </summary>
        private string CookUriString(string endpoint, string documentId, string versionId, EVersionType versionType = EVersionType.Workspace, string elementId = null, string partId = null)
        {
            return endpoint.Replace(":did", documentId).Replace("[wvm]", Models.EnumHelper.GetID(versionType)).Replace(":wvm", versionId).Replace(":eid", elementId).Replace(":pid", partId);
        }

        public OnshapeDocuments GetDocuments(string q = null, OnshapeDocumentFilter filter = OnshapeDocumentFilter.Undefined, OnshapeOwnerType owner = OnshapeOwnerType.Undefined)
        {
            RestRequest request = base.InitRequest(DOCUMENTS_ENDPOINT, RestSharp.Method.GET);
            if (q != null)
            {
                request.AddParameter("q", q);
            }

            // Undefined means the parameter is left off, so the server's default applies.
            if (OnshapeDocumentFilter.Undefined != filter)
            {
                // The filter is sent as its integer value, and so is the owner below.
                request.AddParameter("filter", (int)filter);
            }

            if (OnshapeOwnerType.Undefined != owner)
            {
                request.AddParameter("owner", (int)owner);
            }

            return base.ExecuteRequest<OnshapeDocuments>(request);
        }

        public OnshapeDocument CreateNewDocument(string name, bool isPublic = false, OnshapeOwnerType owner = OnshapeOwnerType.Undefined, string[] tags = null)
        {
            RestRequest request = base.InitRequest(DOCUMENTS_ENDPOINT, RestSharp.Method.POST);
            request.RequestFormat = DataFormat.Json;
            // Name and isPublic are always sent; ownerType and tags are added only when given.
            var body = new Dictionary<string, object> { { "name", name }, { "isPublic", isPublic } };
            if (OnshapeOwnerType.Undefined != owner)
            {
                body.Add("ownerType", (int)owner);
            }

            if (tags != null)
            {
                body.Add("tags", tags);
            }

            request.AddBody(body);
            return base.ExecuteRequest<OnshapeDocument>(request);
        }

        public List<OnshapeElement> GetElementListByType(string documentId, string versionId, EElementType elemenType, EVersionType versionType = EVersionType.Workspace)
        {
            String resource = CookUriString(ELEMENTS_ENDPOINT, documentId, versionId, versionType);
            // The query string is appended to the path by hand rather than added as a request
            // parameter.
            resource += String.Format("?elementType={0}",Models.Element.EnumHelper.GetValue(elemenType));
            RestRequest request = base.InitRequest(resource, RestSharp.Method.GET);
            return base.ExecuteRequest<List<OnshapeElement>>(request);
        }

        public OnshapeElement UpdateBlobElement(string filePath, string documentId, string workspaceId, string elementId = null)
        {
            String resource = CookUriString(BLOBS_ENDPOINT, documentId, workspaceId);
            // Without an element id the path ends at the workspace, with no /e/ segment.
            if (!string.IsNullOrWhiteSpace(elementId))
            {
                resource += String.Format("/e/{0}", elementId);
            }

            var request = new RestRequest(resource, RestSharp.Method.POST);
            request.AddHeader("Content-Type", "multipart/form-data");
            request.AddHeader("Accept", "application/json");
            // This request does not go through InitRequest, so authorization must be set here.
            request.AddHeader("Authorization", Token);
            string fileName = Path.GetFileName(filePath);
            // FileShare.ReadWrite lets the file be opened even while another process has it open
            // for writing.
            using (FileStream fsInput = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (MemoryStream msFile = new MemoryStream())
                {
                    // The whole file is buffered in memory and copied again into an array by
                    // ToArray, so memory use is about twice the file size.
                    fsInput.CopyTo(msFile);
                    Log.Debug("OnshapeAPI. UpdateBlobElement(). Start sending file:'{0}'. size:'{1}'", fileName, msFile.Length);
                    request.AddFile("file", msFile.ToArray(), fileName);
                    // The return sits inside both using blocks, so the streams are disposed only
                    // after the request has finished.
                    return ExecuteRequest<OnshapeElement>(request);
                }
            }
        }

        public string GetElementHref(string documentId, string versionId, string elementId, EVersionType versionType = EVersionType.Workspace)
        {
            string href = CookUriString(HREF_PATTERN, documentId, versionId, versionType, elementId);
            // BaseUrl is joined directly to a path that starts with "/". For example, document
            // "d1", version "w1" and element "e1" give BaseUrl + "/documents/d1/<version
            // id>/w1/e/e1".
            return $"{BaseUrl}{href}";
        }
    }
}
