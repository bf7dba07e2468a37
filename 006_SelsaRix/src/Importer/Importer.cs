/*
 * Exports CAD data extracted from a host application to the web service as BOM and part-catalog
 * documents, then uploads derived files. Import() resets the previous result, raises the
 * before-import hooks, runs DoImportInternal, and always raises the after-import hooks in its
 * finally block. DoImportInternal checks credentials, connection and storage, gets entities from
 * the extractor delegate, and serializes them with BOMSerializer. It moves catalog items that the
 * server already holds in exactly one catalog into per-catalog structures, sends catalogs and the
 * BOM in parallel, deletes old parts-used BOMs and links the BOM to each catalog id. Progress goes
 * through ChangeState, which writes to the shared State object, raises OnStateChanged and throws
 * if cancellation was requested. File uploads use a named-pipe uploader service with a local REST
 * fallback, and smart sync compares file hashes kept as row metadata.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.Dashboard;
using SelsaRix.Importer.Helpers;
using SelsaRix.Importer.Model;
using SelsaRix.Importer.UploaderServiceReference;
using SelsaRix.InternalLogger;
using SelsaRix.GarmeTia;
using SelsaRix.GarmeTia.Models;
using SelsaRix.GarmeTia.Models.CustomObject;
using SelsaRix.GarmeTia.Models.SelsaRixDocument;
using SelsaRix.GarmeTia.Models.SelsaRixGraph;
using SelsaRix.GarmeTia.Models.RowMetadata;
using SelsaRix.Serializer;
using SelsaRix.Serializer.Model;
using SelsaRix.UI;

namespace SelsaRix.Importer
{
   public partial class Importer
   {
      /// <summary>
      /// Notification that import will start
      /// </summary>
      public static event Action OnImportStarted;
      /// <summary>
      /// True while derived files are being exported
      /// </summary>
      public static bool DerivedFileExportInProgress { get; private set; } = false; 

      /// <summary>
      /// Notification that import will done
      /// </summary>
      public static event Action<List<SelsaRixDocument>, bool> OnImportDone;

      /// <summary>
      /// Notification before import, it is possible to cancel the import by returning 'false'
      /// </summary>
      public event Func<bool> OnBeforeImport;

      /// <summary>
      /// Normal import notification
      /// </summary>
      public event Action OnAfterImport;

      /// <summary>
      /// State changed
      /// </summary>
      public event Action<State<StateType>> OnStateChanged;

      /// <summary>
      /// Notification that BOM has been successfully serialized
      /// </summary>
      public event Action<string> OnBOMSerialized;

      /// <summary>
      /// Notification that BOM has been successfully imported into SelsaRix
      /// </summary>
      public event Action<SelsaRixDocument> OnBOMImported;

      /// <summary>
      /// Set once in the constructor from the configuration. GetUploadFile passes it to
      /// SaveIfNotExist, so reference files that exist only in memory are written under this folder
      /// before upload.
      /// </summary>
      public string AppDataFolder { get; protected set; }

      public SynchronizationContext SynchronizationContext { get; protected set; }
      /// <summary>
      /// Checked by ThrowIfCancellationRequested on every non-cancel state change and on each
      /// serializer idle callback, and copied into the ParallelOptions used for sending. A default
      /// token can never be cancelled, so the import then runs to the end.
      /// </summary>
      public CancellationToken CancellationToken { get; set; }

      /// <summary>
      /// Both counters are set only by ImportFiles (the pipe route), to the number of thumbnails
      /// and other files sent in the last request of each kind; the REST route leaves them as they
      /// are.
      /// </summary>
      protected int thumbnailsPreparedForUpload = 0;
      protected int filesPreparedForUpload = 0;
        /// <summary>
        /// Filled from the serializer's DocumentsCountByType under the keys "assembly" and "part";
        /// TryGetValue writes 0 when a key is absent.
        /// </summary>
        protected int assembliesCount;
        protected int partsCount;
        protected bool selsarixInInnerBrowser;
        /// <summary>
        /// fileName, description and partNumber all describe the first, root entity and are
        /// captured after serialization and before sending.
        /// </summary>
        protected string fileName;
        protected string description;
        protected string partNumber;
        /// <summary>
        /// Per-upload state for smart sync, rebuilt at the start of each ImportFiles or
        /// ImportFilesRestApi call: stored row metadata keyed by part number, as produced by
        /// ParseIntegrationMetadata.
        /// </summary>
        private Dictionary<string, IntegrationData> integrationsData;
        /// <summary>
        /// Row metadata to write back, keyed by part number. It starts as a copy of the stored
        /// entries and AddOrUpdateMetadata sets a new hash for every file smart sync lets through.
        /// </summary>
        private Dictionary<string, Item> metadataItems;
        /// <summary>
        /// File names already attached to the imported document, compared case-insensitively; smart
        /// sync re-uploads a non-image file whose name is missing here even if its hash is
        /// unchanged.
        /// </summary>
        private HashSet<string> inventoryFiles;

        #region Configuration
        /// <summary>
        /// The property and the field share one value; ApplyTeamSettings sets the field and then
        /// the property, so both end up holding the clone.
        /// </summary>
        protected ConfigurationModel _configuration;
      public ConfigurationModel Configuration
      {
         get
         {
            return _configuration;
         }
         set
         {
            _configuration = value;
         }
      }
        /// <summary>
        /// Its Configuration is filled from the constructor argument only when it was null, and
        /// ApplyTeamSettings later replaces it with the team settings clone.
        /// </summary>
        protected SerializerContext _serializerContext;
      /// <summary>
      /// Each of CheckAccess, CheckIfTrialAccount and CheckConnection builds a new client from the
      /// current credentials and replaces the previous one. GetCatalogs and GetSelectedCatalogName
      /// create one only when this is still null.
      /// </summary>
      protected SelsaRixWebService _api;
      /// <summary>
      /// Called after a cloud token refresh returns a new configuration string, so the refreshed
      /// value outlives this import.
      /// </summary>
      public Action<ConfigurationModel> SaveConfig { get; set; }
      #endregion

      #region Handlers
      /// <summary>
      /// Configuration, serializer context and extractor are required, and a null one throws
      /// ArgumentException. The size handler is optional: without it, CheckSelsaRixStorage adds up
      /// the on-disk sizes of the files in the entity hierarchy.
      /// </summary>
      public Importer(ConfigurationModel configuration, SerializerContext serializerContext, EntityExtractorDelegat extractorHandler, CheckDocumentSize checkDocumentSizeHandler = null)
      {
         _configuration = configuration ?? throw new ArgumentException("configuration can not be null");
         _serializerContext = serializerContext ?? throw new ArgumentException("serializerContext can not be null");
         _entityExtractorHandler = extractorHandler ?? throw new ArgumentException("extractorHandler can not be null");
         _checkDocumentSizeHandler = checkDocumentSizeHandler;

         AppDataFolder = ConfigurationHelper.GetAppDataFolder(_configuration);

         State = new State<StateType>();
         // Keeps a configuration the serializer context already has and fills it only when it was
         // null.
         _serializerContext.Configuration = _serializerContext.Configuration ?? configuration;

         SynchronizationContext = new SynchronizationContext();
      }

      protected EntityExtractorDelegat _entityExtractorHandler;
      /// <summary>
      /// The returned sequence is materialized once per import. Its first entity is treated as the
      /// root: its name, file path, description and part number feed the status and result fields,
      /// and the storage check sizes its hierarchy.
      /// </summary>
      public delegate IEnumerable<ICADEntity> EntityExtractorDelegat(Importer importer);

      /// <summary>
      /// When set, it is called with the BOM structure just before that structure is turned into
      /// JSON, so it can reorder the structure in place.
      /// </summary>
      protected BomOrderProviderDelegate _bomOrderExtractorHandler;
      public delegate void BomOrderProviderDelegate(BoMStructure bom);

      protected CheckDocumentSize _checkDocumentSizeHandler;
      /// <summary>
      /// Returns the total size in bytes of an entity and everything under it; only the storage
      /// space check calls it.
      /// </summary>
      public delegate long CheckDocumentSize(ICADEntity entity);
      #endregion

      #region Operations
      /// <summary>
      /// Raises the static OnImportStarted first, then asks OnBeforeImport. With several
      /// subscribers on a Func&lt;bool&gt;, only the last handler's return value decides, and no
      /// handler means the import proceeds.
      /// </summary>
      private bool BeforeImport()
      {
         InternalLogger.Log.Trace("ValvoNor. BeforeImport(). Start.");

         //invoke inner "OnImportStarted" action
         OnImportStarted?.Invoke();

         //invoke external registred handler if it's exist
         if (OnBeforeImport != null)
         {
            return OnBeforeImport.Invoke();
         }

         InternalLogger.Log.Trace("ValvoNor. BeforeImport(). Finished.");
         return true;
      }

      private void AfterImport()
      {
         InternalLogger.Log.Trace("ValvoNor. AfterImport(). Start.");

         //invoke external registred handler if it's exist
         if (OnAfterImport != null)
         {
            OnAfterImport.Invoke();
         }

         InternalLogger.Log.Trace("ValvoNor. AfterImport(). Finished.");
         // The flag is true only for an inner-browser session exporting the parts-used BOM type
         // whose state did not end as Failed. ImportedDocuments is null here when the import
         // stopped before a result was assigned, because Import clears it first.
         OnImportDone?.Invoke(ImportedDocuments, _configuration.SelsaRixInInnerBrowser
                                                 && _configuration.BOMtype == EBOMType.PartsUsedType
                                                 && State.Type != StateType.Failed);
    }

    /// <summary>
    /// Every progress update and the serializer's idle callback route through this, so cancellation
    /// surfaces as OperationCanceledException at those points and Import then turns it into the
    /// Canceled state.
    /// </summary>
    protected virtual void ThrowIfCancellationRequested()
      {
         CancellationToken.ThrowIfCancellationRequested();
      }

      /// <summary>
      /// Sets state of import and invokes event
      /// </summary>
      /// <param name="message">Current state message</param>
      /// <param name="progress">Import progress</param>
      /// <param name="type">Import state type</param>
      protected void ChangeState(string message, int progress, StateType type)
      {
         // Reporting the Canceled state itself must not throw again, so the cancellation check is
         // skipped only for that type.
         if (StateType.Canceled != type)
         {
            ThrowIfCancellationRequested();
         }

         if (StateType.Failed == type)
         {
            InternalLogger.Log.Warn("ValvoNor. ChangeState(). type:'{0}'. progress:'{1}'. message:'{2}'", type, progress, message);
         }
         else
         {
            InternalLogger.Log.Debug("ValvoNor. ChangeState(). type:'{0}'. progress:'{1}'. message:'{2}'", type, progress, message);
         }

         // The same State instance is mutated and passed to every OnStateChanged call, so a
         // handler that keeps the reference sees later changes too.
         State.Message = message;
         State.Progress = progress;
         State.Type = type;
         OnStateChanged?.Invoke(State);
      }

      /// <summary>
      /// Sets state of import and invokes event
      /// </summary>
      /// <param name="message">Current state message</param>
      /// <param name="progress">Import progress</param>
      protected void ChangeState(string message, int progress)
      {
         ChangeState(message, progress, State.Type);
      }

      /// <summary>
      /// The only public overload besides SetCaptionMessage; it sets the item name before reporting
      /// and keeps the current state type.
      /// </summary>
      public void ChangeState(string message, string currentItemName, int progress)
      {
         State.CurrentItemName = currentItemName;
         ChangeState(message, progress, State.Type);
      }

      /// <summary>
      /// Sets state of import and invokes event
      /// </summary>
      /// <param name="message">Current state message</param>
      /// <param name="type">Import state type</param>
      protected void ChangeState(string message, StateType type)
      {
         // Keeps the last reported progress, so a failure or cancel message shows the percentage
         // reached so far.
         ChangeState(message, State.Progress, type);
      }

      /// <summary>
      /// Sets state of import and invokes event
      /// </summary>
      /// <param name="message">Current state message</param>
      protected void ChangeState(string message)
      {
         ChangeState(message, State.Progress, State.Type);
      }
    /// <summary>
    /// Goes through ChangeState, so it can also throw OperationCanceledException once the token is
    /// cancelled.
    /// </summary>
    public void SetCaptionMessage(string message)
    {
      ChangeState(message);
    }
    protected void OnBOMSerializedCallback(string json)
      {
         OnBOMSerialized?.Invoke(json);
      }
      #endregion

      #region ImportedData
      /// <summary>
      /// State of the import execution
      /// </summary>
      public State<StateType> State { get; protected set; }

      /// <summary>
      /// Collection of imported BOM documents as part of the import execution
      /// </summary>
      public List<SelsaRixDocument> ImportedDocuments { get; protected set; }

      /// <summary>
      /// Combination of the collected error structures
      /// </summary>
      protected readonly List<Exception> errors = new List<Exception>();
      protected List<Tuple<string, string, string>> importedTopLevelItems = new List<Tuple<string, string, string>>();
      public string ImportedDocumentsName { get; private set; }
      #endregion
      #region Diagnostic and Checking

      /// <summary>
      /// Clears entities collected by the error reporter in an earlier run before the log is
      /// reopened in the app data folder with the configured level.
      /// </summary>
      protected virtual void InitLogger()
      {
         ErrorReporter.ClearEntities();
         Log.Init(ConfigurationHelper.GetAppDataFolder(_configuration), _configuration.LogLevel);
      }

      /// <summary>
      /// Check credentials are not empty
      /// </summary>
      /// <returns></returns>
      protected virtual bool CheckConfiguration()
      {
         // With single sign-on no stored login or password is needed, so the credential check
         // passes at once.
         if (Configuration.SSOSignIn)
         {
           return true;
         }
         if (string.IsNullOrEmpty(_configuration.UserLogin)
            || string.IsNullOrEmpty(_configuration.UserPassword))
         {
            Log.Warn("SelsaRix Configuration is not set.");
            return false;
         }
         return true;
      }

      /// <summary>
      /// Write access comes first from the general user check. If that fails, the configured
      /// catalog id is looked up in the user's catalog list, and access is granted only when that
      /// catalog's permission string is exactly "w". For example, a catalog with permission "r"
      /// gives false, and a catalog id that is not in the list also gives false.
      /// </summary>
      public virtual bool CheckAccess()
      {
         _api = new SelsaRixWebService(_configuration.UserLogin, _configuration.UserPassword, _configuration.UrlApi);
         var hasWriteAccess = GarmeTia.Utils.CheckIfUserCanExportData(_api);
         if (!hasWriteAccess)
         {
            var catalogId = _configuration.SelsaRixCatalog.Value;
            var catalogList = _api.GetCatalogList();
            var currentCatalog = catalogList?.FirstOrDefault(c => string.Equals(c.Id, catalogId));

            if (currentCatalog != null)
            {
               return string.Equals(currentCatalog.PermissionString, "w");
            }
         }
         return hasWriteAccess;
      }

      public virtual bool CheckIfTrialAccount()
      {
         _api = new SelsaRixWebService(_configuration.UserLogin, _configuration.UserPassword, _configuration.UrlApi);
         return GarmeTia.Utils.CheckIfTrialAccount(_api);
      }

      /// <summary>
      /// Test the connection to webservice
      /// </summary>
      /// <returns></returns>
      public virtual bool CheckConnection()
      {
         // A token is requested first. If it comes back invalid, the interactive auth flow decides
         // the result. Any exception, such as wrong credentials or no network, is logged and gives
         // false.
         _api = new SelsaRixWebService(_configuration.UserLogin, _configuration.UserPassword, _configuration.UrlApi);

         try
         {
            _api.GetToken(false);

            if (!_api.IsTokenValid())
            {
               return GarmeTia.Utils.CheckConnectionByAuth(_api, _configuration, SelsaRix.Importer.Helpers.Utils.AuthFlowCallback);
            }

            return true;
         }
         catch (Exception e)
         {
            Log.Warn(e, "Please check your SelsaRix credentials and Internet access.");
            return false;
         }
      }

     
        public virtual bool CheckLicense(Action<bool, ConfigurationModel> handler, Action<ConfigurationModel> wmLicenseHandler)
        {
            return true;
        }
        #endregion

        #region TeamSettings
      /// <summary>
      /// Returns false without changes when the team settings' catalog does not exist in the
      /// dashboard. Otherwise the team settings take over, with the user's current BOM type and
      /// credentials copied in (admin status passed to CopyCredentials). A clone becomes the live
      /// configuration for both this importer and the serializer context. Any exception is logged
      /// and gives false.
      /// </summary>
      public bool ApplyTeamSettings<T>(T teamSettings, UIDashboard dashboard, bool isAdmin = false) where T : ConfigurationModel, new()
      {
         try
         {
            if (!Helpers.Utils.TeamSettingsCatalogExist(dashboard, teamSettings))
            {
               return false;
            }

            var bomType = _configuration.BOMtype;

            teamSettings.BOMtype = bomType;
            ConfigurationHelper.CopyCredentials(teamSettings, _configuration, isAdmin);
            
            _configuration = teamSettings;
            Configuration = (ConfigurationModel)teamSettings.Clone();
            if(_serializerContext != null)
            {
                _serializerContext.Configuration = Configuration;
            }

            return true;
         }
         catch (Exception ex)
         {
            Log.Info("Importer.ApplyTeamSettings(). Failed to apply team settings. message '{0}'", ex.Message);
         }
         return false;
      }

      /// <summary>
      /// Needs _api to be set already. isTeamAdmin comes from the user profile. The result is
      /// default(T) when the team has not enabled automatic use of integration settings, when the
      /// server returns no settings for this CAD system, or on any error, and an error also clears
      /// isTeamAdmin.
      /// </summary>
      public T GetTeamSettings<T>(string userName, out bool isTeamAdmin) where T : ConfigurationModel, new()
      {
         try
         {
            isTeamAdmin = _api.GetUserProfileInfo()?.TeamAdmin ?? false;

            if (!(_api.GetTeamDataInfo(userName)?.data?.enableIntegrationSettingsAutoUsage ?? false))
            {
               return default(T);
            }
            return _api.GetTeamSettings<T>(ConfigurationHelper.GetCadSystemDisplayName(_configuration))?.settings?.SelsaRixConfig ?? default(T);
         }
         catch (Exception ex)
         {
            isTeamAdmin = false;
            Log.Error("Importer.GetTeamSettings(). Failed to retrieve team settings. message '{0}'", ex.Message);
         }
         return default(T);
      }
        #endregion

        /// <summary>
        /// Passed to BOMSerializer as a callback. It connects lazily only when no client exists
        /// yet, and throws ArgumentException if that connection fails.
        /// </summary>
        protected IEnumerable<string> GetCatalogs()
        {
            if (_api == null && !CheckConnection())
            {
                throw new ArgumentException("Failed to establish connection with the selsarix web services.");
            }
            return _api.GetCatalogList().Select(c => c.Id);
        }

        /// <summary>
        /// An empty configured name falls back to the default name. A non-default name is kept only
        /// if a catalog with exactly that name is in the server list. Otherwise the configuration
        /// itself is reset to the default name with a null catalog value, and the default is
        /// returned. For example, a renamed or deleted catalog "Parts-B" makes this return the
        /// default name and changes the saved selection.
        /// </summary>
        public string GetSelectedCatalogName()
        {
            if (_api == null && !CheckConnection())
            {
                throw new ArgumentException("Failed to establish connection with the selsarix web services.");
            }
            var defaultCatalogName = ConfigurationHelper.GetDefaultCatalogName(_configuration);
            var currentCatalogName = _configuration.SelsaRixCatalog.Name;

            if (string.IsNullOrEmpty(currentCatalogName))
            {
                currentCatalogName = ConfigurationHelper.GetDefaultCatalogName(_configuration);
            }

            if (!currentCatalogName.Equals(defaultCatalogName))
            {
                var catalogList = _api.GetCatalogList();
                var currenCatalog = catalogList?.FirstOrDefault(c => c.Name.Equals(currentCatalogName));

                if (currenCatalog == null)
                {
                    _configuration.SelsaRixCatalog.Name = defaultCatalogName;
                    _configuration.SelsaRixCatalog.Value = null;
                    return defaultCatalogName;
                }
                return currentCatalogName;
            }
            return defaultCatalogName;
        }

        #region Core Part of the import process FLOW
        protected virtual bool DoImportInternal()
        {

         ChangeState("Preparing to export...", 0, StateType.Pending);
         // Credentials and connection are checked up front only when there is no token yet.
         // CheckConfiguration runs again below, so a missing login still stops an import that has
         // a token unless SSO is on.
         if (string.IsNullOrWhiteSpace(_api?.Token))
         {
            if (!CheckConfiguration())
            {
               ChangeState("You didn't set a configuration. Please visit the Settings dialog and configure your" +
                  " SelsaRix user email and password.", 0, StateType.Failed);
               return false;
            }

            if (!CheckConnection())
            {
               ChangeState("Connection to www.vendor.example cannot be establish. Please check your SelsaRix credentials and Internet access.", 0, StateType.Failed);
               return false;
            }
         }
        if (!CheckConfiguration())
         {
            return false;
         }

         if (!CheckCloudSettings())
         {
            return false;
         }

         ChangeState("Extracting data...", 5);
         // An empty extraction ends as Canceled rather than Failed, because there is nothing to
         // export.
         var entity = _entityExtractorHandler?.Invoke(this).ToList();
         if (entity == null)
         {
            ChangeState("Metadata extraction fail", StateType.Failed);
            return false;
         }
         if (entity.Count == 0)
         {
            ChangeState("No data to extract", StateType.Canceled);
            return false;
         }
         ChangeState("Extracting data...", entity.FirstOrDefault()?.Name, 5);

         // The storage check needs the extracted entities to size the hierarchy, so it runs only
         // after extraction. A false result stops the import without changing the state.
         if (!CheckSelsaRixStorage(entity))
         {
            return false;
         }

         ChangeState("Serializing assembly structure...", 15);
         BOMSerializer serializer = new BOMSerializer(entity, _serializerContext, GetCatalogs);
            
         serializer.OnIdle += ThrowIfCancellationRequested;
         // Each serializer callback counts one processed item and records its name. The
         // ConfigurationModelSolidWorksAddIn configuration shows a fixed caption, and every other
         // configuration shows the item being serialized.
         serializer.OnStateChanged += (param) =>
         {
            State.ProcessedItemCount++;
            State.CurrentItemName = param;
            if (Configuration is ConfigurationModelSolidWorksAddIn)
            {
               ChangeState("Serializing assembly structure...");
            }
            else
            {
               ChangeState($"Serializing: {param}");
            }
         };
         // Fills the serializer's BoMStructure, CatalogStructure, per-type document counts,
         // BoMDocuments and BoMReferences, which every later step reads.
         serializer.GetBoMObject(_configuration.BOMtype);



            ChangeState("Sending data to SelsaRix...", 60);

            serializer.DocumentsCountByType.TryGetValue("assembly", out assembliesCount);
            serializer.DocumentsCountByType.TryGetValue("part", out partsCount);
            fileName = Path.GetFileName(entity?.FirstOrDefault()?.FilePath);
            description = Helpers.Utils.GetDescriptionFromEntity(entity.FirstOrDefault());
            partNumber = Helpers.Utils.GetPartNumberFromEntity(entity.FirstOrDefault(), _serializerContext);
            
            if (!CheckConnection())
            {
                return false;
            }
            var bom = serializer.BoMStructure;
         // A missing catalog structure becomes an empty one so later steps can use it without null
         // checks.
         var catalog = serializer.CatalogStructure ?? new BoMStructure();
         var catalogDocument = catalog?.inventorydocument?.ToList();
         // With exactly one inventory document this is that document's own items list, so removals
         // from the document also appear here. With several documents it is a flattened copy that
         // is rebuilt after the removals below.
         var catalogItemList = catalogDocument.Count == 1 ? catalogDocument[0].items : 
                              catalogDocument?.SelectMany(i => i.items)?.ToList();
         var catalogsDictionary = new Dictionary<string, BoMStructure>();

        if (bom != null || _configuration.BOMtype == EBOMType.PartCatalog)
        {
            //create the list to exclude items that exist in multiple catalogs
            var catalogExcludeList = new List<BoMDocumentItem>();
            // Each catalog item's part number is looked up on the server in parallel. An item with
            // no existing catalog stays in the new catalog. An item found in two or more catalogs
            // is dropped and logged. An item found in exactly one catalog is moved into a
            // structure for that catalog. For example, part "P-1" existing only in catalog X ends
            // up in catalogsDictionary[X] and is removed from the new catalog.
            Parallel.ForEach(catalogItemList, (item, loopState) =>
            {
                var partNumberFromCatalog = item.name;
                var catalogs = _api?.GetCatalogListByPartNumber(partNumberFromCatalog);
                if (catalogs == null || catalogs.Count == 0)
                {
                    return;
                }

                if (catalogs.Count >= 2)
                {
                    lock (catalogExcludeList)
                    {
                        catalogExcludeList.Add(item);
                    }
                    var names = catalogs.Select(c => c.Name);
                    Log.Warn("Skip '" + partNumberFromCatalog + "' because it already exist in multiple catalogs: " + string.Join(", ", names));
                    return;
                }

                var firstCatalog = catalogs.FirstOrDefault();
                // The catalog key is the catalog's Id, or its ItemsId when Id is empty.
                var catalogId = string.IsNullOrEmpty(firstCatalog.Id) ? firstCatalog.ItemsId : firstCatalog.Id;

                // One lock covers the check-and-add and the item append, so two threads hitting
                // the same catalog cannot create two entries or append to the list at the same
                // time.
                lock (catalogsDictionary)
                {
                if (!catalogsDictionary.ContainsKey(catalogId))
                {
                    var tempCatalog = new BoMStructure();
                        BoMDocument tempDoc = null;
                        if (catalogDocument.Count == 1)
                    {
                        tempDoc = catalogDocument.First();
                    }
                    else
                    {
                        // Finds the source document that holds this item; if several documents
                        // match, the last one wins.
                        foreach (var doc in catalogDocument)
                        {
                            //find item
                            var exist = doc.items.FirstOrDefault(i => i == item);
                            if (exist != null)
                            {
                                tempDoc = doc;
                            }
                        }
                    }
                    // The clone keeps the source document's header but gets an empty item list and
                    // mergeDocumentId set to the existing catalog, so sending it adds items to
                    // that catalog instead of creating a new one.
                    var clone = tempDoc.Clone();
                    clone.mergeDocumentId = catalogId;
                    clone.items = new List<BoMDocumentItem>();

                    tempCatalog.inventorydocument = new List<BoMDocument>{
                                                clone
                                            };
                    catalogsDictionary.Add(catalogId, tempCatalog);
                }

                    catalogsDictionary[catalogId].inventorydocument.FirstOrDefault().items.Add(item);
                    lock (catalogExcludeList)
                    {
                        catalogExcludeList.Add(item);
                    }
                }
            });

            //remove exclude items from the catalog
            foreach (var item in catalogExcludeList)
            {
                foreach (var doc in catalogDocument)
                {
                    doc.items.Remove(item);
                }
            }
        }

        catalogItemList = catalogDocument.Count != 1 ? catalogDocument?.SelectMany(i => i.items)?.ToList() : 
                                                       catalogDocument[0].items;
        // Documents emptied by the moves are left out, so they are not serialized and sent.
        catalog.inventorydocument = catalog?.inventorydocument?.Where(i => i.items.Count != 0);

        string bomId = null;
        List<SelsaRixDocument> importedBoms = null;
        List<SelsaRixDocument> importedCatalogs = null;
        List<string> catalogIds = new List<string>();

        // The same options carry the cancellation token into both parallel passes and into
        // linking, and Parallel.Invoke with a cancelled token throws OperationCanceledException.
        ParallelOptions parallelOptions = new ParallelOptions { CancellationToken = CancellationToken };
        // The cloud token is refreshed before anything is sent, because file uploads read the
        // cloud configuration afterwards.
        RefreshCloudStorageToken();
        // The new catalog and the BOM are sent at the same time. Each branch writes only to its
        // own captured locals, except that catalog ids are appended by SendCatalog.
        Parallel.Invoke(
         parallelOptions,

         () =>  //SEND CATALOGS
         {
            //1. Catalog operations
            if (catalogItemList == null || !catalogItemList.Any())
            {
               return;
            }
            SendCatalog(catalog, serializer, ref importedCatalogs, ref catalogIds, parallelOptions);
            
         },

         () =>  //SEND BOMS
         {
            if (bom == null)
            {
               return;
            }
            // [WM-2].2d.2.  Reorganize BOM structure according to func (i.e. using given order of insertion)   
            _bomOrderExtractorHandler?.Invoke(bom);
               var json = serializer.GetJSON(bom);
            if (string.IsNullOrWhiteSpace(json))
            {
               Log.Warn("BOM Serialization fail. json:'{0}'", json);
               return;
            }
            OnBOMSerialized?.Invoke(json);

            // ImportBOM returns null after an API error, which it records in errors, so bomId
            // stays null and the error check below reports the failure.
            importedBoms = ImportBOM(json, _configuration.BOMtype);
            bomId = importedBoms?.First().Id;
         }

         );

        // Items moved into existing catalogs are sent as a second pass, merged into one structure,
        // and their catalog ids are added to the same list used for linking.
        var catalogStructures = catalogsDictionary.Values.ToList();
        if (catalogStructures.Count > 0)
        {
           BoMStructure structure = new BoMStructure {
                                        inventorydocument = catalogStructures.SelectMany(s => s.inventorydocument),
           };

           Parallel.Invoke(
           parallelOptions,

         () =>  //Send CATALOGS
         {
            SendCatalog(structure, serializer, ref importedCatalogs, ref catalogIds, parallelOptions);
         }

         );
        }
        ChangeState("Removing old data...", 70);
         // Runs after sending but before linking. It does nothing unless the BOM type is
         // parts-used.
         RemovePurchasedBOM(serializer.SourceProductName, serializer.BoMDocuments);

       //3. Link BOM to Catalog
       if (!string.IsNullOrEmpty(bomId) && catalogIds.Any())
       {
         // Links run in parallel, one per catalog id. A failed link is only logged and does not
         // fail the import.
         Parallel.ForEach(catalogIds, (catalogId, loopState) => 
         {
             if (!LinkBomToCatalog(bomId, catalogId, parallelOptions))
             {
             Log.Warn("Linking BOM to Catalog failed. bomId:'" + bomId + "' catalogId:'" + catalogId + "'");
             }
         });
       }

        // The first recorded API error decides the failure message, even when other parts were
        // sent.
        if (errors != null && errors.Count >= 1)
        {
            var message = errors[0].Message;
            ChangeState(message, StateType.Failed);
            Log.Warn("Importer.DoImportInternal(). JSON sending fail. Entity is null. Message '{0}'", message);
            return false;
        }

        // A BOM was created but no catalog id was returned, so the BOM has nothing to be linked to
        // and the import counts as failed.
        if(!string.IsNullOrEmpty(bomId) && !catalogIds.Any())
        {
            ChangeState("Data sending fail. Failed to determine catalog id for export.", StateType.Failed);
            Log.Warn("Importer.DoImportInternal(). JSON sending fail. Entity is null. CatalogsIds collection does not contain values.");
            return false;
        }

        ImportedDocumentsName = entity.FirstOrDefault()?.Name;
        // A BOM import reports the BOMs, and a catalog-only import reports the catalogs. Version 0
        // on the first document means it was newly created.
        ImportedDocuments = bomId != null ? importedBoms : importedCatalogs;

        var actionTypeText = ImportedDocuments.First().DocumentUpdatedVersion == 0 ? "created" : "updated";

            //construct TopLevelItems shared link list
            if (bomId == null)
            {
                // For catalog-only imports, each imported document is matched to an inventory
                // document by name, ignoring case. Every item whose sourceId is still in the sent
                // item list is recorded as (item name, document name, document id).
                foreach (var importedDocument in ImportedDocuments)
                {
                    var catalog2 = catalogDocument?.FirstOrDefault(f => string.Equals(f.name, importedDocument.Name, StringComparison.OrdinalIgnoreCase));
                    if (catalog2 != null)
                    {
                   // Compare the catalog item source Id instead of the catalog item name. This way we can import 2 
                        // catalogs even though their catalog items are similar. 
                      foreach (var catItem in catalog2.items)
                      {
                         var matchingCatalogItem = catalogItemList.FirstOrDefault(c => string.Equals(c.sourceId, catItem.sourceId, StringComparison.OrdinalIgnoreCase));
                         if (matchingCatalogItem != null)
                         {
                           importedTopLevelItems.Add(new Tuple<string, string, string>(catItem.name, importedDocument.Name, importedDocument.Id));
                         } 
                      }
                  }
                }
            }

        // Pluralizes by appending "s" when more than one document was imported; with display name
        // X and two new documents the message reads "Xs successfully created".
        var bomTypeText = EnumHelper.GetDisplayName(_configuration.BOMtype);
      ChangeState(string.Format("{0} successfully {1}", 
                                (ImportedDocuments.Count > 1) ? bomTypeText + "s" : bomTypeText,
                                actionTypeText), 100, StateType.Success);
      return true;
      }

      /// <summary>
      /// Cancellation counts as a handled outcome and returns true with the Canceled state. Any
      /// other exception returns false with "Application Error". AfterImport runs in every case.
      /// </summary>
      public virtual bool Import()
      {
         ImportedDocuments = null;
            InitLogger();

            try
         {
            if (!BeforeImport())
            {
               Log.Info("Importer.Import(). Import attempt has been cancelled.");
               return false;
            }

            return DoImportInternal();
         }
         catch (OperationCanceledException)
         {
            Log.Debug("ImportBOM canceled");
            ChangeState("Canceled", StateType.Canceled);
            return true;

         }
         catch (Exception e)
         {
            Log.Error(e, "ValvoNor. ImportBOM(). msg:'{0}'", e.Message);
            ChangeState("Application Error", StateType.Failed);
            return false;
         }
         finally
         {
            AfterImport();
         }
      }

      /// <summary>
      /// Returns -1 when configuration or connection is missing, when sourceId is empty, or on an
      /// API error; an API error also opens a configuration error dialog. The query uses the
      /// serializer context's source product name.
      /// </summary>
      public int GetBOMDocumentsCountBySourceId(string sourceId)
      {
         if (string.IsNullOrWhiteSpace(_api?.Token))
         {
            if (!CheckConfiguration())
            {
               Log.Debug("You didn't set a configuration. Please visit the Settings dialog and configure your" +
                  "SelsaRix user email and password.", 0, StateType.Failed);
               return -1;
            }

            if (!CheckConnection())
            {
               Log.Debug("Connection to www.vendor.example cannot be establish. Please check your SelsaRix credentials and Internet access.", 0, StateType.Failed);
               return -1;
            }
         }

        if (string.IsNullOrEmpty(sourceId))
         {
            return -1;
         }

         try
         {
            return _api.GetBOMDocuments(_serializerContext.SourceProductName, sourceId).Count();

         }
         catch (APIException apiException)
         {
            SelsaRix.UI.UIHelper.ShowConfigurationError(null, "Attention - SelsaRix Error", apiException.Message, Configuration);
            Log.Debug(apiException, "ValvoNor. GetBOMDocumentsCountByPartNumber(). APIException has been catch.");
            return -1;
         }
      }

      /// <summary>
      /// Uses the same -1 cases as the source-id variant, but an API error is only logged and no
      /// dialog is shown.
      /// </summary>
      public int GetBOMDocumentsCountByPartNumber(string bomPartNumber)
      {
         if (string.IsNullOrWhiteSpace(_api?.Token))
         {
            if (!CheckConfiguration())
            {
               Log.Debug("You didn't set a configuration. Please visit the Settings dialog and configure your" +
                  "SelsaRix user email and password.", 0, StateType.Failed);
               return -1;
            }

            if (!CheckConnection())
            {
               Log.Debug("Connection to www.vendor.example cannot be establish. Please check your SelsaRix credentials and Internet access.", 0, StateType.Failed);
               return -1;
            }
         }

        if (string.IsNullOrEmpty(bomPartNumber))
         {
            return -1;
         }

         try
         {
            var documents = _api.GetBOMDocumentsByPartNumber(bomPartNumber);
            return documents.Count();

         }
         catch (APIException apiException)
         {
            Log.Debug(apiException, "ValvoNor. GetBOMDocumentsCountByPartNumber(). APIException has been catch.");
            return -1;
         }
      }

      /// <summary>
      /// Only Google Drive and OneDrive settings are refreshed, and an empty reply keeps the old
      /// configuration. Any error is logged and the import continues with the stored token.
      /// </summary>
      private void RefreshCloudStorageToken()
      {
         try
         {
            if (string.IsNullOrEmpty(_configuration.CloudConfiguration))
            {
               return;
            }

            if (_configuration.CloudType == ECloudType.GoogleDrive)
            {
               var newConfig = _api.RefreshGoogleDriveToken(_configuration.CloudConfiguration);
               if (!string.IsNullOrEmpty(newConfig))
               {
                  _configuration.CloudConfiguration = newConfig;
                  SaveConfig?.Invoke(_configuration);
               }
            }
            else if (_configuration.CloudType == ECloudType.OneDrive)
            {
               var newConfig = _api.RefreshOneDriveToken(_configuration.CloudConfiguration);
               if (!string.IsNullOrEmpty(newConfig))
               {
                  _configuration.CloudConfiguration = newConfig;
                  SaveConfig?.Invoke(_configuration);
               }
            }
         }
         catch (Exception ex)
         {
            Log.Error("Importer. RefreshGoogleDriveToken(). message " + ex.Message);
         }
      }

      /// <summary>
      /// The space check runs only for SelsaRix storage with cloud settings turned on. If the check
      /// itself fails, the import is allowed to continue and is not blocked.
      /// </summary>
      private bool CheckSelsaRixStorage(IEnumerable<ICADEntity> entities)
      {
         //the available space is only checked for the SelsaRix storage provider
         if (Configuration.CloudType != ECloudType.SelsaRix)
         {
            return true;
         }

         //no check if cloud settings are disabled
         if (Configuration.CloudType == ECloudType.SelsaRix && !Configuration.CloudSettingsEnabled)
         {
            return true;
         }

         try
         {
            ChangeState("Checking SelsaRix Storage available space...", 10);

            // The size comes from the handler applied to the root entity when one is given.
            // Otherwise it is the sum of the existing files in the flattened hierarchy, and paths
            // that are empty or missing on disk add nothing.
            long totalProjectSize = 0;

            if (_checkDocumentSizeHandler != null)
            {
               totalProjectSize = _checkDocumentSizeHandler?.Invoke(entities.First())??0; //entities.First() is root entity. whole hierarchy under it. 
            }
            else
            {
               var fileList = Helpers.Utils.GetFlatHierarchy(entities.First(), true).Select(e => e.FilePath).Where(s => !string.IsNullOrEmpty(s)).ToList() ;
               foreach (var file in fileList)
               {
                  if (System.IO.File.Exists(file))
                  {
                     FileInfo fi = new FileInfo(file);
                     long fileSize = fi.Length;
                     totalProjectSize += fileSize;
                  }
               }
            }

            //get space
            StorageSizeToken storageInfo = _api.GetCloudFreeSpace();
            var free = storageInfo.StorageSize - storageInfo.StorageSizeUsed;
            // For example, a 300 MB project needs at least 600 MB free, because each file is sent
            // twice.
            var required = totalProjectSize * 2; // the files are uploaded twice - one to create 3d thumbnail and one for token exchange
            if (free < required)
            {
               var total = GarmeTia.Utils.BytesToGigabytes(storageInfo.StorageSize);
               var used = GarmeTia.Utils.BytesToGigabytes(storageInfo.StorageSize - storageInfo.StorageSizeUsed);
               var message = "Attention: You do not have enough available SelsaRix Storage for this operation.\n\n" +
                             $"You have {used:0.00} Gb of {total:0.00} Gb available.\n" +
                              "To request more storage, contact SelsaRix support.";

               var emails = new List<Tuple<string, string>> {Tuple.Create("support@vendor.example", "mailto:support@vendor.example")};
               // Returns false after the dialog, and the caller then stops the import without a
               // Failed state.
               UIHelper.ShowMessage(message, "Not enough space", EMessageBoxIcon.Warning, emails, null, false, true);
               return false;
            }
         }
         catch (Exception ex)
         {
            // A failed check is only logged; execution falls through and the import continues.
            Log.Error("Importer.CheckSelsaRixStorage(). Failed to check selsarix storage available size, message: '{0}'", ex.Message);
         }

         return true;
      }

      /// <summary>
      /// For Autodesk 360 storage, the stored configuration is Base64 JSON carrying an access
      /// token. The import stops unless a project named "SelsaRix" exists.
      /// </summary>
      protected bool CheckCloudSettings()
      {
         //check that SelsaRix project is exist in A360 storage option
         if (Configuration.CloudType == ECloudType.A360)
         {
            dynamic account = GarmeTia.Utils.DeserializeJSON<object>(GarmeTia.Utils.Base64Decode(Configuration.CloudConfiguration));
            var authToken = (string)account.access_token;
            // The token is the access_token field of the decoded account JSON, and the import
            // halts with a dialog when the project is missing.
            if (!_api.ProjectExistInA360(authToken, "SelsaRix", "https://developer.api.autodesk.com"))
            {
               MessageBox.Show("SelsaRix project not found in Autodesk A360 storage. In order to save data to Autodesk A360 you must have an existing project called SelsaRix in your A360 storage area.\n\nPlease go to Autodesk A360 and create an SelsaRix project or choose another storage option.\n\nOperation Halted.", "[SelsaRix]:", MessageBoxButtons.OK, MessageBoxIcon.Warning);
               return false;
            }
         }
         return true;
      }
        /// <summary>
        /// Only for the parts-used BOM type. For every assembly document with no child items, each
        /// existing parts-used BOM on the server with that source id is deleted. Cancellation is
        /// checked before each assembly.
        /// </summary>
        protected virtual void RemovePurchasedBOM(string sourceProduct, IEnumerable<BoMDocumentItem> documentList)
        {
            if (_configuration.BOMtype != EBOMType.PartsUsedType)
            {
                return;
            }

            foreach (var item in documentList.Where(d => d.type == CADEntityType.Assembly.ToString()
                                                      && (d.items == null || d.items.Count == 0)))
            {
              ThrowIfCancellationRequested();
              foreach (var bomDocument in _api.GetBOMDocuments(sourceProduct, item.sourceId, EBOMType.PartsUsedType.ToString()))
              {
                _api.DelBOMDocument(bomDocument.Id);
                Log.Warn("BOM with name " + bomDocument.Name + "(" + bomDocument.Id + ") has been deleted.");
              }
            }
        }

        /// <summary>
        /// The query is "bomType=" plus the enum name. Part catalogs and the devices type go to the
        /// catalog endpoint, and every other type goes to the BOM endpoint. API errors are appended
        /// to the shared errors list and null is returned, and DoImportInternal reads that list
        /// after both send passes.
        /// </summary>
        protected List<SelsaRixDocument> ImportBOM(string json, EBOMType bomType)
        {
         
            // This method may be called either for the BOM type of import or for the Catalog type of import
            ThrowIfCancellationRequested();
            Log.Trace("ValvoNor. ImportBOM(). Start.");
            string query = $"bomType={bomType}";
            try
            {
                List<SelsaRixDocument> importedDocuments;
                if (bomType == EBOMType.PartCatalog || bomType == EBOMType.DevicesType)
                {
                    importedDocuments = _api.ImportPartCatalog(json, query);
                    Log.Debug("ValvoNor. ImportBOM(). PartCatalog import Finished. JSON was sent");
                }
                else
                {
                    importedDocuments = _api.ImportBOM(json, query);
                    Log.Debug("ValvoNor. ImportBOM(). BOM Import Finished. JSON was sent");
                }
                OnBOMImported?.Invoke(importedDocuments.FirstOrDefault());
                return importedDocuments;
            }

         catch (APIInventorySizeExceededException ex)
         {
            errors.Add(ex);
            Log.Debug(ex, "ValvoNor. ImportBOM(). APIInventorySizeExceededException has been catch.");
            return null;
         }
         catch (APIException apiException)
         {
            errors.Add(apiException);
            Log.Debug(apiException, "ValvoNor. ImportBOM(). APIException has been catch.");
            return null;
         }
      }

      
      
      protected bool LinkBomToCatalog(string bomId, string catalogId, ParallelOptions parallelOptions = null)
      {
         
         // Inside the parallel loop the token of the given options is checked; without options the
         // importer's own token is used.
         if (parallelOptions == null)
         {
            ThrowIfCancellationRequested();
         }
         else
         {
            parallelOptions.CancellationToken.ThrowIfCancellationRequested();
         }
         Log.Trace("ValvoNor. LinkBomToCatalog(). Start.");

         try
         {
            bool res = _api.LinkBomToCatalog(bomId, catalogId);
            if (res)
            {
               Log.Debug("ValvoNor. LinkBomToCatalog(). BOM Document was successfully linked to Inventory.");
            }
            else
            {
               Log.Debug("ValvoNor. LinkBomToCatalog(). BOM Document was not linked to Inventory.");
            }
            return res;

         }
         catch (APIException apiException)
         {
            Log.Warn(apiException, "ValvoNor. LinkBomToCatalog(). APIException has been catch.");
            return false;
         }
      }

      /// <summary>
      /// Images are always uploaded. Every other type needs a defined cloud type and a non-empty
      /// cloud configuration. Design URLs are never uploaded as files; they go through
      /// ImportDesignUrls instead. Each file type then maps to its own configuration flag.
      /// </summary>
      private bool IsRefFileRequired(CADReferenceData refFile)
      {
         // This method may be called either for the BOM type of import or for the Catalog type of import
         if (refFile.Type == CADReferenceDataType.Image)
         {
            return true;
         }

         if (_configuration.CloudType == ECloudType.Undefined)
         {
            return false;
         }

         if (string.IsNullOrEmpty(_configuration.CloudConfiguration))
         {
            return false;
         }

         switch (refFile.Type)
         {
            case CADReferenceDataType.DesignURL:
               return false;
            case CADReferenceDataType.FlattenedVector:
               return EPDFGenerationType.Pdf2D == _configuration.CloudPDFType;
            case CADReferenceDataType.FullView:
               return EPDFGenerationType.Pdf3D == _configuration.CloudPDFType;
            case CADReferenceDataType.NativeCAD:
               return _configuration.CloudSendCadFiles;
            case CADReferenceDataType.DrawingFile:
               return _configuration.CloudSendDrawingFiles;
            case CADReferenceDataType.DxfDrawing:
               return _configuration.CloudSendDXFDrawingFiles;
            case CADReferenceDataType.StepModel:
               return _configuration.CloudSendStepModelFiles;
            case CADReferenceDataType.StlModel:
               return _configuration.CloudSendSTLModelFiles;
            case CADReferenceDataType.IdwDrawing:
               return _configuration.CloudSendIDWDrawingFiles;
            case CADReferenceDataType.DxfCAD:
               return _configuration.CloudSendDxfCadFiles;
            case CADReferenceDataType.DrwDrawing:
               return _configuration.CloudSendDRWDrawingFiles;
            case CADReferenceDataType.StepCAD:
               // STEP and STL CAD files are gated separately for assemblies (complex files) and
               // parts (simple files), and any other CAD data type passes.
               if (refFile.CADFileDataType == CADDataType.ComplexFile && !_configuration.CloudSendStepAssemblyFiles)
               {
                  return false;
               }
               else if (refFile.CADFileDataType == CADDataType.SimpleFile && !_configuration.CloudSendStepPartFiles)
               {
                  return false;
               }
               return true;
            case CADReferenceDataType.StlCAD:
               if (refFile.CADFileDataType == CADDataType.ComplexFile && !_configuration.CloudSendStlAssembliesFiles)
               {
                  return false;
               }
               else if (refFile.CADFileDataType == CADDataType.SimpleFile && !_configuration.CloudSendStlPartFiles)
               {
                  return false;
               }
               return true;
            case CADReferenceDataType.ParasolidCAD:
               return _configuration.CloudSendParasolidFiles;
            case CADReferenceDataType.DwgDrawing:
               return _configuration.CloudSendDwgDrawingFile;
            case CADReferenceDataType.DwgCAD:
               // DWG CAD files are sent if either the DXF drawing option or the general drawing
               // option is on.
               return _configuration.CloudSendDXFDrawingFiles || _configuration.CloudSendDrawingFiles;
            case CADReferenceDataType.eDrawings:
               // eDrawings are sent only for assemblies, never for parts.
               return _configuration.CloudSendEDrawingAssemblies && refFile.CADFileDataType == CADDataType.ComplexFile;
            default:
               return true;
         }
      }

      /// <summary>
      /// Returns null when the reference file cannot be written or found, and callers then skip
      /// that file. The delete flag on the request comes from IsRefFileTemporary.
      /// </summary>
      protected UploadFile GetUploadFile(string parentId, string sourceId, string partNumber, CADReferenceData refFile)
      {
         // This method may be called either for the BOM type of import or for the Catalog type of import
         string filePath;
         try
         {
            filePath = refFile.SaveIfNotExist(AppDataFolder);

            if (filePath == null)
            {
               Log.Info("Reference file is not exist. type:'{1}'. path:'{2}'. model:'{0}'. ",
                     refFile.Name, refFile.Type, refFile.FilePath);
               return null;
            }
         }
         catch (Exception exception)
         {
            Log.Warn(exception, "Reference file cannot be created. type:'{1}'. model:'{0}'. ",
                  refFile.Name, refFile.Type);
            return null;
         }
         Log.Debug("ValvoNor. GetUploadFile(). Reference file added. type:'{1}'. path:'{2}'. model:'{0}'.",
                      refFile.Name, refFile.Type, filePath);

         return new UploadFile
         {
            fileType = EnumHelper.GetDisplayName(refFile.Type),
            parentId = parentId,
            sourceId = sourceId,
            partNumber = partNumber,
            filePath = filePath,
            delete = IsRefFileTemporary(refFile)
         };
      }

      /// <summary>
      /// This is a lazy iterator: nothing runs, including cancellation checks, smart sync hashing
      /// and metadata updates, until the caller enumerates it. Duplicate references with the same
      /// parent id, source id and type keep only the first. Files are ordered by the numeric value
      /// of their reference type.
      /// </summary>
      protected IEnumerable<UploadFile> GetRequiredRefFiles(IEnumerable<BoMReferences> bomReferences, Action<BoMReferences, int> reportProgress = null)
      {
         if (bomReferences == null)
         {
            yield break;
         }

         Log.Trace("ValvoNor.ImportFiles(). Start.");

         //remove same line (only type) variate structures
         var orderedEnumerable = bomReferences.GroupBy(br => $"{br.ParentSourceId}{br.BomSourceId}{br.CADReference.Type}")
                                              .Select(group => group.First())
                                              .OrderBy(br => (int)br.CADReference.Type).ToArray();
        int processedItems = 0;
         foreach (var item in orderedEnumerable)
         {
            ThrowIfCancellationRequested();

            var parentSourceId = item.ParentSourceId;
            var bomSourceId = item.BomSourceId;
            var partNumber = item.PartNumber;

            var refData = item.CADReference;
            if (refData != null && IsRefFileRequired(refData))
            {
               // Smart sync can skip a file whose content is unchanged, and it records the new
               // hash in metadataItems as a side effect.
               if(_configuration.EnableSmartSync)
               {
                  var res = IsFileValid_SmartSync(item);
                  if(!res)
                  {
                     continue;
                  }
               }
               
               var file = GetUploadFile(parentSourceId, bomSourceId, partNumber, refData);
               if (file != null)
               {
                  // The counter goes up only for files actually returned, so skipped or missing
                  // files do not advance the progress.
                  reportProgress?.Invoke(item, ++processedItems);
                  yield return file;
               }
            }
         }
      }

      /// <summary>
      /// Hashes the referenced model file, or for drawing types the drawing file itself. A drawing
      /// with no path is uploaded without recording a hash. A file is uploaded when its part number
      /// has no stored metadata, when no hash is stored for its type, when the hash differs, or
      /// when a non-image file name is absent from the document's files. For example, an unchanged
      /// STEP file still listed on the server returns false.
      /// </summary>
      private bool IsFileValid_SmartSync(BoMReferences bomReference)
      {
         // use the file hash integration metadata to decide what should be uploaded
         var referenceFileHash = GarmeTia.Utils.GetFileHash(bomReference.FullFileName);

         if(IsCADRefDrawing(bomReference.CADReference))
         {
            var fileName = bomReference.CADReference.GetFilePath();
            if (string.IsNullOrEmpty(fileName))
            {
               return true;
            }
            
            referenceFileHash = GarmeTia.Utils.GetFileHash(fileName);
         }
         
         if (!integrationsData.TryGetValue(bomReference.PartNumber, out IntegrationData integrationData))
         {
            //part or assembly not persisted
            AddOrUpdateMetadata(bomReference, referenceFileHash);
            return true;
         }

         var refTypeName = bomReference.CADReference.Type.ToString();
         if (!integrationData.integrationMetadata.TryGetValue(refTypeName, out string existingHash))
         {
            //initial import
            AddOrUpdateMetadata(bomReference, referenceFileHash);
            return true;
         }

         if (!string.Equals(referenceFileHash, existingHash))
         {
            AddOrUpdateMetadata(bomReference, referenceFileHash);
            return true;
         }

         if(bomReference.CADReference.Type != CADReferenceDataType.Image && !inventoryFiles.Contains(bomReference.CADReference.Name))
         {
            AddOrUpdateMetadata(bomReference, referenceFileHash);
            return true;
         }

         return false;
      }

      /// <summary>
      /// A new part number gets an item holding "partnumber", "sourceid" and the hash under the
      /// reference type name. For an existing item only that type's hash is replaced. Existing
      /// items share their metadata dictionary with integrationsData, so the change shows up there
      /// too.
      /// </summary>
      private void AddOrUpdateMetadata(BoMReferences bomRef, string fileHash)
      {
         var referenceType = bomRef.CADReference.Type.ToString();
         if (!metadataItems.ContainsKey(bomRef.PartNumber))
         {
            metadataItems.Add(bomRef.PartNumber, new Item
            {
               partNumber = bomRef.PartNumber,
               sourceId = bomRef.BomSourceId,
               integrationMetadata = new Dictionary<string, string>
               {
                   { "partnumber", bomRef.PartNumber },
                   { "sourceid", bomRef.BomSourceId },
                   { referenceType, fileHash},
               }
            });
         }
         else
         {
            metadataItems[bomRef.PartNumber].integrationMetadata[referenceType] = fileHash;
         }
      }

      /// <summary>
      /// Serializes and imports the structure as a part catalog, appends the returned ids, then
      /// uploads the files of each inventory document. The ref parameters write the result straight
      /// into the caller's locals.
      /// </summary>
      protected virtual void SendCatalog(BoMStructure catalogStructure, BOMSerializer serializer, ref List<SelsaRixDocument> importedCatalogs, 
                                         ref List<string> catalogIds, ParallelOptions parallelOptions = null)
      {
         //3. Create Part Catalog
         var catalogJson = serializer.GetJSON(catalogStructure);
         if (string.IsNullOrWhiteSpace(catalogJson))
         {
            Log.Warn("CATALOG Serialization fail. json:'{0}'", catalogJson);
            return;
         }

         OnBOMSerialized?.Invoke(catalogJson);
         importedCatalogs = ImportBOM(catalogJson, EBOMType.PartCatalog);
         if (importedCatalogs == null)
         {
            Log.Warn("Importer.SendCatalog(). Failed to import part catalog. json:'{0}'", catalogJson);
            return;
         }

         catalogIds.AddRange(importedCatalogs.Select(i => i.Id)); //get right catalog id

         ChangeState("Sending files...", 65);

         if (parallelOptions == null)
         {
            ThrowIfCancellationRequested();
         }
         else
         {
            parallelOptions.CancellationToken.ThrowIfCancellationRequested();
         }
         {  //Send Part Catalog Files
            foreach (var currentCatalog in catalogStructure.inventorydocument)
            {
               IEnumerable<string> catalogItemNames = currentCatalog.items.Select(i => i.name);
               // Gathers every reference list whose key equals one of this document's item names,
               // skipping null or empty lists.
               var bomReferences = serializer.BoMReferences.Where(r => catalogItemNames.Contains(r.Key))
                  .Aggregate(new List<BoMReferences>(), (resultList, references) =>
                  {
                     if (references.Value != null && references.Value.Any())
                     {
                        resultList.AddRange(references.Value);
                     }
                     return resultList;
                  });

               // The imported document is found by name, or by id when this document was merged
               // into an existing catalog; a null merge id compares against an empty string.
               var importedCatalog = importedCatalogs.FirstOrDefault(i => i.Name.Equals(currentCatalog.name) || i.Id.Equals(currentCatalog?.mergeDocumentId ?? string.Empty));
               ImportFilesHelper(bomReferences, importedCatalog);
            }
         }
      }
        /// <summary>
        /// Re-keys row metadata by its "partnumber" entry. Rows without one are dropped, the first
        /// row wins for a repeated part number, and any exception yields an empty dictionary.
        /// </summary>
        private Dictionary<string, IntegrationData> ParseIntegrationMetadata(Dictionary<string, IntegrationData> inputValue)
        {
            try
            {
                var res = new Dictionary<string, IntegrationData>();
                foreach (var item in inputValue.Values)
                {
                    if (item.integrationMetadata.TryGetValue("partnumber", out string partNumber))
                    {

                        if (!res.ContainsKey(partNumber))
                        {
                            res.Add(partNumber, item);
                        }

                    }
                }
                return res;
            }
            catch (Exception ex)
            {
                InternalLogger.Log.Warn("Importer.ParseIntegrationMetadata(). Failed to get row metadata, message '{0}'", ex.Message);
            }

            return new Dictionary<string, IntegrationData>();
        }

        /// <summary>
        /// Smart sync uses this list to hash the drawing file itself instead of the model.
        /// </summary>
        private bool IsCADRefDrawing(CADReferenceData cadRef)
      {
         return cadRef.Type == CADReferenceDataType.DrawingFile ||
                cadRef.Type == CADReferenceDataType.DwgCAD ||
                cadRef.Type == CADReferenceDataType.DrwDrawing ||
                cadRef.Type == CADReferenceDataType.DwgDrawing ||
                cadRef.Type == CADReferenceDataType.DxfDrawing ||
                cadRef.Type == CADReferenceDataType.IdwDrawing;
      }

      /// <summary>
      /// Uploads derived files through the local named-pipe uploader service. Thumbnails go to
      /// SelsaRix storage, and other files go to the configured cloud in a separate request with a
      /// new request id. Row metadata is written before the upload starts, so hashes are stored
      /// even if the pipe call then fails. Any failure is logged and thrown on, so the caller can
      /// try the REST route instead.
      /// </summary>
      protected virtual bool ImportFiles(List<BoMReferences> bomReferences, SelsaRixDocument importedBoM)
      {
         if (importedBoM == null)
         {
            Log.Warn("ValvoNor.ImportFiles(). SKIP. there is no BOM/Catalog imported. '{0}'", importedBoM);
            return false;
         }

         ImportDesignUrls(bomReferences, importedBoM);

         Log.Trace("ValvoNor.ImportFiles(). Start.");

         // The binding and address must match the local uploader service endpoint, or Open throws
         // and the caller falls back to REST.
         var wcfBinding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
         var endPoint = new EndpointAddress("net.pipe://localhost/SelsaRix/UploaderService");

         UploaderServiceClient serviceClient = null;

         try
         {
            UploadConfiguration uploadConfiguration = new UploadConfiguration()
            {
               selsaRixLogin = _configuration.UserLogin,
               selsaRixPassword = _configuration.UserPassword,
               selsaRixUrl = _configuration.UrlApi,
               storageSettings = _configuration.CloudConfiguration
            };

            //build the service request
            var uploadFilesRequest = new UploadFilesRequest();
            uploadFilesRequest.configuration = uploadConfiguration;
            uploadFilesRequest.bomDocumentId = importedBoM.Id;
            uploadFilesRequest.bomDocumentType = importedBoM.DocumentType;
            uploadFilesRequest.projectName = importedBoM.Name;

            // Smart sync state is rebuilt from the server for this document before any file is
            // chosen. A stored row without a "sourceid" entry makes the indexer below throw, which
            // also sends the caller to the REST fallback.
            var inventoryRowMetadata = _api.GetInventoryDocumentRowMetadata(importedBoM.Id);
            inventoryFiles = new HashSet<string>(_api.GetAllFilesInInventoryDocument(importedBoM.Id), StringComparer.InvariantCultureIgnoreCase);
            integrationsData = ParseIntegrationMetadata(inventoryRowMetadata);
            metadataItems = new Dictionary<string, Item>();
            foreach (var integrationDatum in integrationsData)
            {
               var partNumber = integrationDatum.Key;
               var integrationData = integrationDatum.Value;
               metadataItems.Add(partNumber, new Item
               {
                  partNumber = partNumber,
                  sourceId = integrationData.integrationMetadata["sourceid"],
                  integrationMetadata = integrationData.integrationMetadata
               });
            }

            UploadFile[] thumbnailFilesRequest = null;
            if (Configuration.SendThumbnails)
            {
               var thumbnailReferences = bomReferences.Where(br => br.CADReference.Type == CADReferenceDataType.Image);
               // ToArray runs the lazy iterator now, so every smart sync hash is recorded before
               // the metadata is written below.
               thumbnailFilesRequest = GetRequiredRefFiles(thumbnailReferences, ReportFileUploadingProgress).ToArray();
            }
            UploadFile[] uploadFilesRequest2 = null;
            // Non-image files are sent only when a cloud type is set and cloud settings are
            // enabled.
            if (_configuration.CloudType != ECloudType.Undefined && 
                                            _configuration.CloudSettingsEnabled)
            {
               var uploadFilesReferences = bomReferences.Where(br => br.CADReference.Type != CADReferenceDataType.Image);
               uploadFilesRequest2 = GetRequiredRefFiles(uploadFilesReferences, ReportFileUploadingProgress).ToArray();
            }
            

            if (metadataItems.Count != 0)
            {
               var itemsRoot = new Root
               {
                  items = metadataItems.Values.ToList()
               };
               _api.SetInventoryDocumentRowMetadata(importedBoM.Id, GarmeTia.Utils.ToJSON(itemsRoot));
            }

            //open connection
            serviceClient = new UploaderServiceClient(wcfBinding, endPoint);
            serviceClient.Open();
            Log.Info("ValvoNor.ImportFiles(). Service state:'{0}'.", serviceClient.State);

            //send thumbnails
            if (thumbnailFilesRequest != null && thumbnailFilesRequest.Length > 0)
            {
               // The same request object is reused for both sends, with a fresh request id and
               // storage type each time. The cast requires ECloudType and EStorageType to share
               // numeric values.
               uploadFilesRequest.requestId = Guid.NewGuid().ToString();
               uploadFilesRequest.storageType = EStorageType.SelsaRix;

               uploadFilesRequest.files = thumbnailFilesRequest;
               var result = serviceClient.UploadFiles(uploadFilesRequest);

               thumbnailsPreparedForUpload = thumbnailFilesRequest?.Length ?? 0;
               Log.Info($"ValvoNor.ImportFiles(). {thumbnailFilesRequest.Length} Images has been send to service. result:'{result}'");
            }

            if (uploadFilesRequest2 != null && uploadFilesRequest2.Length > 0)
            {
               uploadFilesRequest.requestId = Guid.NewGuid().ToString();
               uploadFilesRequest.storageType = (EStorageType)_configuration.CloudType;

               uploadFilesRequest.files = uploadFilesRequest2;
               var result = serviceClient.UploadFiles(uploadFilesRequest);
               filesPreparedForUpload = uploadFilesRequest2?.Length ?? 0;
               Log.Info($"ValvoNor.ImportFiles(). {uploadFilesRequest2.Length} Files has been send to service. result:'{result}'");
            }
            
            serviceClient.Close();
         }
         catch (Exception exception)
         {
            Log.Warn(exception, "Cannot connect to SelsaRix background service");
            throw;
         }
         finally
         {
            // Any path that did not reach Close, including exceptions, aborts the channel instead
            // of leaving it open.
            if (serviceClient?.State != CommunicationState.Closed)
            {
               serviceClient?.Abort();
            }
         }
         return true;
      }

      /// <summary>
      /// Because this runs inside the file iterator, the ChangeState call can also throw
      /// OperationCanceledException in the middle of choosing files.
      /// </summary>
      private void ReportFileUploadingProgress(BoMReferences bomReference, int processedItems)
      {
         State.CurrentItemName = System.IO.Path.GetFileName(bomReference.FullFileName);
         State.ProcessedItemCount = processedItems;
         State.FileContext = bomReference.CADReference.Type != CADReferenceDataType.Image;
         State.ThumbnailContext = bomReference.CADReference.Type == CADReferenceDataType.Image;

         ChangeState(State.FileContext ? $"Generating {EnumHelper.GetAlternativeDisplayName(bomReference.CADReference.Type)} files..." : "Generating thumbnails...");
      }

      /// <summary>
      /// Raises the static DerivedFileExportInProgress flag for the duration of the upload and
      /// always clears it afterwards. The REST fallback is only tried for the Altium and Inventor
      /// configurations, and only when a port can be read.
      /// </summary>
      private void ImportFilesHelper(List<BoMReferences> bomReferences, SelsaRixDocument importedBoM)
      {
            try
            {
                DerivedFileExportInProgress = true;
                // Only an exception triggers the fallback; a false result, such as no imported
                // document, does not.
                ImportFiles(bomReferences, importedBoM);
            }
            catch (Exception ex)
            {
                InternalLogger.Log.Info("Importer.ImportFilesHelper(). Failed to export files with UploaderService, attempting REST API. Message '{0}'", ex.Message);

                if (Configuration is ConfigurationModelAltium || Configuration is ConfigurationModelInventor)
                {
                    // A port of -1 means none could be read, so no upload is attempted.
                    var port = GarmeTia.Utils.TryReadPortFromRegistry();
                    if (port == -1)
                    {
                        InternalLogger.Log.Error("Importer.ImportFilesHelper(). Failed to retrieve port for rest api server.");
                        return;
                    }

                    ImportFilesRestApi(bomReferences, importedBoM, port.ToString());
                }
            }
            finally
            {
                DerivedFileExportInProgress = false;
            }
        }

        /// <summary>
        /// Follows the same steps as ImportFiles, but sends through the local REST server on the
        /// given port, reports no per-file progress and leaves the prepared-upload counters
        /// unchanged. Errors are logged and return false instead of being thrown.
        /// </summary>
        private bool ImportFilesRestApi(List<BoMReferences> bomReferences, SelsaRixDocument importedBoM, string port)
      {
         if (importedBoM == null)
         {
            Log.Warn("ValvoNor.ImportFilesRestApi(). SKIP. there is no BOM/Catalog imported. '{0}'", importedBoM);
            return false;
         }

         ImportDesignUrls(bomReferences, importedBoM);
         Log.Trace("ValvoNor.ImportFilesRestApi(). Start.");
         try
         {
            UploadConfiguration uploadConfiguration = new UploadConfiguration()
            {
               selsaRixLogin = _configuration.UserLogin,
               selsaRixPassword = _configuration.UserPassword,
               selsaRixUrl = _configuration.UrlApi,
               storageSettings = _configuration.CloudConfiguration
            };
            //build the service request
            var uploadFilesRequest = new UploadFilesRequest();
            uploadFilesRequest.configuration = uploadConfiguration;
            uploadFilesRequest.bomDocumentId = importedBoM.Id;
            uploadFilesRequest.bomDocumentType = importedBoM.DocumentType;
            uploadFilesRequest.projectName = importedBoM.Name;

            var inventoryRowMetadata = _api.GetInventoryDocumentRowMetadata(importedBoM.Id);
            inventoryFiles = new HashSet<string>(_api.GetAllFilesInInventoryDocument(importedBoM.Id), StringComparer.InvariantCultureIgnoreCase);
            integrationsData = ParseIntegrationMetadata(inventoryRowMetadata);
            metadataItems = new Dictionary<string, Item>();
            foreach (var integrationDatum in integrationsData)
            {
               var partNumber = integrationDatum.Key;
               var integrationData = integrationDatum.Value;
               metadataItems.Add(partNumber, new Item
               {
                  partNumber = partNumber,
                  sourceId = integrationData.integrationMetadata["sourceid"],
                  integrationMetadata = integrationData.integrationMetadata
               });
            }

            UploadFile[] thumbnailFilesRequest = null;
            if (Configuration.SendThumbnails)
            {
               var thumbnailReferences = bomReferences.Where(br => br.CADReference.Type == CADReferenceDataType.Image);

               thumbnailFilesRequest = GetRequiredRefFiles(thumbnailReferences).ToArray();
            }
            UploadFile[] uploadFilesRequest2 = null;
            if (_configuration.CloudType != ECloudType.Undefined && 
                                            _configuration.CloudSettingsEnabled)
            {
               var uploadFilesReferences = bomReferences.Where(br => br.CADReference.Type != CADReferenceDataType.Image);

               uploadFilesRequest2 = GetRequiredRefFiles(uploadFilesReferences).ToArray();
            }

            if (metadataItems.Count != 0)
            {
               var itemsRoot = new Root
               {
                  items = metadataItems.Values.ToList()
               };
               _api.SetInventoryDocumentRowMetadata(importedBoM.Id, GarmeTia.Utils.ToJSON(itemsRoot));
            }
            Log.Info("ValvoNor.ImportFilesRestApi(). Starting uploading.");
            //send thumbnails
            if (thumbnailFilesRequest != null && thumbnailFilesRequest.Length > 0)
            {
               uploadFilesRequest.requestId = Guid.NewGuid().ToString();
               uploadFilesRequest.storageType = EStorageType.SelsaRix;

               uploadFilesRequest.files = thumbnailFilesRequest;

               var result = _api.UploadFiles(uploadFilesRequest, port);
               Log.Info($"ValvoNor.ImportFilesRestApi(). {thumbnailFilesRequest.Length} Images has been send to service. result:'{result}'");
            }

            if (uploadFilesRequest2 != null && uploadFilesRequest2.Length > 0)
            {
               uploadFilesRequest.requestId = Guid.NewGuid().ToString();
               uploadFilesRequest.storageType = (EStorageType)_configuration.CloudType;

               uploadFilesRequest.files = uploadFilesRequest2;
               var result = _api.UploadFiles(uploadFilesRequest, port);
               Log.Info($"ValvoNor.ImportFilesRestApi(). {uploadFilesRequest2.Length} Files has been send to service. result:'{result}'");
            }
         }
         catch (Exception exception)
         {
            Log.Warn(exception, "Cannot connect to SelsaRix background service");
            return false;
         }
         return true;
      }

      /// <summary>
      /// Runs only when WMEnableSettings is on. Each design URL reference is resolved to a design
      /// project in parallel, so item order is not kept. References lacking a project id, name or
      /// version are dropped. The item name is the file name without extension, "_", and the DJB2
      /// hash of the project name, so "Board.PcbDoc" in project P becomes "Board_" plus that hash.
      /// The link is sent only when at least one item exists.
      /// </summary>
      private void ImportDesignUrls(List<BoMReferences> bomReferences, SelsaRixDocument importedBoM)
      {
         try
         {
            if (!_configuration.WMEnableSettings)
            {
               Log.Info("Importer.ImportDesignUrls(). Design license is not available. Aborting creation of design urls");
               return;
            }

            var settings = _api.GetDesignSettings();

            var createVersion = settings?.CreateVersionOnSmartSync ?? false;
            var designRefs = new DesignReferences() { 
                                 items = bomReferences.AsParallel().Where(br => br.CADReference.Type == CADReferenceDataType.DesignURL)
                                                                   .Select(f => {
                                                                        var filePath = f.CADReference.FilePath;
                                                                        var projectInfo = _api.GetDesignProjectId(
                                                                                            f.CADReference.FilePath, 
                                                                                            ConfigurationHelper.GetAppDataFolder(_configuration),
                                                                                            Configuration.UserLogin);

                                                                        var projectId = projectInfo?.Item1;
                                                                        var projectName = projectInfo?.Item2;
                                                                        var projectVersion = projectInfo?.Item3;

                                                                        if(string.IsNullOrEmpty(projectId) || string.IsNullOrEmpty(projectName) || string.IsNullOrEmpty(projectVersion))
                                                                        {
                                                                           return null;
                                                                        }

                                                                        var designItemName = $"{Path.GetFileNameWithoutExtension(filePath)}_{GarmeTia.Utils.DJB2HashCode(projectName)}";

                                                                        StringBuilder sb = new StringBuilder();
                                                                        // Login and item name are URI-escaped inside the
                                                                        // URN, and ":version:" plus the project version is
                                                                        // appended only when the design settings ask for a
                                                                        // version on smart sync.
                                                                        sb.AppendFormat("urn:selsarix:name:{0}:designproject:{1}:sourceid:{2}", Uri.EscapeDataString(_configuration.UserLogin), projectId, Uri.EscapeDataString(designItemName));
                                                                        if(createVersion)
                                                                        {
                                                                           sb.AppendFormat(":version:{0}", projectVersion);
                                                                        }

                                                                        return new DesignReferences.DesignItemReference()
                                                                        {
                                                                           partNumber = f.PartNumber,
                                                                           sourceId = null, //do not send source id, selsarix will use part number to match revision id with part number
                                                                           objectRefs = new List<DesignReferences.DesignObjectReference>() 
                                                                           { 
                                                                              new DesignReferences.DesignObjectReference()
                                                                              {
                                                                                 propertyName = "Link to Design",
                                                                                 refs = new List<DesignReferences.DesignFileReference>()
                                                                                 {
                                                                                    new DesignReferences.DesignFileReference()
                                                                                    {  
                                                                                       displayValue = f.CADReference.Name,
                                                                                       uri = sb.ToString()
                                                                                    }
                                                                                 }
                                                                              }
                                                                           }
                                                                        };
                                                                   }).Where(i => i != null).ToList() };
            if ((designRefs.items?.Count ?? 0) != 0 && !_api.UpdateDesignFileRef(importedBoM.Id, GarmeTia.Utils.ToJSON1(designRefs)))
            {
               InternalLogger.Log.Warn("Importer.ImportDesignUrls(). Failed to create design urls");
            }
         }
         catch (Exception e)
         {
            Log.Warn("Importer.ImportDesignUrls(). Failed to create urls. status '{0}'", e.Message);
         }
      }
      #endregion
   }
}
