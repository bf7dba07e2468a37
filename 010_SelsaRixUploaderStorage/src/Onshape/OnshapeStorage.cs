/*
 * Uploads a local file as a blob element inside an Onshape document named after the project,
 * against a base URL chosen from the configured storage type. Upload first resolves the document:
 * from a static cache keyed by base URL and name, then by search, and otherwise by creating it. It
 * then looks up a blob element with the file's name in the document's default workspace and passes
 * that id, or null, to the API's update call. The resulting element id is turned into an href and
 * returned. The document cache is static, so every instance in the process shares it.
 */
using Newtonsoft.Json;
using SelsaRix.InternalLogger;
using SelsaRix.UploaderStorage.Models;
using SelsaRix.UploaderStorage.Onshape.Models;
using SelsaRix.UploaderStorage.Onshape.Models.Document;
using SelsaRix.UploaderStorage.Onshape.Models.Element;
using SelsaRix.UploaderStorage.Onshape.Models.User;
using SelsaRix.UploaderStorage.Onshape.Models.Workspace;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SelsaRix.UploaderStorage.Onshape
{
    public class OnshapeStorage : IStorage
    {
        #region constants and properties

        private static readonly string CAD_BASE_URL = StorageUrl.Of("https://cad.onshape.com");
        private static readonly string DEMOC_BASE_URL = StorageUrl.Of("https://demo-c.dev.onshape.com");

        /// <summary>
        /// Shared across every OnshapeStorage instance in the process; keys are prefixed with the
        /// base URL so that same-named documents on the two hosts do not collide.
        /// </summary>
        private static QueueDictionary<string, OnshapeDocument> _documentHash = new QueueDictionary<string, OnshapeDocument>(10);
        private readonly OnshapeApi _api;

        public EStorageType Type { get; private set; }
        #endregion

        public OnshapeStorage(CloudConfiguration config)
        {
            // Only OnshapeDemoC selects the demo host; every other storage_type value uses the CAD
            // host and reports Type as Onshape.
            if (EStorageType.OnshapeDemoC == config.storage_type)
            {
                _api = new OnshapeApi(DEMOC_BASE_URL, config.access_token);
                Type = EStorageType.OnshapeDemoC;
            }
            else
            {
                _api = new OnshapeApi(CAD_BASE_URL, config.access_token);
                Type = EStorageType.Onshape;
            }
        }

        public void Dispose()
        {

        }

        /// <summary>
        /// Makes no API call and returns the stored id unchanged.
        /// </summary>
        public string Share(IStorageFile sFile)
        {
            return sFile.StorageId;
        }

        /// <summary>
        /// Upload file to Onshape project-document
        /// https://onshape-public.github.io/docs/uservoice/blobs/#lets-upload-something
        /// </summary>
        /// <param name="sFile"></param>
        /// <param name="projectName"></param>
        /// <returns>The URL can be copied into your Onshape browser to open the Onshape document and directly access your newly uploaded file
        /// URL template: url + /documents/did + / workspaces / wid + / elements / eid
        /// </returns>
        public string Upload(IStorageFile sFile, string projectName)
        {
            string filePath = sFile.FilePath;

            if (string.IsNullOrWhiteSpace(projectName))
            {
                Log.Error("OnshapeStorage.Upload(). projectName is empty:'{0}'", projectName);
                throw new ArgumentNullException("projectName cannot be null");
            }

            // projectName is used as given, extension included, so "Bracket.step" names a document
            // "Bracket.step"; only the file name loses its directory.
            string fileName = Path.GetFileName(filePath);

            // get onshape document with the specified properties
            OnshapeDocument document = GetDocument(projectName);
            if (document == null)
            {
                Log.Error("OnshapeStorage.Upload(). Cannot access document: '{0}'", projectName);
                throw new ApiException("Cannot access document:'{0}'", projectName);
            }

            // get document and workspace identifiers
            string documentId = document.Id;
            string workspaceId = document.DefaultWorkspace.Id;

            // find elementId of blob element for the file with the specified fileName
            // if elementId is not found - create a new blob element
            string elementId = GetBlobElementId(documentId, workspaceId, fileName);
            // The id returned by the update replaces the searched one, so a newly created
            // element's id is what reaches GetElementHref.
            elementId = UpdateBlobElement(filePath, documentId, workspaceId, elementId);
            // The href is built before the blank-id check so that the error below can report it.
            string result = _api.GetElementHref(documentId, workspaceId, elementId);
            if (String.IsNullOrWhiteSpace(elementId))
            {
                Log.Error("Blob element was not created. file:'{0}'. url:'{1}'", filePath, result);
                throw new ApiException("Blob element was not created. file:'{0}'. url:'{1}'", filePath, result);
            }

            Log.Debug("OnshapeStorage.Upload(). file:'{0}' has been send to:'{1}'", filePath, result);
            return result;
        }

        public void SetReferences(IEnumerable<IStorageFile> references, Action<IStorageFile, bool> updateReferenceProvider)
        {

        }

        #region private part
        /// <summary>
        /// Get onshape document identifier with the specified name
        /// If document wasn't find - create a new document
        /// https://onshape-public.github.io/docs/api-intro/#some-example-scenarios-using-lightweight-create-view-copy
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private OnshapeDocument GetDocument(string name)
        {
            OnshapeDocument document = null;
            // For the name "Bracket" the key is the API's BaseUrl followed by "_Bracket".
            string docHashString = _api.BaseUrl + "_" + name;
            if (_documentHash.TryGetValue(docHashString, out document))
                return document;

            Log.Trace("OnshapeStorage.GetDocumentId(). Search for existing document. name:'{0}'", name);
            // The search is made with the Created filter and an Undefined owner type; the first
            // returned item is taken without comparing its Name to the requested name.
            OnshapeDocuments documents = _api.GetDocuments(name, OnshapeDocumentFilter.Created, OnshapeOwnerType.Undefined);

            if ((documents != null) && documents.Items != null
                                    && (0 < documents.Items.Count))
            {
                document = documents.Items[0];
                Log.Debug("OnshapeStorage.GetDocumentId(). Finished. name:'{0}'. documentId:'{1}'", name, document.Id);
            }
            else
            {
                Log.Trace("OnshapeStorage.GetDocumentId(). Create new document. name:'{0}'", name);
                document = _api.CreateNewDocument(name);
            }

            // A null document is not cached, so the next call searches or creates again.
            if (document != null)
                _documentHash.Add(docHashString, document);

            return document;
        }



        /// <summary>
        /// Returns the id of the first blob element whose Name equals name with ordinal,
        /// case-sensitive comparison, or null when the workspace has no blobs or none matches.
        /// </summary>
        private string GetBlobElementId(string documentId, string workspaceId, string name)
        {
            Log.Trace("OnshapeStorage.GetElementId(). Search for blob element. documentId:'{0}'. workspaceId:'{1}'. name:'{2}'", documentId, workspaceId, name);

            var items = _api.GetElementListByType(documentId, workspaceId, EElementType.Blob);
            if ((items == null) || (0 == items.Count))
                return null;

            var item = items.FirstOrDefault(e => name.Equals(e.Name));
            return item?.Id;
        }

        /// <summary>
        /// Returns whatever id the API gives for the element it updated or created.
        /// </summary>
        private string UpdateBlobElement(string filePath, string documentId, string workspaceId, string elementId)
        {
            OnshapeElement element = _api.UpdateBlobElement(filePath, documentId, workspaceId, elementId);
            return element.Id;
        }



        #endregion
    }
}
