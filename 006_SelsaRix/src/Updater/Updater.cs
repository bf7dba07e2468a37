/*
 * Pulls a bill-of-materials document and all its sub-documents from the SelsaRix web service for
 * one model source id. Rows that carry geometric reference data become per-element property lists,
 * and each property is passed to the OnUpdatingProperties subscribers so a host can write it back
 * into its model. UpdateProperties is the entry point: it checks the handler and export
 * permission, BeforeUpdate creates the cancellation token source, DoUpdate runs DoUpdateInternal,
 * and AfterUpdate disposes and clears that source. Sub-documents are downloaded by a background
 * task through parallel recursion into a BlockingCollection while the calling thread parses them
 * as they arrive. Progress, message and outcome live in one shared State object that every
 * ChangeState call mutates and hands to OnStateChanged.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.Importer.Helpers;
using SelsaRix.Importer.Model;
using SelsaRix.InternalLogger;
using SelsaRix.GarmeTia;
using SelsaRix.GarmeTia.Models;
using SelsaRix.GarmeTia.Models.SelsaRixDocument;
using SelsaRix.GarmeTia.Models.RowData;

namespace SelsaRix.Updater
{
    /// <summary>
    /// Holds the web-service client, the configuration and a token source that exists only between
    /// BeforeUpdate and AfterUpdate. Most steps are virtual, so a subclass can replace how
    /// documents are fetched, parsed or applied.
    /// </summary>
    public class Updater
    {

        #region Fields

        /// <summary>
        /// Token for process cancellation 
        /// </summary>
        protected CancellationTokenSource _tokenSource;

        /// <summary>
        /// The reference to the Configuration Store
        /// </summary>        
        protected readonly ConfigurationModel ch;

        /// <summary>
        /// The main SelsaRix API web service reference.
        /// </summary>
        private readonly SelsaRixWebService _bomApi;

        #endregion

        #region Events

        /// <summary>
        /// Event makes possible change some updater settings
        /// </summary>
        public event Action<Updater, string> OnBeforeUpdate;

        /// <summary>
        /// Event makes possible change some updater settings
        /// </summary>
        public event Action<Updater, string> OnAfterUpdate;

        /// <summary>
        /// Event which notifies about STATE status change
        /// </summary>
        public event Action<State<StateType>> OnStateChanged;

        /// <summary>
        /// Event process each property during model update
        /// </summary>
        public event Func<string, BOMProperty, string> OnUpdatingProperties;

        /// <summary>
        /// Event process each property during model update
        /// bool - contains information about property that can be updated
        /// </summary>
        public event Func<string, BOMProperty, bool> OnGetPropUpdateList;

        #endregion

        #region Properties

        /// <summary>
        /// Every read refreshes the token first and, when it is still not valid, runs the
        /// authentication check with the importer's callback before returning the client. Each
        /// remote call made through this property therefore goes through a token check, while code
        /// that reads _bomApi directly skips it.
        /// </summary>
        protected SelsaRixWebService BomApi
        {
            get
            {

                _bomApi.GetToken();
                if (!_bomApi.IsTokenValid())
                {
                    GarmeTia.Utils.CheckConnectionByAuth(_bomApi, ch, Importer.Helpers.Utils.AuthFlowCallback);
                }

                return _bomApi;
            }
        }

        /// <summary>
        /// The main state information: progress, message, type
        /// </summary>
        public State<StateType> State { get; protected set; }

        /// <summary>
        /// The source product name
        /// </summary>
        public string SourceProductName { get; protected set; }

        /// <summary>
        /// Cancellation requested
        /// </summary>
        public bool IsCancellationRequested 
        { 
            get 
            {
                // Reports true in three cases: the state is already Canceled (Cancel sets this
                // before touching the token), no token source exists because no run is between
                // BeforeUpdate and AfterUpdate, or the token itself was cancelled.
                if (StateType.Canceled == State.Type)
                {
                    return true;
                }

                // After AfterUpdate clears _tokenSource, every loop that polls this property stops
                // at once, and so does one started without BeforeUpdate.
                if (_tokenSource == null)
                {
                    return true;
                }

                return _tokenSource.IsCancellationRequested;
            }
        }

        #endregion

        #region Class methods

        /// <summary>
        /// Property updater class constructor.
        /// </summary>
        public Updater(string sourceProduct, ConfigurationModel configuration)
        {
            // A new instance starts Pending at progress 0. BeforeUpdate later resets only the
            // type, so progress from an earlier run remains until the next ChangeState.
            State = new State<StateType> { Progress = 0, Type = StateType.Pending };

            SourceProductName = sourceProduct;

            // Logging is initialised from the configuration's app-data folder and log level before
            // any other member of this class can log.
            Log.Init(ConfigurationHelper.GetAppDataFolder(configuration), configuration.LogLevel);

            // The client keeps the login, password and API URL; tokens are requested through the
            // BomApi getter on each access.
            _bomApi = new SelsaRixWebService(configuration.UserLogin, configuration.UserPassword, configuration.UrlApi);

            ch = configuration;
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Change state and call state change callback
        /// </summary>
        protected void ChangeState(string message, int progress, StateType type)
        {
            // Every non-Canceled update is also a cancellation checkpoint: once the token is
            // cancelled it throws OperationCanceledException, which DoUpdate, BeforeUpdate or
            // AfterUpdate turn into the Canceled state. It needs _tokenSource to exist, so such
            // calls belong between BeforeUpdate and AfterUpdate. Canceled is exempt, so reporting
            // a cancel cannot throw.
            if (StateType.Canceled != type)
            {
                _tokenSource.Token.ThrowIfCancellationRequested();
            }

            if (StateType.Failed == type)
            {
                Log.Warn("Updater. ChangeState(). type:'{0}'. progress:'{1}'. message:'{2}'", type, progress, message);
            }
            else
            {
                Log.Debug("Updater. ChangeState(). type:'{0}'. progress:'{1}'. message:'{2}'", type, progress, message);
            }

            // The same State instance is mutated and passed on each call, so a subscriber that
            // keeps the reference sees later changes rather than a snapshot.
            State.Message = message;
            State.Progress = progress;
            State.Type = type;
            OnStateChanged?.Invoke(State);
        }

        /// <summary>
        /// Change state and call state change callback
        /// </summary>
        protected void ChangeState(string message, StateType type)
        {
            // Keeps the current progress and changes only the message and type.
            ChangeState(message, State.Progress, type);
        }

        /// <summary>
        /// Change state and call state change callback
        /// </summary>
        protected void ChangeState(string message, int progress)
        {
            // Keeps the current type, so a Canceled state stays Canceled and skips the token
            // check.
            ChangeState(message, progress, State.Type);
        }

        /// <summary>
        /// Before update event activity
        /// </summary>
        /// <param name="modelSourceId">The model source id</param>
        protected void BeforeUpdate(string modelSourceId)
        {
            // Each run gets a fresh token source, so a cancel from an earlier run does not carry
            // over. Only the type is reset to Pending; progress keeps its last value.
            _tokenSource = new CancellationTokenSource();
            State.Type = StateType.Pending;

            try
            {
                // An OperationCanceledException from a handler moves the state to Canceled and any
                // other exception moves it to Failed. UpdateProperties reads that state right
                // after this call to decide whether to go on.
                OnBeforeUpdate?.Invoke(this, modelSourceId);
            }
            catch (OperationCanceledException)
            {
                Log.Debug("Updater.BeforeUpdate(). Cancellation requested.");

                ChangeState("Process has been canceled", StateType.Canceled);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Model cannot be updated due to internal error.");

                ChangeState("Internal error", StateType.Failed);
            }
        }

        /// <summary>
        /// After update event activity
        /// </summary>
        /// <param name="modelSourceId">The model source id</param>
        private void AfterUpdate(string modelSourceId)
        {
            try
            {
                // Runs after every DoUpdate, whether the update succeeded, failed or was
                // cancelled. Handler errors are mapped to Canceled or Failed as in BeforeUpdate
                // and can overwrite a Success state.
                OnAfterUpdate?.Invoke(this, modelSourceId);
            }
            catch (OperationCanceledException)
            {
                Log.Debug("Updater.AfterUpdate(). Cancellation requested.");

                ChangeState("Process has been canceled", StateType.Canceled);
            }
            catch (Exception e)
            {
                Log.Error(e, "Model cannot be updated due to internal error.");

                ChangeState("Internal error", StateType.Failed);
            }
            finally
            {
                // Disposing and clearing the source ends the run. From here
                // IsCancellationRequested returns true until the next BeforeUpdate.
                _tokenSource.Dispose();
                _tokenSource = null;
            }
        }

        #endregion

        /// <summary>
        /// Perform properties update
        /// </summary>
        /// <param name="modelSourceId">The model source id</param>
        public virtual void UpdateProperties(string modelSourceId)
        {
            // Both checks throw before BeforeUpdate, so a rejected call leaves State and the token
            // source untouched.
            if (OnUpdatingProperties == null)
            {
                throw new ArgumentNullException("OnUpdatingProperties event handler is not specified");
            }

            // Check permissions
            if (!GarmeTia.Utils.CheckIfUserCanExportData(_bomApi))
            {
                throw new ArgumentException("Failed to export due to access restricting");
            }

            BeforeUpdate(modelSourceId);
            // A BeforeUpdate handler that cancelled or failed stops the run here, and DoUpdate,
            // with AfterUpdate inside it, is then skipped.
            if (IsCancellationRequested || StateType.Failed == State.Type)
            {
                return;
            }

            // DoUpdate is synchronous and returns only after the update and AfterUpdate have
            // finished.
            DoUpdate(modelSourceId);
        }

        /// <summary>
        /// Calcel updater process
        /// </summary>
        public void Cancel()
        {
            Log.Debug("Updater.Cancel(). Cancellation requested.");

            // The state switches to Canceled before the token is cancelled, so running loops
            // already see IsCancellationRequested as true. The null check lets Cancel be called
            // when no run is active.
            ChangeState("Process has been canceled", StateType.Canceled);

            _tokenSource?.Cancel();
        }

        /// <summary>
        /// Do update by specific model id
        /// </summary>
        /// <param name="modelSourceId">The model source id</param>
        protected virtual void DoUpdate(string modelSourceId)
        {
            try
            {
                // Any exception from the update is mapped here to Canceled or Failed instead of
                // reaching the caller of UpdateProperties. The finally block runs AfterUpdate on
                // every path.
                DoUpdateInternal(modelSourceId);
            }
            catch (OperationCanceledException)
            {
                Log.Debug("Updater.DoUpdateInternal(). Cancellation requested.");

                ChangeState("Process has been canceled", StateType.Canceled);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Model cannot be updated due to internal error.");

                ChangeState("Internal error", StateType.Failed);
            }
            finally
            {
                AfterUpdate(modelSourceId);
            }
        }

        /// <summary>
        /// Describes properties which able to be updated
        /// </summary>
        public class PropertiesInfo
        {
            /// <summary>
            /// In results built by GetPropertiesWhichCanBeUpdated, status is false when nothing was
            /// found, and properties is then an empty list rather than null.
            /// </summary>
            public bool status = false;
            public List<string> properties;
        }

        /// <summary>
        /// Retrieves properties from SelsaRix which can be updated from model
        /// </summary>
        /// <param name="modelSourceId">The model source id</param>
        public PropertiesInfo GetPropertiesWhichCanBeUpdated(string modelSourceId)
        {
            // Returns status false with an empty list when nothing was found. This path reuses
            // GetPropertiesToBeUpdated, so it downloads the whole document tree and reports
            // progress through ChangeState just as a full update does.
            var result = new PropertiesInfo { status = false, properties = new List<string>() };
            var propDictionary = GetPropertiesToBeUpdated(modelSourceId);
            if (propDictionary == null || propDictionary.Count == 0)
            {
                Log.Warn("Updated.GetPropertiesWhichCanBeUpdated(). Failed to find properties for modelSourceId: '{0}'", modelSourceId);
                return result;
            }

            // select subset with maximum properties
            var bomProps = GetBomProps(propDictionary);

            // check
            var props = new List<string>();
            foreach (var prop in bomProps)
            {
                // Each property of the largest list is offered to OnGetPropUpdateList. As with any
                // multicast Func, only the last subscriber's bool decides. A subscriber must be
                // attached, because Invoke is called directly.
                if (OnGetPropUpdateList.Invoke(modelSourceId, prop))
                {
                    props.Add(prop.Name);
                }
            }
            return new PropertiesInfo { status = true, properties = props };
        }

        /// <summary>
        /// Picks the entry with the most properties, and the strict comparison keeps the earlier
        /// entry on a tie. For counts A=3, B=5, C=5, maxCount goes -1→3 (A)→5 (B), and C does not
        /// replace B. Starting at -1 means an entry with zero properties can still be chosen. An
        /// empty dictionary would leave key null, which the caller prevents by returning early.
        /// </summary>
        private List<BOMProperty> GetBomProps(Dictionary<string, List<BOMProperty>> bomProps)
        {
            // assume values in dictionary exist
            var maxCount = -1;
            string key = null;
            foreach (var keyValuePair in bomProps)
            {
                var currentCount = keyValuePair.Value.Count;
                if (maxCount < currentCount)
                {
                    maxCount = currentCount;
                    key = keyValuePair.Key;
                }
            }

            return bomProps[key];
        }

        /// <summary>
        /// Retrieve properties which should be updated 
        /// </summary>
        /// <param name="modelSourceId">The model source id</param>
        protected virtual Dictionary<string, List<BOMProperty>> GetPropertiesToBeUpdated(string modelSourceId)
        {
            // Reports progress 5, 10 and 15 before parsing, and the first call moves the state to
            // InProgress. Each of these ChangeState calls is also a cancellation checkpoint.
            ChangeState("Search for BOM document", 5, StateType.InProgress);

            Log.Debug("Updater.DoUpdateInternal(). modelSourceId:'{0}'", modelSourceId);

            ChangeState("Getting the specification from www.selsarix.com", 10);

            // A missing document and a failed request both come back as null.
            var rootBomDocument = GetRootBOMDocument(modelSourceId);
            if (rootBomDocument == null)
            {
                Log.Warn("Updater.DoUpdateInternal(). BOM document was not found on www.selsarix.com. modelSourceId:'{0}'.", modelSourceId);

                // A missing root is reported as Canceled. When called from DoUpdateInternal, the
                // null return then reaches that method's empty check, whose Failed "Nothing to
                // update" state replaces this one.
                ChangeState(
                    "BOM document was not found on www.selsarix.com\nPlease do export first.", 
                    StateType.Canceled
                );
                return null;
            }
            Log.Debug("Updater.UpdateModel(). BOM document has been extracted. modelSourceId:'{0}'.", modelSourceId, rootBomDocument.Id);

            // The root is queued first, so it is always the first document parsed and its rows
            // take precedence over sub-documents for the same element.
            var documentList = new BlockingCollection<SelsaRixDocument>();
            documentList.Add(rootBomDocument);

            // The producer task fills the collection while this thread consumes it, so downloading
            // and parsing overlap and only this thread writes to elementList. CompleteAdding sits
            // in finally so the consuming loop below ends even when the recursive download throws.
            Task.Factory.StartNew(() =>
                {
                    try
                    {
                        GetSubDocumentsRecursively(documentList, rootBomDocument.Id);
                    }
                    finally
                    {
                        documentList.CompleteAdding();
                    }
                },
                _tokenSource.Token);

            ChangeState("Parsing BOM", 15);

            var elementList = new Dictionary<string, List<BOMProperty>>();
            // GetConsumingEnumerable blocks until a document arrives or adding is completed.
            // Returning early on cancellation leaves the producer to finish on its own.
            foreach (var doc in documentList.GetConsumingEnumerable())
            {
                if (IsCancellationRequested)
                {
                    return null;
                }

                // parse in-memory documents
                ParseBOMDocumentRecursively(elementList, doc);
            }

            // The root part's own row data is read separately and stored under modelSourceId, with
            // every value typed as String. A missing items or rowdata gives an empty list.
            var rootRow = BomApi.GetRowDataByPartNumber(rootBomDocument.Id, rootBomDocument.BomPartNumber);
            if (rootRow != null)
            {
                var bomProperties =
                    rootRow.items?.rowdata?.Select(p => new BOMProperty
                    {
                        Id = p.sourcePropertyId,
                        Name = p.name,
                        Type = EBOMPropertyType.String,
                        Value = p.dataValue
                    }) ?? Enumerable.Empty<BOMProperty>();

                // Dictionary.Add throws ArgumentException if parsing already produced an entry
                // keyed by modelSourceId, and that exception leaves this method.
                elementList.Add(modelSourceId, bomProperties.ToList());
            }

            return elementList;
        }

        /// <summary>
        /// Perfrorm update function by specific model id. Non public, assume should be used in base class
        /// </summary>
        /// <param name="modelSourceId">The model source id</param>
        protected virtual void DoUpdateInternal(string modelSourceId)
        {
            // assume no exceptions
            var elementList = GetPropertiesToBeUpdated(modelSourceId);

            // Progress 20 is set before the empty check, and that value is then captured below as
            // the base for per-element progress.
            ChangeState("Updating model", 20);
            // After a cancellation, the Failed call here throws from the cancelled token and
            // DoUpdate records Canceled instead. Otherwise a null or empty result ends as Failed.
            if (elementList == null || elementList.Count == 0)
            {
                Log.Debug("Updater.UpdateModel(). Nothing to update. modelSourceId:'{0}'.", modelSourceId);

                ChangeState(
                    "Nothing to update. BOM document is empty or contains only non-geometric elements",
                    StateType.Failed
                );
                return;
            }

            Log.Debug(
                "Updater.UpdateModel(). BOM document has been parsed. modelSourceId:'{0}'. elements founded:'{1}'",
                modelSourceId,
                elementList.Count
            );

            var itemCount = 0;
            var totalCount = elementList.Count;
            var progress = State.Progress;

            foreach (var loi in elementList)
            {
                // Cancellation is polled per element and per property. These returns leave the
                // state as Cancel set it, and AfterUpdate still runs from DoUpdate.
                if (IsCancellationRequested)
                {
                    return;
                }

                var elementSourceId = loi.Key;

                Log.Debug(
                    "Updater.UpdateModel(). Updating properties for element:'{1}'. modelSourceId:'{0}'.",
                    modelSourceId,
                    elementSourceId
                );

                // Show progress
                ++itemCount;

                // Elements share the remaining 80 points on top of the base. With base 20 and 3
                // elements, 80*1/3=26.67 truncates to 26 and gives 46, then 53+20=73, then
                // 80+20=100. The final Success call sets 100 again.
                var stateProgress = (int)(80 * (double)itemCount / totalCount) + progress;
                ChangeState("Updating model", stateProgress);

                // Change each model element properties
                var properies = loi.Value;
                foreach (var p in properies)
                {
                    if (IsCancellationRequested)
                    {
                        return;
                    }

                    Log.Debug(
                        "Updater.UpdateModel(). Updating property:'{2}' for element:'{1}'. modelSourceId:'{0}'.",
                        modelSourceId,
                        elementSourceId, p
                    );

                    // Each property goes through UpdateProperty, which catches its own errors, so
                    // one failing property does not stop the rest.
                    UpdateProperty(elementSourceId, p);
                }
            }

            // This flag on the shared configuration is cleared only when both loops complete; the
            // early returns above leave it unchanged.
            ch.AllowPropertyCreationIfNotExist = false;

            ChangeState("Successfully updated", 100, StateType.Success);
        }

        /// <summary>
        /// Update particular property for specific model entity
        /// </summary>
        /// <param name="elementSourceId">The source id of the entities tree to be updated for. Could be a product source id or part source id.</param>
        /// <param name="property">The property model to be updated</param>
        protected virtual void UpdateProperty(string elementSourceId, BOMProperty property)
        {
            // The string returned by OnUpdatingProperties is not used. Any exception, including an
            // OperationCanceledException thrown by a handler, is logged as a warning and swallowed
            // here, so the polling in DoUpdateInternal is what stops a cancelled run.
            try
            {
                Log.Debug(
                    "Updater.UpdateProperty(). Start updating property. element:'{0}'. name:'{1}({2})'. value:'{3}'.",
                    elementSourceId,
                    property.Name,
                    property.Id,
                    property.Value
                );

                OnUpdatingProperties.Invoke(elementSourceId, property);
            }
            catch (Exception ex)
            {
                Log.Warn(
                    ex,
                    "Property cannot be updated due to internal error. element:'{0}'. name:'{1}({2})'. value:'{3}'.",
                    elementSourceId,
                    property.Name,
                    property.Id,
                    property.Value
                );
            }
        }

        /// <summary>
        /// Retreive the BOM document from the SelsaRix 'Web Service'.
        /// </summary>
        /// <param name="modelSourceId">The model source id</param>
        /// <returns>The SelsaRix BOM document mode.</returns>
        protected virtual SelsaRixDocument GetRootBOMDocument(string modelSourceId)
        {
            Log.Debug("Updater.GetRootBOMDocument(). Start. modelSourceId:'{0}'", modelSourceId);

            // Only the first document returned for the product name and model id is used. An empty
            // result and any request error both come back as null, and an error is logged as a
            // warning.
            try
            {
                //  Request document                
                return BomApi.GetBOMDocuments(SourceProductName, modelSourceId).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "BOM document was not found on www.selsarix.com for modelSourceId:'{0}'", modelSourceId);
            }

            return null;
        }

        /// <summary>
        /// Retrieves sub-documents recursively, may be computationally intensive
        /// </summary>
        /// <param name="documentList">Final collection of bom documents</param>
        /// <param name="bomDocumentId">Current subassemble BOM DOM to be retrieved</param>
        /// <param name="documentCache">Set of already processed sub-documents, assume there could be duplicates which defines infinite recursive calls</param>
        protected void GetSubDocumentsRecursively(BlockingCollection<SelsaRixDocument> documentList, string bomDocumentId, HashSet<string> documentCache = null)
        {
            Log.Debug("Updater.GetSubDocumentsRecursively(). Start. bomDocumentId:'{0}'", bomDocumentId);

            // Request BOM document composition
            IEnumerable<SelsaRix.GarmeTia.Models.SelsaRixGraph.GraphNode> bomComposition;
            try
            {

                // A failed composition request ends only this branch: the warning is logged, and
                // documents found elsewhere in the tree are still collected.
                bomComposition = BomApi.GetBOMDocumentComposition(bomDocumentId);
                // Nodes are deduplicated by BomPartNumber, keeping the first of each group.
                // GroupBy is deferred, so the grouping actually runs when Parallel.ForEach
                // enumerates it, outside this try.
                bomComposition = bomComposition
                    .GroupBy(node => node.BomPartNumber)
                    .Select(group => group.First()); // remove duplicates

            }
            catch (Exception ex)
            {
                Log.Warn(ex, "BOM composition was not extracted from SelsaRix for bomDocumentId:'{0}'", bomDocumentId);

                return;
            }

            // The top-level call creates the cache, and every recursive call receives the same
            // set. A part number is therefore expanded once across the whole tree, which also
            // stops cycles between assemblies.
            if (documentCache == null)
            {
                documentCache = new HashSet<string>();
            }

            // Nodes are processed in parallel, and each one recurses with its own
            // Parallel.ForEach. BlockingCollection.Add is thread-safe, so every thread adds to
            // documentList directly. An exception from GetBOMDocument is not caught here and
            // leaves Parallel.ForEach as an AggregateException.
            Parallel.ForEach(bomComposition, node =>
            {                
                // Request BOM models for assemblies

                lock (documentCache)
                {
                    // The check and the add happen under one lock, so two threads cannot both
                    // claim the same part number.
                    if (documentCache.Contains(node.BomPartNumber))
                    {
                        return;
                    }

                    documentCache.Add(node.BomPartNumber);
                }

                Log.Debug(
                    "Updater.GetSubDocumentsRecursively(). Request subDocument for subDocument. BomId:'{0}', BomPartNumber:'{1}', BomName:'{2}'",
                    node.BomId,
                    node.BomPartNumber,
                    node.Name
                );

                // No data requested here
                var subBomDocument = BomApi.GetBOMDocument(node.BomId);
                // Documents are queued in download order, which can differ between runs because of
                // the parallel loop, and the consumer parses them in that order.
                documentList.Add(subBomDocument);

                Log.Debug(
                    "Updater.GetSubDocumentsRecursively(). Request composition for subDocument. BomId:'{0}', BomPartNumber:'{1}', BomName:'{2}'",
                    node.BomId,
                    node.BomPartNumber,
                    node.Name
                );

                // And call recursive call for sub-assemblies
                GetSubDocumentsRecursively(documentList, node.BomId, documentCache);
            });

            Log.Debug("Updater.GetSubDocumentsRecursively(). Finished. bomDocumentId:'{0}'", bomDocumentId);
        }

        /// <summary>
        /// Parse one document into the parts list recursively
        /// </summary>
        ///
        /// <param name="elementList">
        /// The element list which should be filled by recursive parsing
        /// </param>
        /// <param name="bomDocument">
        /// One BOM document which is already downloaded
        /// </param>
        protected virtual void ParseBOMDocumentRecursively(
            Dictionary<string, List<BOMProperty>> elementList,
            SelsaRixDocument bomDocument)
        {
            // Parses one document into elementList and makes no recursive call itself. A null list
            // throws. A null document, empty Data, missing Columns or no geometric reference data
            // each log and return without adding anything.
            if (elementList == null)
            {
                throw new ArgumentNullException("elementList is not initialized");
            }

            if (bomDocument == null)
            {
                Log.Warn("Updater.ParseDOMDocument(). Incorrect BOM.");

                return;
            }

            if (bomDocument.Data == null || bomDocument.Data.Count == 0)
            {
                Log.Debug("Updater.ParseDOMDocument(). BOMDocument is empty");

                return;
            }

            var bomId = bomDocument.Id;
            var bomName = bomDocument.Name;

            // Get BOM properties from the SelsaRix serialized BOM
            var bomProperties = bomDocument.Columns;
            if (bomProperties == null || bomProperties.Count == 0)
            {
                Log.Warn("Updater.ParseDOMDocument(). BOM properties is not defined. bomName:'{0}'. bomId:'{1}'", bomName, bomId);

                return;
            }

            // geometricData maps a row id to the geometric part entry that carries the element's
            // SourceId and Type. Rows without such an entry are skipped below.
            var geometricData = bomDocument?.ReferenceData?
                .Where(rd => rd.Value?.GeometricalPartNumbers != null)
                .ToDictionary(
                    rd => rd.Key,
                    rd => rd.Value.GeometricalPartNumbers);
            
            if (geometricData == null || geometricData.Count == 0)
            {
                Log.Warn("Updater.ParseDOMDocument(). Geometric elements is not defined. bomName:'{0}'. bomId:'{1}'", bomName, bomId);

                return;
            }

            // Parse BOM to get properties from it
            foreach (var rowData in bomDocument.Data)
            {
                var rowId = rowData.Key;
                if (rowId == null)
                {
                    Log.Warn("Updater.ParseDOMDocument(). RowId is null. bomName '{0}' bomId: '{1}'", bomName, bomId);

                    continue;
                }
                if (!geometricData.TryGetValue(rowId, out var geoRow))
                {
                    Log.Debug("Updater.ParseDOMDocument(). Skip non geometric item. rowId:'{2}'. bomName:'{0}'. bomId:'{1}'.",
                        bomName,
                        bomId,
                        rowId);

                    continue;
                }

                var elementSourceId = geoRow.SourceId;
                if (elementSourceId == null)
                {
                    Log.Warn("Updater.ParseDOMDocument(). elementSourceId is null. bomName '{0}' bomId: '{1}', rowId: '{2}'", bomName, bomId, rowId);

                    continue;
                }

                // The first document and row to claim an element win, and later rows for the same
                // SourceId are skipped. Since the root is parsed first, its values take
                // precedence.
                if (elementList.ContainsKey(elementSourceId))
                {
                    Log.Debug(
                        "Updater.ParseDOMDocument(). Row:'{3}' already exist, continue. bomName:'{0}'. bomId:'{1}'. rowId:'{2}'. type:'{4}'",
                        bomName,
                        bomId,
                        rowId,
                        elementSourceId,
                        geoRow.Type
                    );

                    // Plain structure assume no duplicate items
                    continue;
                }

                Log.Debug(
                    "Updater.ParseDOMDocument(). Start parsing row:'{3}'. bomName:'{0}'. bomId:'{1}'. rowId:'{2}'. type:'{4}'",
                    bomName,
                    bomId,
                    rowId,
                    elementSourceId,
                    geoRow.Type
                );

                // Prepare part properties
                var properties = new Dictionary<string, BOMProperty>();
                // Each cell is keyed by column id, and the column definition supplies the property
                // name, source property id and data type.
                foreach (var columnData in rowData.Value)
                {
                    // Get property id, name and value
                    var columnId = columnData.Key;
                    var value = columnData.Value;

                    if (columnId == null)
                    {
                        Log.Warn("Updater.ParseDOMDocument(). ColId is null. bomName '{0}' bomId: '{1}', elementSourceId '{2}'", bomName, bomId, elementSourceId);

                        continue;
                    }
                    if (!bomProperties.TryGetValue(columnId, out var col))
                    {
                        Log.Warn(
                            "Updater.ParseDOMDocument(). Incorrect column id:'{3}'. value:'{4}'. bomName:'{0}'. bomId:'{1}'. rowId:'{2}'.", 
                            bomName,
                            bomId,
                            rowId,
                            columnId,
                            value
                        );
                        continue;
                    }

                    var propertyName = col.Name;
                    if (propertyName == null)
                    {
                        Log.Warn("Updater.ParseDOMDocument(). ColName is null. bomName '{0}' bomId: '{1}', sourceId '{2}', colId '{3}'", bomName, bomId, elementSourceId, columnId);

                        continue;
                    }

                    var propertyId = col.SourcePropertyId;

                    // Skip property with the same name
                    if (properties.ContainsKey(propertyName))
                    {
                        // Properties are keyed by name, so when two columns share a name only the
                        // first cell read is kept.
                        Log.Warn(
                            "Updater.ParseDOMDocument(). Skip duplicated property id:'{3}'. name:'{4}' value:'{5}'. bomName:'{0}'. bomId:'{1}'. rowId:'{2}'.", 
                            bomName,
                            bomId,
                            rowId,
                            propertyId,
                            propertyName,
                            value
                        );

                        continue;
                    }

                    // The column's DataType decides the property type, for example "number" gives
                    // Double; the raw cell value is stored unchanged.
                    var propertyType = GetBOMPropertyType(col?.DataType);
                    var property = new BOMProperty
                    {
                        Id = propertyId,
                        Name = propertyName,
                        Value = value,
                        Type = propertyType
                    };

                    // And add it to the list
                    properties.Add(propertyName, property);

                    Log.Debug(
                        "Updater.ParseDOMDocument(). Property added. id:'{3}'. name:'{4}' value:'{5}'. type:'{6}'. bomName:'{0}'. bomId:'{1}'. rowId:'{2}'.",
                        bomName,
                        bomId,
                        rowId,
                        propertyId,
                        propertyName,
                        value,
                        col.DataType
                    );
                }

                // A row whose cells all failed the checks adds no entry, so parsed elements never
                // carry an empty list.
                if (properties.Count == 0)
                {
                    // Don't try to add empty record
                    continue;
                }

                // Add properties to the parts list
                elementList.Add(elementSourceId, properties.Values.ToList());

                Log.Debug(
                    "Updater.ParseDOMDocument(). Property set assign to element. row:'{3}'. bomName:'{0}'. bomId:'{1}'. rowId:'{2}'. type:'{4}'",
                    bomName,
                    bomId,
                    rowId,
                    elementSourceId,
                    geoRow.Type
                );
            }
        }

        protected virtual EBOMPropertyType GetBOMPropertyType(string bomPropertyType)
        {
            // Matching is case-insensitive under the current culture. "Checkbox" or "CHECKBOX"
            // gives Boolean and "Number" gives Double. Any other text, including null, falls
            // through to String.
            if (string.Equals("Checkbox", bomPropertyType, StringComparison.CurrentCultureIgnoreCase))
            {
                return EBOMPropertyType.Boolean;
            }

            if (string.Equals("Number", bomPropertyType, StringComparison.CurrentCultureIgnoreCase))
            {
                return EBOMPropertyType.Double;
            }
          
            return EBOMPropertyType.String;
        }
    }
}
