/*
 * Wraps REST calls to the service's document, inventory, part-number, settings and custom-object
 * endpoints as methods of the SelsaRixWebService partial class. Each method builds a relative
 * resource path from resource-string endpoints, ids and the session Token in the query string,
 * passes it with an HTTP verb to InitRequest, then hands the request to ExecuteRequest.
 * ExecuteRequest is called either typed, to deserialize the response, or untyped, to get the raw
 * response string. Some methods call GetToken first when no Token is held and throw if it is still
 * empty; others throw at once on an empty Token. UploadFiles briefly points the shared BaseURL at
 * a local port and restores it afterwards.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SelsaRix.InternalLogger;
using SelsaRix.GarmeTia.Models.BomViewConfig;
using SelsaRix.GarmeTia.Models.BOMDocumentStructure;
using SelsaRix.GarmeTia.Models.CustomObject;
using SelsaRix.GarmeTia.Models.SelsaRixDocument;
using SelsaRix.GarmeTia.Models.SelsaRixGraph;
using SelsaRix.GarmeTia.Models.SelsaRixPartNumber;
using SelsaRix.GarmeTia.Models.PusherEvent;
using SelsaRix.GarmeTia.Models.RowData;
using SelsaRix.GarmeTia.Models.RowMetadata;
using SelsaRix.GarmeTia.Models.User;
using RestSharp;
using RestSharp.Deserializers;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text;

namespace SelsaRix.GarmeTia
{
    public partial class SelsaRixWebService
    {
        /// <summary>
        /// Fetches the state of an import transaction: the transaction id fills placeholder {0} of
        /// the version-2 status endpoint, and the call is tagged "GetImportStatus_" plus the id as
        /// ExecuteRequest's second argument.
        /// </summary>
        public ImportEvent GetImportStatus(string transactionId)
        {
            Log.Debug("SelsaRixWebService. GetImportStatus(). Start.");

            // The token is fetched lazily: GetToken runs only when Token is empty, and the second
            // check throws ArgumentNullException if the fetch still left it empty, so no request
            // is built without a token.
            if (string.IsNullOrEmpty(Token))
                GetToken();

            if (string.IsNullOrEmpty(Token)) throw new ArgumentNullException("token");

            var endpoint = string.Format(Properties.Resources.API_v2_TransactionStatus_EndPoint, transactionId);
            // The format arguments are swapped, with {1} the endpoint and {0} the token, so
            // endpoint "E" and token "T" give "E?token=T&" with a trailing ampersand.
            var target = string.Format("{1}?token={0}&", Token, endpoint);

            var request = InitRequest(target, Method.GET);
            return ExecuteRequest<ImportEvent>(request, "GetImportStatus_" + transactionId);
        }

        /// <summary>
        /// Returns the file names of an inventory document as a list of strings deserialized from
        /// the response body.
        /// </summary>
        public List<string> GetAllFilesInInventoryDocument(string inventoryId)
        {
            if (string.IsNullOrEmpty(Token)) 
                GetToken();
            if (string.IsNullOrEmpty(Token)) throw new ArgumentNullException("token");

            Log.Debug("SelsaRixWebService.GetInventoryDocumentRowMetadata(). Start.");


            // The inventory id is concatenated straight into the path; id "42" and token "T" give
            // "/v1/api/inventory/42/files/names?token=T".
            string resourceString = "/v1/api/inventory/" + inventoryId + "/files/names" + "?token=" + Token;


            var request = InitRequest(resourceString, Method.GET);
            return ExecuteRequest<List<String>>(request);
        }

        /// <summary>
        /// Reads per-row integration metadata for an inventory as a dictionary from string keys to
        /// IntegrationData, using the same rowmetadata path that SetInventoryDocumentRowMetadata
        /// posts to.
        /// </summary>
        public Dictionary<string, IntegrationData> GetInventoryDocumentRowMetadata(string inventoryId)
        {
            if (string.IsNullOrEmpty(Token)) 
                GetToken();
            if (string.IsNullOrEmpty(Token)) throw new ArgumentNullException("token");

            Log.Debug("SelsaRixWebService.GetInventoryDocumentRowMetadata(). Start.");


            string resourceString = "/v1/api/inventory/"+inventoryId+"/rowmetadata"+"?token="+Token;
           

            var request = InitRequest(resourceString, Method.GET);
            return ExecuteRequest<Dictionary<String, IntegrationData>>(request);
        }

        /// <summary>
        /// Posts caller-supplied JSON to the rowmetadata path that GetInventoryDocumentRowMetadata
        /// reads and returns the raw response string from the untyped ExecuteRequest; the json text
        /// is sent as given, with no parsing here.
        /// </summary>
        public string SetInventoryDocumentRowMetadata(string inventoryId, string json)
        {
            if (string.IsNullOrEmpty(Token))
                GetToken();
            if (string.IsNullOrEmpty(Token)) throw new ArgumentNullException("token");

            Log.Debug("SelsaRixWebService.SetInventoryDocumentRowMetadata(). Start.");


            string resourceString = "/v1/api/inventory/" + inventoryId + "/rowmetadata" + "?token=" + Token;
            
            var request = InitRequest(resourceString, Method.POST);
            
            // AddParameter with ParameterType.RequestBody sends the string as the raw request body
            // with the "application/json" content type.
            request.AddParameter("application/json", json, ParameterType.RequestBody);

            return ExecuteRequest(request);
        }

       

        /// <summary>
        /// Posts a search body to the search-by-params endpoint and returns the matching documents.
        /// It neither checks nor fetches Token, so whatever Token currently holds goes into the
        /// query, and a null or empty Token gives "?token=&amp;".
        /// </summary>
        public List<SelsaRixDocument> GetBOMDocumentsByParams(string searchBodyJson)
        {
            Log.Debug("SelsaRixWebService. SearchBOMDocumentsByParams(). Start");
            // Null or empty bodies are rejected before any request is built; whitespace-only text
            // passes this check.
            if (string.IsNullOrEmpty(searchBodyJson)) throw new ArgumentNullException("searchBodyJson");

            var target = string.Format("{1}?token={0}&", Token, Properties.Resources.API_v1_SearchByParams_EndPoint);

            Log.Debug("SelsaRixWebService. SearchBOMDocumentsByParams(). Search Body JSON:'{0}'", searchBodyJson);
            var request = InitRequest(target, Method.POST);
            
            request.AddParameter("application/json", searchBodyJson, ParameterType.RequestBody);

            var result = ExecuteRequest<List<SelsaRixDocument>>(request);
            // Logging reads result.Count, so this line relies on ExecuteRequest returning a
            // non-null list.
            Log.Debug("SelsaRixWebService. SearchBOMDocumentsByParams(). Response list count:'{0}'", result.Count);
            return result;
        }


        /// <summary>
        /// Looks up one BOM row by part number, optionally at a revision, and returns null instead
        /// of throwing when the request or the parsing fails.
        /// </summary>
        public Row GetRowDataByPartNumber(string bomDocumentId, string partNumber, string revisionId = null)
        {
            Log.Debug("SelsaRixWebService. GetRowDataByPartNumber(). Start");
            if (string.IsNullOrEmpty(Token)) 
                GetToken();
            if (string.IsNullOrEmpty(Token)) throw new ArgumentNullException("token");

            // The part number is escaped with EscapeDataString, which also escapes reserved
            // characters such as '&', '#' and '?', so they stay inside the parameter value.
            // The document id and revision id are inserted without any escaping.
            string resourceString =
                "v1/api/document/" + bomDocumentId + "/part/rowdata?partNumber=" + Uri.EscapeDataString(partNumber) + "&token=" + Token;
            // The revision is sent as the revisionNumber query parameter only when given; null or
            // empty sends no revision parameter at all.
            if (!string.IsNullOrEmpty(revisionId))
            {
                resourceString += "&revisionNumber=" + revisionId;
            }

            var request = InitRequest(resourceString, Method.GET);
            try
            {
                // The response is read as a JObject whose first property's value is the row:
                // Children() yields the properties, the second Children() their values, and
                // FirstOrDefault takes the first. For {"r1": {...}} the object under "r1" is
                // turned back into JSON text and deserialized as Row, and any further properties
                // are ignored.
                var jObject = ExecuteRequest<JObject>(request);
                var rowData = JsonConvert.DeserializeObject<Row>(Utils.ToJSON(jObject.Children().Children().FirstOrDefault()));
                return rowData;
            }
            catch (Exception e)
            {
                // Every exception, including request failures and JSON errors, is logged with the
                // part number and BOM id and then swallowed, so callers see only the null result.
                Log.Error(
                    "SelsaRixWebService.GetRowDataByPartNumber(). Failed to get row data by part number '{0}' for bom '{1}'. Message '{2}'", partNumber, bomDocumentId, e.Message);
            }
            return null;
        }


        /// <summary>
        /// Wraps a part number in a one-property search body and delegates to
        /// GetBOMDocumentsByParams, sharing its token handling. For "PN-1" the body is
        /// {"bomPartNumber": "PN-1"}, indented by JObject.ToString; a null value becomes a JSON
        /// null, which still passes the empty-body check there.
        /// </summary>
        public List<SelsaRixDocument> GetBOMDocumentsByPartNumber(string bomPartNumberValue)
        {
            var JSON = new JObject();
            var bomPartNumber = new JProperty("bomPartNumber", bomPartNumberValue);
            JSON.Add(bomPartNumber);
            var searchBodyJson = JSON.ToString();
            
            return GetBOMDocumentsByParams(searchBodyJson);
        }


        /// <summary>
        /// Sends a PATCH linking a BOM to a catalog, with the two ids filling placeholders {0} and
        /// {1} of the link endpoint. Arguments are checked in the order bomId, catalogId, Token,
        /// and the token is not fetched here.
        /// </summary>
        public bool LinkBomToCatalog(string bomId, string catalogId)
        {
            Log.Debug("SelsaRixWebService. LinkBomToCatalog(). Start");

            if (string.IsNullOrEmpty(bomId)) throw new ArgumentNullException("bomId");
            if (string.IsNullOrEmpty(catalogId)) throw new ArgumentNullException("catalogId");
            if (string.IsNullOrEmpty(Token)) throw new ArgumentNullException("token");

            string target = string.Format("{1}?token={0}&", Token, string.Format(Properties.Resources.API_v1_LinkBOMToCatalog, bomId,catalogId));
            Log.Debug("SelsaRixWebService. LinkBomToCatalog(). BOMId:'{0}', CatalogId:'{1}'.",bomId,catalogId);
            var request = InitRequest(target, Method.PATCH);

            // Only APIException is turned into false after a warning; any other exception from the
            // request propagates to the caller.
            try
            {
                ExecuteRequest(request);
                return true;
            }
            catch (APIException ex)
            {
                Log.Warn(ex, "BOM Document cannot be linked to Inventory:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Deletes a BOM document with an HTTP DELETE on the document endpoint plus "/" and the id.
        /// It returns true when ExecuteRequest completes and false on APIException, while other
        /// exceptions propagate.
        /// </summary>
        public bool DelBOMDocument(string bomDocumentId)
        {
            Log.Debug("SelsaRixWebService. DelBOMDocument(). Start. bomDocumentId:'" + bomDocumentId + "'");
            if (string.IsNullOrEmpty(bomDocumentId)) throw new ArgumentNullException("bomDocumentId");
            if (string.IsNullOrEmpty(Token)) throw new ArgumentNullException("token");

            string target = Properties.Resources.API_v1_GetBOMDocument_EndPoint + "/" + bomDocumentId + "?token=" + Token +
                            "&";


            var request = InitRequest(target, Method.DELETE);
            try
            {
                ExecuteRequest(request);
                return true;
            }
            catch (APIException ex)
            {
                Log.Warn(ex, "BOM Document cannot be deleted:" + ex.Message);
                return false;
            }
        }


		public List<BomType> GetBomTypes()
		{
			Log.Debug("SelsaRixWebService. GetBomTypes(). Start.'");
			if (string.IsNullOrEmpty(Token)) throw new ArgumentNullException("token");

            // includeHidden=true is always sent, so hidden BOM types are requested along with the
            // rest.
            var target = new StringBuilder(Properties.Resources.API_v1_GetBomType).AppendFormat("?includeHidden=true&token={0}", Token);
           
			var request = InitRequest(target.ToString(), Method.GET);
			return ExecuteRequest<List<BomType>>(request);
		}

        /// <summary>
        /// Fetches one BOM document, either its current form or, when revisionId is given, through
        /// the "/revision/{id}" path. When saveExceptionId is true the call is tagged
        /// "GetBOMDocument_" plus the id as ExecuteRequest's second argument; otherwise an empty
        /// string is passed.
        /// </summary>
        public SelsaRixDocument GetBOMDocument(string bomDocumentId, string revisionId = null, bool saveExceptionId = false)
        {
            Log.Debug("SelsaRixWebService. GetBOMDocument(). Start. bomDocumentId: '" + bomDocumentId + "'");
            if (string.IsNullOrEmpty(bomDocumentId)) throw new ArgumentNullException("bomDocumentId");
            if (string.IsNullOrEmpty(Token)) throw new ArgumentNullException("token");

            var target = new StringBuilder(Properties.Resources.API_v1_GetBOMDocument_EndPoint + "/" + bomDocumentId);
            if (!string.IsNullOrEmpty(revisionId))
            {
                // Here the revision is a path segment: id "B1" and revision "3" give
                // "<endpoint>/B1/revision/3?token=T", unlike GetBOMFlattenedDocument, which passes
                // revisionNumber in the query.
                target.Append("/revision/" + revisionId);
            }
            target.AppendFormat("?token={0}", Token);

            var request = InitRequest(target.ToString(), Method.GET);
            return ExecuteRequest<SelsaRixDocument>(request, saveExceptionId ? "GetBOMDocument_" + bomDocumentId : string.Empty);

        }

        /// <summary>
        /// Lists the revision records of a BOM from the document path with "/revisions" appended.
        /// </summary>
        public List<RevisionRecord> GetBOMDocumentRevisions(string bomDocumentId)
        {
            Log.Debug("SelsaRixWebService. GetBOMDocumentRevisions(). Start. bomDocumentId: '" + bomDocumentId + "'");
            if (string.IsNullOrEmpty(bomDocumentId)) throw new ArgumentNullException("bomDocumentId");
            if (string.IsNullOrEmpty(Token)) throw new ArgumentNullException("token");

            var target = new StringBuilder(Properties.Resources.API_v1_GetBOMDocument_EndPoint + "/" + bomDocumentId + "/revisions")
                .AppendFormat("?token={0}", Token);

            var request = InitRequest(target.ToString(), Method.GET);
            return ExecuteRequest<List<RevisionRecord>>(request);
        }

        /// <summary>
        /// Reads the read-only quantity report of a BOM and deserializes it as a SelsaRixDocument.
        /// </summary>
        public SelsaRixDocument GetBOMFlattenedDocument(string bomDocumentId, string revisionId = null)
        {
            Log.Debug("SelsaRixWebService. GetBOMFlattenedDocument(). Start. bomDocumentId: '" + bomDocumentId + "'");
            if (string.IsNullOrEmpty(bomDocumentId)) throw new ArgumentNullException("bomDocumentId");
            if (string.IsNullOrEmpty(Token)) throw new ArgumentNullException("token");

            var target = new StringBuilder(Properties.Resources.API_v1_GetBOMDocument_EndPoint + "/" + bomDocumentId + "/quantityreport/readonly");
            
            target.AppendFormat("?token={0}", Token);
            
            // The token is appended first, so the optional revision joins with '&', giving
            // "<endpoint>/B1/quantityreport/readonly?token=T&revisionNumber=3".
            if (!string.IsNullOrEmpty(revisionId))
            {
                target.Append("&revisionNumber=" + revisionId);
            }

            var request = InitRequest(target.ToString(), Method.GET);
            return ExecuteRequest<SelsaRixDocument>(request);

        }
        
        /// <summary>
        /// Fetches an inventory document by id from the inventory endpoint; saveExceptionId tags
        /// the call with "GetInventoryDocument_" plus the id, as in GetBOMDocument.
        /// </summary>
        public SelsaRixDocument GetInventoryDocument(string inventoryId, bool saveExceptionId = false)
        {
            Log.Debug("SelsaRixWebService. GetInventoryDocument(). Start. inventoryId: '" + inventoryId + "'");
            if (string.IsNullOrEmpty(inventoryId)) throw new ArgumentNullException("inventoryId");
            if (string.IsNullOrEmpty(Token)) throw new ArgumentNullException("token");

            string target = Properties.Resources.API_v1_GetInventory_EndPoint + "/" + inventoryId + "?token=" + Token +
                            "&";


            var request = InitRequest(target, Method.GET);
            return ExecuteRequest<SelsaRixDocument>(request, saveExceptionId ? "GetInventoryDocument_" + inventoryId : string.Empty);
        }

        /// <summary>
        /// Requests the same path as GetBOMDocument without a revision, but returns the raw JSON
        /// string from the untyped ExecuteRequest instead of a deserialized document.
        /// </summary>
        public string GetBOMDocumentJSON(string bomDocumentId)
        {
            Log.Debug("SelsaRixWebService. GetBOMDocument(). Start. bomDocumentId:'" + bomDocumentId + "'");
            if (string.IsNullOrEmpty(bomDocumentId)) throw new ArgumentNullException("bomDocumentId");
            if (string.IsNullOrEmpty(Token)) throw new ArgumentNullException("token");

            string target = Properties.Resources.API_v1_GetBOMDocument_EndPoint + "/" + bomDocumentId + "?token=" + Token +
                            "&";


            var request = InitRequest(target, Method.GET);

            return ExecuteRequest(request);

        }

        /// <summary>
        /// Reads a BOM's composition as graph nodes: the id fills {0} of the composition endpoint,
        /// and a revision, when given, is appended as a "/revision/{id}" segment before the token.
        /// </summary>
        public List<GraphNode> GetBOMDocumentComposition(string bomDocumentId, string revisionId = null)
        {
            Log.Debug("SelsaRixWebService. GetBOMDocumentComposition(). Start. bomDocumentId:'" + bomDocumentId + "'");
            if (string.IsNullOrEmpty(bomDocumentId)) throw new ArgumentNullException("bomDocumentId");
            if (string.IsNullOrEmpty(Token)) throw new ArgumentNullException("token");

            var target = new StringBuilder(string.Format(Properties.Resources.API_v1_GetComposition_EndPoint, bomDocumentId));
            if (!string.IsNullOrEmpty(revisionId))
            {
                target.Append("/revision/" + revisionId);
            }
            target.AppendFormat("?token={0}", Token);
            var request = InitRequest(target.ToString(), Method.GET);
            return ExecuteRequest<List<GraphNode>>(request);
        }

        /// <summary>
        /// Posts obj as JSON to the "uploaderService" path on localhost at the given port and
        /// returns true only when the response string is non-empty.
        /// </summary>
        public bool UploadFiles(object obj, string port)
        {
            Log.Debug("SelsaRixWebService.UploadFiles(). Sending upload rest request to service.");
            var baseUrlTmp = BaseURL;
            BaseURL = "http://localhost:" + port + "/";
            try
            {
                var JSON = JsonConvert.SerializeObject(obj);
                var request = InitRequest("uploaderService", Method.POST);
                request.AddParameter("application/json", JSON, ParameterType.RequestBody);

                return !string.IsNullOrEmpty(ExecuteRequest(request));
            }
            catch (Exception e)
            {
                // Any failure, from serialization or from the request, is logged and ends in false
                // rather than an exception.
                Log.Error("SelsaRixWebService.UploadFiles(). Requst failed with message '{0}'", e.Message);
            }
            finally
            {
                // The finally block restores the saved BaseURL on every path, including the return
                // inside try and any caught exception, so later calls on this instance see the
                // original value.
                BaseURL = baseUrlTmp;
            }
            return false;
        }



        /// <summary>
        /// Searches BOM documents generated from a source product and source id, optionally
        /// narrowed by BOM type.
        /// </summary>
        public List<SelsaRixDocument> GetBOMDocuments(string sourceProduct, string sourceId, string bomType = null)
        {
            Log.Debug("SelsaRixWebService. GetBOMDocuments(). Start. sourceProduct:'" + sourceProduct + "'. sourceId:'" + sourceId + "'");
            if (string.IsNullOrEmpty(sourceProduct)) throw new ArgumentNullException("sourceProduct");
            if (string.IsNullOrEmpty(sourceId)) throw new ArgumentNullException("sourceId");
            if (string.IsNullOrEmpty(Token)) throw new ArgumentNullException("token");

            var target = new StringBuilder(Properties.Resources.API_v1_SearchBOM_EndPoint);

            // Append urlEncoded value
            target.Append(Utils.UrlEncode(sourceProduct));
            // The query string starts right after the encoded product, so sourceId is always the
            // first parameter and every later one joins with '&'.
            target.AppendFormat("?sourceId={0}", Utils.UrlEncode(sourceId));


            // Whitespace-only bomType is treated like null and omitted, a looser test than the
            // IsNullOrEmpty checks on the required arguments.
            if (!string.IsNullOrWhiteSpace(bomType))
            {
                target.AppendFormat("&generationParams.bomType={0}", Utils.UrlEncode(bomType));
            }

            target.AppendFormat("&token={0}", Token);

            var targetUrl = target.ToString();
            var request = InitRequest(targetUrl, Method.GET);

            return ExecuteRequest<List<SelsaRixDocument>>(request);
        }
        /// <summary>
        /// Builds the same URL shape as GetBOMDocuments, against the inventory search endpoint and
        /// without the bomType filter.
        /// </summary>
        public List<SelsaRixDocument> GetInventoryDocuments(string sourceProduct, string sourceId)
        {
            Log.Debug("SelsaRixWebService. GetInventoryDocuments(). Start. sourceProduct:'{0}'. sourceId:'{1}'", sourceProduct, sourceId);
            if (string.IsNullOrEmpty(sourceProduct)) throw new ArgumentNullException("sourceProduct");
            if (string.IsNullOrEmpty(sourceId)) throw new ArgumentNullException("sourceId");
            if (string.IsNullOrEmpty(Token)) throw new ArgumentNullException("token");
            var target = new StringBuilder(Properties.Resources.API_v1_SearchInventory_EndPoint);

            // Append urlEncoded value
            target.Append(Utils.UrlEncode(sourceProduct));

            target.AppendFormat("?sourceId={0}", Utils.UrlEncode(sourceId));

            target.AppendFormat("&token={0}", Token);
            var redirectUrl = target.ToString();

            var request = InitRequest(redirectUrl, Method.GET);

            return ExecuteRequest<List<SelsaRixDocument>>(request);
        }

		/// <summary>
		/// Asks the server to create and return the next part number for an inventory document,
		/// with the id filling {0} of the endpoint. Empty arguments raise ArgumentException rather
		/// than ArgumentNullException, and Token is checked before the id.
		/// </summary>
		public PartNumberDocument CreateAndGetNextPartNumber(string inventoryDocumentId)
        {
            Log.Debug("SelsaRixWebService. CreateAndGetNextPartNumber(). Start");
            if (string.IsNullOrEmpty(Token)) throw new ArgumentException("token");
            if (string.IsNullOrEmpty(inventoryDocumentId)) throw new ArgumentException("inventoryDocumentId");

            var target = new StringBuilder();
			target.AppendFormat(Properties.Resources.API_v1_CreateAndGetNextPartNumber_EndPoint, inventoryDocumentId);
            target.AppendFormat("?token={0}", Token);
            var targetUri = target.ToString();
            var request = InitRequest(targetUri, Method.GET);
			return ExecuteRequest<PartNumberDocument>(request);
        }

		/// <summary>
		/// Uses the same request shape and checks as CreateAndGetNextPartNumber, but against the
		/// next-part-number endpoint.
		/// </summary>
		public PartNumberDocument GetNextPartNumber(string inventoryDocumentId)
		{
			Log.Debug("SelsaRixWebService. GetPartNumber(). Start");
			if (string.IsNullOrEmpty(Token)) throw new ArgumentException("token");
			if (string.IsNullOrEmpty(inventoryDocumentId)) throw new ArgumentException("inventoryDocumentId");

			var target = new StringBuilder();
			target.AppendFormat(Properties.Resources.API_v1_GetNextPartNumber_EndPoint, inventoryDocumentId);
			target.AppendFormat("?token={0}", Token);
			var targetUri = target.ToString();
			var request = InitRequest(targetUri, Method.GET);
			return ExecuteRequest<PartNumberDocument>(request);
		}


        /// <summary>
        /// Reads the user's BOM view configuration from the user-settings endpoint.
        /// </summary>
        public BomViewConfig GetUserSettings()
        {
            Log.Debug("SelsaRixWebService. GetUserSettings(). Start");
            if (string.IsNullOrEmpty(Token)) throw new ArgumentException("token");

            var target = new StringBuilder();
            target.Append(Properties.Resources.API_v1_GetUserSettings_EndPoint);
            
            target.AppendFormat("?token={0}", Token);
            var targetUri = target.ToString();
            var request = InitRequest(targetUri, Method.GET);
            return ExecuteRequest<BomViewConfig>(request);
        }

        /// <summary>
        /// Serializes the settings with Utils.ToJSON and POSTs them to the same endpoint
        /// GetUserSettings reads; the response string is discarded and nothing is returned.
        /// </summary>
        public void SetUserSettings(BomViewConfig selsarixSettings)
        {
            Log.Debug("SelsaRixWebService. SetUserSettings(). Start");
            if (string.IsNullOrEmpty(Token)) throw new ArgumentException("token");

            var target = new StringBuilder();
            target.Append(Properties.Resources.API_v1_GetUserSettings_EndPoint);
            
            target.AppendFormat("?token={0}", Token);
            var targetUri = target.ToString();

            var JSON = Utils.ToJSON(selsarixSettings);
            var request = InitRequest(targetUri, Method.POST);
            request.AddParameter("application/json", JSON, ParameterType.RequestBody);
            ExecuteRequest(request);
        }

        /// <summary>
        /// Lists the catalogs linked to a BOM as graph nodes, from the all-catalogs-of-BOM endpoint
        /// plus "/" and the BOM id.
        /// </summary>
        public List<GraphNode> GetInventoriesOfBOM(string bomDocumentId)
        {
            Log.Trace("SelsaRixWebService. GetInventoriesOfBOM(). Start.");
            if (string.IsNullOrEmpty(Token)) GetToken();
            if (string.IsNullOrEmpty(Token)) throw new ArgumentNullException("token");

            var target = new StringBuilder(Properties.Resources.API_v1_GetAllCatalogsOfBom_EndPoint)
                .AppendFormat("/" + bomDocumentId + "?token=" + Token);
            var request = InitRequest(target.ToString(), Method.GET);
            return ExecuteRequest<List<GraphNode>>(request);
        }

        /// <summary>
        /// Creates a custom object type by POSTing an anonymous object whose Name is "Default" to
        /// the custom object path plus "/type"; CreateCustomObject calls this when no usable type
        /// is found.
        /// </summary>
        public CustomObjectType CreateCustomObjectType()
        {
            Log.Debug("SelsaRixWebService. CreateCustomObjectType(). Start");
            if (string.IsNullOrEmpty(Token)) GetToken();
            if (string.IsNullOrEmpty(Token)) throw new ArgumentNullException("token");
            
            var target = new StringBuilder(Properties.Resources.API_v1_GetCustomObject).AppendFormat("/type?token=" + Token);

            var request = InitRequest(target.ToString(), Method.POST);

            var body = new { Name = "Default" };
            var JSON = Utils.ToJSON(body);

            request.AddParameter("application/json", JSON, ParameterType.RequestBody);

            return ExecuteRequest<CustomObjectType>(request);
        }

        /// <summary>
        /// Creates a custom object document under the first existing custom object type, creating
        /// the "Default" type first when needed, then POSTs the design flags with the type id in
        /// the query.
        /// </summary>
        public SelsaRixDocument CreateCustomObject(string projectName, bool isDesign = true, string designDocumentType = "MULTI_LEVEL")
        {
            Log.Debug("SelsaRixWebService. CreateCustomObject(). Start");
            if (string.IsNullOrEmpty(Token)) GetToken();
            if (string.IsNullOrEmpty(Token)) throw new ArgumentNullException("token");

            // customObjectTypeId 
            var customObjectTypeId = GetCustomObjectTypes().FirstOrDefault()?.Id;
            if (string.IsNullOrEmpty(customObjectTypeId))
                customObjectTypeId = CreateCustomObjectType().Id;

            var target = new StringBuilder(Properties.Resources.API_v1_GetCustomObject).AppendFormat("?typeId=" + customObjectTypeId + "&token=" + Token );
            
            
            var request = InitRequest(target.ToString(), Method.POST);

            // designDocumentType defaults to "MULTI_LEVEL"; passing null or empty leaves the field
            // out of the body instead of sending it empty.
            if (!string.IsNullOrEmpty(designDocumentType))
            {
                var body = new { isDesign = isDesign, designDocumentSpecification = projectName, designDocumentType = designDocumentType };
                var bodyJson = Utils.ToJSON(body);
                request.AddParameter("application/json", bodyJson, ParameterType.RequestBody);
            }
            else
            {
                var body = new { isDesign = isDesign, designDocumentSpecification = projectName };
                var bodyJson = Utils.ToJSON(body);
                request.AddParameter("application/json", bodyJson, ParameterType.RequestBody);
            }

            return ExecuteRequest<SelsaRixDocument>(request);
        }

        /// <summary>
        /// Lists the existing custom object types; CreateCustomObject uses only the first entry.
        /// </summary>
        public List<CustomObjectType> GetCustomObjectTypes()
        {
            Log.Debug("SelsaRixWebService. GetCustomObjectTypes(). Start");
            if (string.IsNullOrEmpty(Token)) GetToken();
            if (string.IsNullOrEmpty(Token)) throw new ArgumentNullException("token");

            var target = new StringBuilder(Properties.Resources.API_v1_GetCustomObjectTypes).AppendFormat("?token=" + Token);

            var request = InitRequest(target.ToString(), Method.GET);
            return ExecuteRequest<List<CustomObjectType>>(request);
        }

        /// <summary>
        /// Lists custom object documents. With onlyDesign true the query gets "&amp;isDesign=True",
        /// since bool formats with a capital T; with false no isDesign parameter is sent, so no
        /// filter to non-design objects is requested.
        /// </summary>
        public List<SelsaRixDocument> GetAllCustomObjects(bool onlyDesign = true)
        {
            Log.Debug("SelsaRixWebService. GetAllCustomObjects(). Start");
            if (string.IsNullOrEmpty(Token)) GetToken();
            if (string.IsNullOrEmpty(Token)) throw new ArgumentNullException("token");

            var target = new StringBuilder(Properties.Resources.API_v1_GetCustomObjects).AppendFormat("?token=" + Token);
            if (onlyDesign)
            {
                target.AppendFormat("&isDesign={0}", onlyDesign);
            }
            var request = InitRequest(target.ToString(), Method.GET);
            return ExecuteRequest<List<SelsaRixDocument>>(request);
        }
    }
}
