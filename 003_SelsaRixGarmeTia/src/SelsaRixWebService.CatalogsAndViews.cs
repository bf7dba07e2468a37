/*
 * Client calls to the SelsaRix REST API for catalogs, BOMs, templates, views, property tables,
 * files and Forge tokens. Most methods follow one sequence: call GetToken when Token is empty,
 * throw ArgumentNullException("token") if it is still empty, build the endpoint from a resource
 * string with the token as a query parameter, create the request with InitRequest and an HTTP
 * method, attach a JSON body from Utils.ToJSON where needed, and pass it to ExecuteRequest to read
 * the reply. Token and BaseURL are the shared state. GetPluginInfo, GetForgeToken and
 * PostForgeTranslationRequest skip the token step, and GetFileDownloadUrl only builds a URL
 * without sending it.
 */
using Newtonsoft.Json.Linq;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.InternalLogger;
using SelsaRix.GarmeTia.Models;
using SelsaRix.GarmeTia.Models.CustomObject;
using SelsaRix.GarmeTia.Models.SelsaRixDocument;
using SelsaRix.GarmeTia.Models.SelsaRixGraph;
using SelsaRix.GarmeTia.Models.PartNumberDocument;
using SelsaRix.GarmeTia.Models.Property;
using SelsaRix.GarmeTia.Models.View;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;

namespace SelsaRix.GarmeTia
{
    public partial class SelsaRixWebService
    {
        #region Integration Downloader Support

        /// <summary>
        /// Returns the server's checksum for one stored file as a string. The fileId is spliced
        /// into the path without URL encoding, so it must already be safe to use in a URL path.
        /// </summary>
        public string GetFileChecksum(string fileId)
        {
            Log.Trace("SelsaRixWebService. GetFileChecksum(). Start.");

            // The token is fetched lazily on first use; the second check below turns a failed
            // sign-in into an exception before any URL is built with an empty token.
            if (String.IsNullOrEmpty(Token))
            {
                GetToken();
            }

            if (String.IsNullOrEmpty(Token))
            {
                throw new ArgumentNullException("token");
            }

            StringBuilder sbReqUrl = new StringBuilder(Properties.Resources.API_v2_FileEndpoint)
                .AppendFormat("/file/" + fileId + "/metadata/checksum?token=" + Token + "&");

            var request = InitRequest(sbReqUrl.ToString());

            return ExecuteRequest<string>(request, null, true);
        }

        #endregion

        /// <summary>
        /// Looks up plugin information for a source product without using the session token. The
        /// product name is URL-encoded and appended directly to the resource string with no
        /// separator added, so the resource must already end where the name belongs.
        /// </summary>
        public PluginInfo GetPluginInfo(string sourceProductName)
        {
            Log.Trace($"SelsaRixWebService. CheckForUpdates(). Start");
            // A null or empty product name throws before any request is built.
            if (String.IsNullOrEmpty(sourceProductName))
            {
                throw new ArgumentNullException($"sourceProductName");
            }
            var endPointUrl = new StringBuilder(Properties.Resources.API_v1_PluginInfo_EndPoint);
            endPointUrl.Append(Utils.UrlEncode(sourceProductName));
            var endpoint = endPointUrl.ToString();
            var request = InitRequest(endpoint);
            return ExecuteRequest<PluginInfo>(request, null, false);
        }

        /// <summary>
        /// Asks the server for the upload size limit and deserialises the reply body directly as a
        /// long.
        /// </summary>
        public long GetFileMaxSizeForUpload()
        {
            Log.Trace("SelsaRixWebService. GetFileMaxSizeForUpload(). Start");

            if (String.IsNullOrEmpty(Token))
            {
                GetToken();
            }

            if (String.IsNullOrEmpty(Token))
            {
                throw new ArgumentNullException("token");
            }
            // The token is the only query parameter, so the endpoint is <max size
            // endpoint>?token=<token>.
            var sbResourceUrl = new StringBuilder(Properties.Resources.API_v2_FileMaxSize_EndPoint)
                .AppendFormat("?token=" + Token);
            var endpoint = sbResourceUrl.ToString();
            var request = InitRequest(endpoint);
            return ExecuteRequest<long>(request, null, false);
        }

        /// <summary>
        /// Reads the design upload limits from the custom-object resource extended with
        /// /design/limitation, and deserialises the reply as a DesignLimitation.
        /// </summary>
        public DesignLimitation GetDesignLimitForUpload()
        {
            Log.Trace("SelsaRixWebService. GetDesignLimitForUpload(). Start");

            if (String.IsNullOrEmpty(Token))
            {
                GetToken();
            }

            if (String.IsNullOrEmpty(Token))
            {
                throw new ArgumentNullException("token");
            }
            var sbResourceUrl = new StringBuilder(Properties.Resources.API_v1_GetCustomObject)
                .AppendFormat("/design/limitation?token=" + Token);
            var endpoint = sbResourceUrl.ToString();
            var request = InitRequest(endpoint);
            return ExecuteRequest<DesignLimitation>(request, null, false);
        }

        /// <summary>
        /// This function doesn't return list of catalogs with ID.
        /// To get this information you have you have to call GetCatalogList
        /// </summary>     
        public List<GraphNode> GetCatalogListByParam(bool autoPartNumbersGeneration = false)
        {
            Log.Trace("SelsaRixWebService. GetCatalogListByParam(). Start.");
            if (String.IsNullOrEmpty(Token))
            {
                GetToken();
            }

            if (String.IsNullOrEmpty(Token))
            {
                throw new ArgumentNullException("token");
            }

            // The path is a literal rather than a resource string, so any change to the inventory
            // route has to be made here.
            var endPointSb = new StringBuilder("v1/api/inventory/find/byparams");
            endPointSb.AppendFormat("?token={0}", Token);
            var endpoint = endPointSb.ToString();

            var request = InitRequest(endpoint, Method.POST);

            // The flag travels in the JSON body of a POST as a serialised
            // InventorySettingsRequest, not in the query string like the other catalog filters.
            var inventorySettingsRequest = new InventorySettingsRequest(autoPartNumbersGeneration);
            var reqBody = Utils.ToJSON(inventorySettingsRequest);
            request.AddParameter("application/json", reqBody, ParameterType.RequestBody);
            return ExecuteRequest<List<GraphNode>>(request);
        }

        /// <summary>
        /// Gets the list of catalogs from server.
        /// </summary>
        /// <returns>List of catalogs.</returns>
        public List<GraphNode> GetCatalogList(bool isDesign = false)
        {
            Log.Trace("SelsaRixWebService. GetCatalogList(). Start.");

            if (String.IsNullOrEmpty(Token))
            {
                GetToken();
            }

            if (String.IsNullOrEmpty(Token))
            {
                throw new ArgumentNullException("token");
            }

            var endPointSb = new StringBuilder(Properties.Resources.API_v1_GetAllCatalogs_EndPoint);
            endPointSb.AppendFormat("?token={0}", Token);
            // Example: isDesign true yields <catalogs endpoint>?token=<token>&catalogType=DESIGN,
            // while false sends only the token with no type filter.
            if (isDesign)
                endPointSb.Append("&catalogType=DESIGN");
            var endpoint = endPointSb.ToString();

            var request = InitRequest(endpoint);
            return ExecuteRequest<List<GraphNode>>(request);
        }

        /// <summary>
        /// Gets the list of catalogs by part number from server.
        /// </summary>
        /// <returns>List of catalogs.</returns>
        public List<GraphNode> GetCatalogListByPartNumber(string partNumber)
        {
            Log.Trace("SelsaRixWebService. GetCatalogList(). Start.");

            if (String.IsNullOrEmpty(Token))
            {
                GetToken();
            }

            if (String.IsNullOrEmpty(Token))
            {
                throw new ArgumentNullException("token");
            }

            var endpointSb = new StringBuilder(Properties.Resources.API_v1_GetCatalogsByPartNumber_EndPoint);
            // The part number is URL-encoded so spaces or symbols survive the query string; the
            // token is inserted as it is.
            endpointSb.AppendFormat("?partNumber={0}&token={1}", Utils.UrlEncode(partNumber), Token);
            var endpoint = endpointSb.ToString();

            var request = InitRequest(endpoint);
            return ExecuteRequest<List<GraphNode>>(request);
        }

        /// <summary>
        /// Chooses between update and create by the catalog's Value, which holds its id. A
        /// non-empty id patches that catalog and returns the same pair object unchanged. A null or
        /// empty id creates a new catalog and returns the server's name and id for it. A null
        /// catalog throws NullReferenceException at the Value check. The token is fetched here, so
        /// both callees find it already set.
        /// </summary>
        public NameValuePair<string> CreateOrPatchCatalogWithPnSetup(NameValuePair<string> catalog, PartNumberSetup pnSetup)
        {
            Log.Trace("SelsaRixWebService.GetCatalogList(). Start.");

            if (String.IsNullOrEmpty(Token))
            {
                GetToken();
            }

            if (String.IsNullOrEmpty(Token))
            {
                throw new ArgumentNullException("token");
            }

            if (!String.IsNullOrEmpty(catalog.Value))
            {
                PatchCatalogWithPnSetup(catalog, pnSetup);

                return catalog;
            }

            return CreateCatalogWithPnSetup(pnSetup);
        }

        public void PatchCatalogWithPnSetup(NameValuePair<string> catalog, PartNumberSetup pnSetup)
        {
            Log.Trace("SelsaRixWebService.PatchCatalogWithPnSetup(). Start.");

            if (String.IsNullOrEmpty(Token))
            {
                GetToken();
            }

            if (String.IsNullOrEmpty(Token))
            {
                throw new ArgumentNullException("token");
            }

            // The resource string is a format string with the catalog id as {0} and the token as
            // {1}. The method returns nothing, so the reply is not inspected here.
            var endPointSb = string.Format(Properties.Resources.API_v1_patchCatalogWithPnSetup, catalog.Value, Token);
            var request = InitRequest(endPointSb, Method.PATCH);

            var pnSetupReq = Utils.ToJSON(pnSetup);
            request.AddParameter("application/json", pnSetupReq, ParameterType.RequestBody);

            ExecuteRequest(request);
        }

        public NameValuePair<string> CreateCatalogWithPnSetup(PartNumberSetup pnSetup)
        {
            Log.Trace("SelsaRixWebService.CreateCatalogWithPnSetup(). Start.");

            if (String.IsNullOrEmpty(Token))
            {
                GetToken();
            }

            if (String.IsNullOrEmpty(Token))
            {
                throw new ArgumentNullException("token");
            }

            // In this resource format the token is the only placeholder, {0}.
            var endPointSb = string.Format(Properties.Resources.API_v1_createCatalogWithPnSetup, Token);
            var request = InitRequest(endPointSb, Method.POST);

            var pnSetupReq = Utils.ToJSON(pnSetup);
            request.AddParameter("application/json", pnSetupReq, ParameterType.RequestBody);

            // The reply is read as a SelsaRixDocument and reduced to a name/id pair. This is the
            // same shape CreateOrPatchCatalogWithPnSetup returns for existing catalogs.
            SelsaRixDocument document = ExecuteRequest<SelsaRixDocument>(request);

            return new NameValuePair<string>()
            {
                Name = document.Name,
                Value = document.Id
            };
        }

        /// <summary>
        /// Gets the list of BOMs from server.
        /// </summary>
        /// <returns>List of BOMs.</returns>
        public List<GraphNode> GetBOMList(bool isDesign = false)
        {
            Log.Trace("SelsaRixWebService. GetBOMList(). Start.");

            if (String.IsNullOrEmpty(Token))
            {
                GetToken();
            }

            if (String.IsNullOrEmpty(Token))
            {
                throw new ArgumentNullException("token");
            }

            // The token starts the query string so the optional BOM type filter below can follow
            // with &.
            var sbResourceUrl = new StringBuilder(Properties.Resources.API_v1_GetAllBoms_EndPoint)
                .AppendFormat("?token=" + Token);
            // Example: isDesign true appends &bomtype=design_bom. This filter uses a different
            // parameter name and casing from the catalog list's catalogType=DESIGN.
            if (isDesign)
                sbResourceUrl.Append("&bomtype=design_bom");
            var endpoint = sbResourceUrl.ToString();

            var request = InitRequest(endpoint);

            return ExecuteRequest<List<GraphNode>>(request);
        }

        /// <summary>
        /// Gets the list of templates from server.
        /// </summary>
        /// <returns>List of templates.</returns>
        public List<SelsaRixTemplate> GetTemplateList()
        {
            Log.Trace("SelsaRixWebService. GetTemplates(). Start.");

            if (String.IsNullOrEmpty(Token))
            {
                GetToken();
            }

            if (String.IsNullOrEmpty(Token))
            {
                throw new ArgumentNullException("token");
            }

            // Built by plain concatenation, giving <template endpoint>?token=<token> with no
            // trailing &.
            var endpoint = Properties.Resources.API_v1_Template_EndPoint + "?token=" + Token;

            var request = InitRequest(endpoint);

            return ExecuteRequest<List<SelsaRixTemplate>>(request);
        }

        /// <summary>
        /// Creates a view from a view template.
        /// </summary>
        /// <param name="viewTemplate">View template of a BOM or sub-assembly.</param>
        /// <returns>Created View.</returns>
        public ViewStructure CreateView(ViewTemplate viewTemplate)
        {
            Log.Trace("SelsaRixWebService. CreateView(). Start.");

            if (String.IsNullOrEmpty(Token))
            {
                GetToken();
            }

            if (String.IsNullOrEmpty(Token))
            {
                throw new ArgumentNullException("token");
            }

            // The template goes as the JSON body of a PUT to the single-view resource. GetView and
            // DeleteView extend this same base path with an id.
            var sbResourceUrl = new StringBuilder(Properties.Resources.API_v1_GlobalViewConfig)
                .AppendFormat("?token=" + Token + "&");
            var request = InitRequest(sbResourceUrl.ToString(), Method.PUT);
            request.AddParameter("application/json", Utils.ToJSON(viewTemplate), ParameterType.RequestBody);

            return (ExecuteRequest<ViewStructure>(request));
        }

        /// <summary>
        /// Gets the list of views from server.
        /// </summary>
        /// <returns>List of views.</returns>
        public List<ViewStructure> GetViews()
        {
            Log.Trace("SelsaRixWebService. GetViews(). Start.");

            if (String.IsNullOrEmpty(Token))
            {
                GetToken();
            }

            if (String.IsNullOrEmpty(Token))
            {
                throw new ArgumentNullException("token");
            }

            // Listing uses the plural view-config resource plus /list, not the single-view
            // resource used to create, get and delete views.
            var sbResourceUrl = new StringBuilder(Properties.Resources.API_v1_GlobalViewConfigs)
                .AppendFormat("/list?token=" + Token + "&");
            var request = InitRequest(sbResourceUrl.ToString());

            return (ExecuteRequest<List<ViewStructure>>(request));
        }

        /// <summary>
        /// Gets a view structure with specific id.
        /// </summary>
        /// <returns>Selected view.</returns>
        public ViewStructure GetView(string viewId)
        {
            Log.Trace("SelsaRixWebService. GetView(). Start.");

            if (String.IsNullOrEmpty(Token))
            {
                GetToken();
            }

            if (String.IsNullOrEmpty(Token))
            {
                throw new ArgumentNullException("token");
            }

            // viewId is inserted without encoding between the resource and the query, giving <view
            // endpoint>/<viewId>?token=<token>&.
            var sbResourceUrl = new StringBuilder(Properties.Resources.API_v1_GlobalViewConfig)
                .AppendFormat("/" + viewId + "?token=" + Token + "&");
            var request = InitRequest(sbResourceUrl.ToString());

            return (ExecuteRequest<ViewStructure>(request));
        }

        /// <summary>
        /// Deletes view with specific id.
        /// </summary>
        public void DeleteView(string viewId)
        {
            Log.Trace("SelsaRixWebService. DeleteView(). Start.");

            if (String.IsNullOrEmpty(Token))
            {
                GetToken();
            }

            if (String.IsNullOrEmpty(Token))
            {
                throw new ArgumentNullException("token");
            }

            var sbResourceUrl = new StringBuilder(Properties.Resources.API_v1_GlobalViewConfig)
                .AppendFormat("/" + viewId + "?token=" + Token + "&");
            // Same URL as GetView; only the DELETE method differs, and nothing from the reply is
            // returned.
            var request = InitRequest(sbResourceUrl.ToString(), Method.DELETE);

            ExecuteRequest(request);
        }

        /// <summary>
        /// Gets the default BOM columns.
        /// </summary>
        /// <returns>Default list of columns.</returns>
        public ViewStructure GetDefaultBomView()
        {
            Log.Trace("SelsaRixWebService. GetDefaultBomProperties(). Start.");

            if (String.IsNullOrEmpty(Token))
            {
                GetToken();
            }

            if (String.IsNullOrEmpty(Token))
            {
                throw new ArgumentNullException("token");
            }

            // No id or filter is sent, only the token; the server decides which columns make up
            // the default view.
            var sbResourceUrl = new StringBuilder(Properties.Resources.API_v1_GetDefaultBomView)
                .AppendFormat("?token=" + Token + "&");
            var request = InitRequest(sbResourceUrl.ToString());

            return (ExecuteRequest<ViewStructure>(request));
        }

        /// <summary>
        /// Gets a list of document properties from a predefined view.
        /// </summary>
        /// <returns>The document view.</returns>
        public ViewStructure GetAllDocumentProperties()
        {
            Log.Trace("SelsaRixWebService. GetAllDocumentProperties(). Start.");

            if (String.IsNullOrEmpty(Token))
            {
                GetToken();
            }

            if (String.IsNullOrEmpty(Token))
            {
                throw new ArgumentNullException("token");
            }

            // Document properties come back wrapped in a ViewStructure, the same type the view
            // calls return, rather than as a list of Property objects.
            var sbResourceUrl = new StringBuilder(Properties.Resources.API_v1_AllDocumentProperties)
                .AppendFormat("?token=" + Token + "&");
            var request = InitRequest(sbResourceUrl.ToString());

            return (ExecuteRequest<ViewStructure>(request));
        }
        /// <summary>
        /// Gets the list of property tables from server.
        /// </summary>
        /// <returns>List of property tables.</returns>
        public List<PropertyTable> GetPropertyTables()
        {
            Log.Trace("SelsaRixWebService. GetPropertyTables(). Start.");

            if (String.IsNullOrEmpty(Token))
            {
                GetToken();
            }

            if (String.IsNullOrEmpty(Token))
            {
                throw new ArgumentNullException("token");
            }

            // The list call sends only the token; GetPropertyTable below adds an id segment to a
            // separate single-table resource.
            var sbResourceUrl = new StringBuilder(Properties.Resources.API_v1_PropertyTables)
                .AppendFormat("?token=" + Token + "&");
            var request = InitRequest(sbResourceUrl.ToString());

            return (ExecuteRequest<List<PropertyTable>>(request));
        }


        /// <summary>
        /// Gets a property table with specific id.
        /// </summary>
        /// <returns>Selected property table.</returns>
        public PropertyTable GetPropertyTable(string propertyTableId)
        {
            Log.Trace("SelsaRixWebService. GetPropertyTables(). Start.");

            if (String.IsNullOrEmpty(Token))
            {
                GetToken();
            }

            if (String.IsNullOrEmpty(Token))
            {
                throw new ArgumentNullException("token");
            }

            // The table id is appended as a path segment without encoding.
            var sbResourceUrl = new StringBuilder(Properties.Resources.API_v1_PropertyTable)
                .AppendFormat("/" + propertyTableId + "?token=" + Token + "&");
            var request = InitRequest(sbResourceUrl.ToString());

            return (ExecuteRequest<PropertyTable>(request));
        }

        /// <summary>
        /// Gets the list of properties of a property table from server.
        /// </summary>
        /// <returns>List of properties.</returns>
        public List<Property> GetPropertiesOfPropertyTable(string propertyTableId)
        {
            Log.Trace("SelsaRixWebService. GetPropertyTables(). Start.");

            if (String.IsNullOrEmpty(Token))
            {
                GetToken();
            }

            if (String.IsNullOrEmpty(Token))
            {
                throw new ArgumentNullException("token");
            }

            // Properties are fetched from the properties resource with /propertytable/<id>
            // appended, not from the property-table resource used by GetPropertyTable.
            var sbResourceUrl = new StringBuilder(Properties.Resources.API_v1_PropertyTableProperties)
                .AppendFormat("/propertytable/" + propertyTableId + "?token=" + Token + "&");
            var request = InitRequest(sbResourceUrl.ToString());

            return (ExecuteRequest<List<Property>>(request));
        }

        /// <summary>
        /// Update source Id of SelsaRix document.
        /// </summary>
        /// <returns>True if the source id was updated.</returns>
        public bool UpdateDocumentSourceId(string bomId, string newSourceId, string newConfigurationName)
        {
            Log.Trace("SelsaRixWebService. UpdateDocumentSourceId(). Start.");

            if (String.IsNullOrEmpty(Token))
            {
                GetToken();
            }

            // The token checks sit outside the try, so a failed sign-in still throws. Any error
            // from building or executing the PATCH is logged as a warning and reported as false.
            if (String.IsNullOrEmpty(Token))
            {
                throw new ArgumentNullException("token");
            }

            try
            {
                // The resource is a format string whose {0} is the BOM id; the token is appended
                // afterwards as the only query parameter.
                var resource = string.Format(Properties.Resources.API_v1_updateDocumentSourceId, bomId);
                var request = InitRequest( resource + "?token=" + Token, Method.PATCH);
                var roadlightUpdateSourceIdRequest = new RoadlightUpdateSourceIdRequest(newSourceId, newConfigurationName);
                var body = Utils.ToJSON(roadlightUpdateSourceIdRequest);
                request.AddParameter("application/json", body, ParameterType.RequestBody);
                var result = ExecuteRequest<SourceIdUpdateInfo>(request);
                // Success means only that a non-null SourceIdUpdateInfo came back; its fields are
                // not checked.
                return (result != null);
            }
            catch (Exception exp)
            {
                Log.Warn("SelsaRixWebService.UpdateDocumentSourceId(). Failed to update document source id, message '{0}'", exp.Message);
            }

            return false;
        }

        /// <summary>
        /// Fetches a stored cloud file by name and returns the reply as raw bytes. The path is a
        /// literal with a leading slash, unlike the download URL built below, and the filename is
        /// inserted without encoding.
        /// </summary>
        public byte[] DownloadSelsaRixFile(string filename)
        {
            Log.Trace("SelsaRixWebService. DownloadSelsaRixFile(). Start.");

            if (String.IsNullOrEmpty(Token))
            {
                GetToken();
            }

            if (String.IsNullOrEmpty(Token))
            {
                throw new ArgumentNullException("token");
            }

            var sbResourceUrl = new StringBuilder("/v2/api/files/cloud")
                .AppendFormat("/" + filename + "?token=" + Token + "&");
            var request = InitRequest(sbResourceUrl.ToString());

            return (ExecuteRequest<byte[]>(request));
        }

        /// <summary>
        /// Builds an absolute download link but sends no request: BaseURL +
        /// v2/api/files/cloud/&lt;filename&gt;?token=&lt;token&gt;&amp;. The path has no leading
        /// slash, so BaseURL must end with one for the segments to join. The returned link carries
        /// the session token in its query.
        /// </summary>
        public string GetFileDownloadUrl(string filename)
        {
            Log.Trace("SelsaRixWebService. GetFileDownloadUrl(). Start.");

            if (String.IsNullOrEmpty(Token))
            {
                GetToken();
            }

            if (String.IsNullOrEmpty(Token))
            {
                throw new ArgumentNullException("token");
            }

            var sbResourceUrl = new StringBuilder(BaseURL + "v2/api/files/cloud")
                .AppendFormat("/" + filename + "?token=" + Token + "&");

            return (sbResourceUrl.ToString());
        }

        /// <summary>
        /// Gets the Forge token from server.
        /// </summary>
        /// <returns>Selected Autodesk token.</returns>
        public AccessTokenInfo GetForgeToken(string scope)
        {
            // Uses Token as it stands, with no GetToken call or empty check, so an earlier call
            // must already have signed in. The body is built by hand; for example, scope "x" gives
            // {"scope":"x"}.
            var sbResourceUrl = Properties.Resources.API_v1_ForgeToken_EndPoint + "?token=" + Token;
            var request = InitRequest(sbResourceUrl, Method.POST);
            var body = "{\"scope\":\"" + scope + "\"}";
            request.AddParameter("application/json", body, ParameterType.RequestBody);
            return (ExecuteRequest<AccessTokenInfo>(request));
        }

        /// <summary>
        /// Requests for BOM file translation to Forge.
        /// </summary>
        /// <returns>Forge translation job id.</returns>
        public string PostForgeTranslationRequest(string modelUrn, string references)
        {
            // Also uses Token without fetching or checking it. The anonymous object serialises to
            // a body with modelUrn and references fields named after the parameters, and the
            // string from the non-generic ExecuteRequest is returned as it is.
            var resource = Properties.Resources.API_v1_ForgeTranslation_EndPoint + "?token=" + Token;
            var request = InitRequest(resource, Method.POST);
            var body = Utils.ToJSON(new { modelUrn, references });
            request.AddParameter("application/json", body, ParameterType.RequestBody);
            return (ExecuteRequest(request));
        }

    }
}
