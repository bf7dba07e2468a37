/*
 * Builds web links to BOM spreadsheets from CAD entities or document ids, using a SelsaRix web
 * service client created from the configuration. The constructor stores the CAD system display
 * name and creates the client and the app base URL. UpdateApiConfiguration rebuilds them only when
 * the API URL or login has changed. Each public method requests a token, finds a document id
 * (assemblies by source id, parts by part number, design BOMs by file name) and formats the link
 * through GetDocumentUrl, appending query parameters.
 */
using System;
using System.IO;
using System.Linq;
using SelsaRix.ConfigurationStore;
using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.InternalLogger;
using SelsaRix.GarmeTia;
using SelsaRix.Serializer;
using SelsaRix.Serializer.Model;

namespace SelsaRix.Importer
{
    public class LinkProvider
    {
        private readonly ConfigurationModel _configuration;
        private readonly string _cadSystemName;
        /// <summary>
        /// The app URL derived from the API URL, refreshed together with _api.
        /// </summary>
        private string _baseUrl;
        
        /// <summary>
        /// Set to null when InitializeApiConfiguration catches an exception.
        /// </summary>
        private SelsaRixWebService _api;

        public LinkProvider(ConfigurationModel configuration)
        {
            _configuration = configuration;
            _cadSystemName = ConfigurationHelper.GetCadSystemDisplayName(_configuration);
            InitializeApiConfiguration();
        }

        public void UpdateApiConfiguration()
        {
            // Keeps the current client when its BaseURL contains the configured API URL and its
            // login matches; a null client or any mismatch triggers a rebuild.
            if (_api != null && _api.BaseURL.Contains(_configuration.UrlApi) && _api.Login == _configuration.UserLogin)
                return;

            InitializeApiConfiguration();
        }

        /// <summary>
        /// Every exception, including a failed token request, is swallowed and gives null.
        /// default(EBOMType) is the enum's zero value, so the link type follows whichever mapping
        /// in GetDocumentUrl that value meets.
        /// </summary>
        public string GetBoMUrl(string sourceId, SerializerContext serializerContext)
        {
            try
            {
                _api.GetToken(true);

                if (string.IsNullOrEmpty(sourceId)) return null;

                var documentId = GetDocumentId(sourceId, serializerContext);
                return GetDocumentUrl(documentId, default(EBOMType));
            }
            catch
            {
                // ignored
            }

            return null;
        }


        public string GetBoMUrl(ICADEntity entity, SerializerContext serializerContext)
        {
            _api.GetToken(true);

            var documentId = GetDocumentId(entity, serializerContext);
            if (string.IsNullOrEmpty(documentId)) return null;

            // Assemblies map to the engineering view (path "bom", viewMode=multiple); every other
            // entity type maps to the inventory view (path "inventory", viewMode=single).
            return GetDocumentUrl(documentId, entity.Type == CADEntityType.Assembly ? EBOMType.EngineeringView : EBOMType.Inventory);
        }

        public string ResolveDesignBOMLink(ICADEntity entity, SerializerContext serializerContext)
        {
            string token = _api.GetToken(true);

            // Unlike ResolveBOMLink, this finds the document by matching the entity's file name
            // against the BOM list instead of by source id or part number.
            var documentId = GetDesignDocumentId(entity, serializerContext);
            if (string.IsNullOrEmpty(documentId)) return null;

            var currentUrl = GetDocumentUrl(
                    documentId,
                    entity.Type == CADEntityType.Assembly ? EBOMType.EngineeringView : EBOMType.Inventory);

            // For example, base B, id 7 and an assembly give
            // "B/spreadsheet/bom/7?viewMode=multiple&cadSystem=N&layout=minimal&token=T".
            return currentUrl + $"&cadSystem={_cadSystemName}" + $"&layout=minimal" + "&token=" + token;
        }

        public string ResolveBOMLink(ICADEntity entity, SerializerContext serializerContext)
        {
            string token = _api.GetToken(true);

            var documentId = GetDocumentId(entity, serializerContext);
            if (string.IsNullOrEmpty(documentId)) return null;

            var currentUrl = GetDocumentUrl(
                    documentId,
                    entity.Type == CADEntityType.Assembly ? EBOMType.EngineeringView : EBOMType.Inventory);

            return currentUrl + $"&cadSystem={_cadSystemName}" + $"&layout=minimal" + "&token=" + token;
        }


        /// <summary>
        /// Returns an empty string rather than null for a missing id, and the link has no layout
        /// parameter.
        /// </summary>
        public string ResolveBOMLink(string documentId, CADEntityType entityType = CADEntityType.Assembly)
        {
            if (string.IsNullOrEmpty(documentId))
                return string.Empty;

            var token = _api.GetToken(true);

            var currentUrl = GetDocumentUrl(
                documentId,
                entityType == CADEntityType.Assembly ? EBOMType.EngineeringView : EBOMType.Inventory);

            return currentUrl + $"&cadSystem={_cadSystemName}" + $"&token=" + token;
        }


        private void InitializeApiConfiguration()
        {
            try
            {
                _baseUrl = Utils.GetAppUrlByApiUrl(_configuration.UrlApi);
                _api = new SelsaRixWebService(_configuration);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"Failed to initialize api configuration: {ex.Message}");
                _api = null;
            }
        }

        private string GetDocumentId(string sourceId, SerializerContext serializerContext)
        {
            // Takes the id of the first document found for this product and source id, or null
            // when there is none.
            return _api.GetBOMDocuments(serializerContext.SourceProductName, sourceId)?.FirstOrDefault()?.Id ?? null;
        }

        private string GetDocumentId(ICADEntity entity, SerializerContext serializerContext)
        {
            var name = serializerContext.GetName(entity);
            var sourceId = serializerContext.GetSourceID(entity);

            if (entity.Type == CADEntityType.Assembly)
                return _api.GetBOMDocuments(serializerContext.SourceProductName, sourceId)?.FirstOrDefault()?.Id ?? null;

            // Parts are looked up by their name, used as a part number, and resolve to the ItemsId
            // of the first catalog entry.
            var partBoms = _api.GetCatalogListByPartNumber(name);
            if (partBoms == null) return null;

            return partBoms.FirstOrDefault()?.ItemsId;
        }

        private string GetDesignDocumentId(ICADEntity entity, SerializerContext serializerContext)
        {
            try
            {
                // The comparison ignores case and matches the full file name, extension included,
                // against BomPartNumber. Failures are logged as a warning and give null.
                var file = _api.GetBOMList(true).Find(f => string.Equals(f.BomPartNumber, Path.GetFileName(entity.FilePath), StringComparison.InvariantCultureIgnoreCase));

                if (file != null)
                    return file.BomId;
            }
            catch (Exception ex)
            {
                Log.Warn($"GetDesignDocumentId.{nameof(GetDesignDocumentId)}().Failed to resolve design BOM link: {{0}}", ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Only Inventory gives the "inventory" path, and only EngineeringView gives
        /// viewMode=multiple; any other value gives "bom" with viewMode=single.
        /// </summary>
        private string GetDocumentUrl(string bomId, EBOMType eBomType = EBOMType.EngineeringView)
        {
            const string documentUrlFormat = "{0}/spreadsheet/{1}/{2}?viewMode={3}";

            var type = eBomType == EBOMType.Inventory ? "inventory" : "bom";
            var view = eBomType == EBOMType.EngineeringView ? "multiple" : "single";

            return string.Format(documentUrlFormat, _baseUrl, type, bomId, view);
        }
    }
}
