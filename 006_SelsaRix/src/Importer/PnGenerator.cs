/*
 * Assigns part numbers to CAD entities by asking a catalog web service for the next number and
 * writing it into an entity property through an IPropertyWriter. The public entry points gather
 * the entities (a flattened hierarchy, first-level items or the root alone), drop duplicates and
 * read-only files, and ask the user to confirm. They then run GeneratePartNumbers on the
 * BackgroundWorker of a ProgressDialog. That worker reports through ChangeState, which throws once
 * cancellation is requested and posts dialog updates to the SynchronizationContext captured when
 * the progress window is shown, so the window must be shown before any ChangeState call. Results
 * travel as a Tuple whose nullable flag is true on success, false when a number could not be
 * assigned, and null when the user cancels the rename preview.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using SelsaRix.ConfigurationStore;
using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.Importer.GeneratePartNumber;
using SelsaRix.Importer.Helpers;
using SelsaRix.Importer.Model;
using SelsaRix.InternalLogger;
using SelsaRix.GarmeTia;
using SelsaRix.GarmeTia.Models.SelsaRixGraph;
using SelsaRix.GarmeTia.Models.SelsaRixPartNumber;
using SelsaRix.GarmeTia.Models.PartNumberDocument;
using SelsaRix.Serializer;
using SelsaRix.Serializer.Model;
using SelsaRix.UI;
using SelsaRix.UI.Forms;
using SelsaRix.UI.Properties;
using SelsaRix.UI.WPF.Dialogs;
using SelsaRix.UI.WPF.PNGeneration;
using ProgressDialog = SelsaRix.UI.WPF.Dialogs.ProgressDialog;
using ICADEntity = SelsaRix.Serializer.Model.ICADEntity;
using MessageBox = System.Windows.MessageBox;
using MsgButtons = System.Windows.MessageBoxButton;

namespace SelsaRix.Importer
{
    /// <summary>
    /// Per-run state lives in fields: the token source, the progress window and the captured
    /// context. Each entry point replaces these fields at the start of its run, and ChangeState,
    /// UpdateProgressDialog and GeneratePartNumbers read them from there.
    /// </summary>
    public class PnGenerator
    {
        /// <summary>
        /// Forwarded unchanged to the catalog selection dialogs; this class does not read it
        /// otherwise.
        /// </summary>
        private readonly bool _disableCatalogSelection;
        /// <summary>
        /// Native handle of the owner window; zero means it has not been resolved yet, and the
        /// ParentWindow getter fills it lazily.
        /// </summary>
        private nint _parentWindow;
        /// <summary>
        /// Recreated by every entry point before a run. GeneratePartNumbers and
        /// DoGeneratePartNumber marshal their preview and result dialogs through it, and
        /// UpdateProgressDialog writes its caption and value.
        /// </summary>
        private ProgressDialog _progressWindow;
        /// <summary>
        /// Replaced on every run; its token is copied into CancellationToken, which
        /// ThrowIfCancellationRequested checks.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Used by every Distinct and Except over entities, so two entities it calls equal get only
        /// one part number.
        /// </summary>
        private IEqualityComparer<ICADEntity> _entityComparer;

        private readonly ConfigurationModel _configuration;
        public readonly GarmeTia.SelsaRixWebService _api;
        private readonly IPropertyWriter _propertyWriter;

        /// <summary>
        /// Name of the property that receives the part number, copied from the configuration's
        /// PartNumberProperty in the constructor. It is also the property DocumentExist reads to
        /// find an entity's current part number.
        /// </summary>
        public string PART_NUMBER;

        /// <summary>
        /// Base text of the success state; DoGeneratePartNumber appends the skipped count to it.
        /// </summary>
        private string _generatePartNumberMsg = "Part Numbers successfully generated";

        /// <summary>
        /// Shared mutable progress record; ChangeState overwrites its message, progress and type on
        /// every call, and the Canceled handler reuses its current Progress.
        /// </summary>
        public State<StateType> State { get; protected set; }
        public CancellationToken CancellationToken { get; protected set; }
        public bool ShowInTaskBar { get; set; } = true;
        /// <summary>
        /// When set, DocumentExist asks it for the entity name to look up instead of reading the
        /// file name or the part number property.
        /// </summary>
        public SerializerContext Context { get; set; }
        public bool AlwaysTopMost { get; set; }
        /// <summary>
        /// Inserted into the confirmation text; any value other than "Assembly" (compared
        /// case-insensitively) drops the scope phrase about child parts and assemblies.
        /// </summary>
        public string GenerationTarget { get; set; } = "Assembly";
        /// <summary>
        /// Captured from SynchronizationContext.Current inside each progress window's Shown
        /// handler, which runs on the UI thread, so that worker-thread state changes can post UI
        /// work back to it.
        /// </summary>
        public SynchronizationContext SynchronizationContext { get; protected set; }
        /// <summary>
        /// When non-null, GeneratePartNumber builds its confirmation from this map instead of the
        /// storage name. Its keys are listed as tables and its values as property names.
        /// </summary>
        public Dictionary<string, string> OptionalMessage { get; set; }

        public UI.WindowWrapper ParentWindow
        {
            // The handle is looked up only once: a zero handle triggers a lookup of the current
            // process window, and the result is cached for later calls.
            get
            {
                if (IntPtr.Zero == _parentWindow)
                    _parentWindow = GarmeTia.Utils.GetCurrentProcessWindowHandle();

                return new UI.WindowWrapper(_parentWindow);
            }
            // Only the handle is kept; the getter wraps it in a new WindowWrapper on each read.
            set => _parentWindow = value.Handle;
        }

        public PnGenerator(ConfigurationModel configuration, IPropertyWriter writer, bool disableCatalogSelection = false)
        {
            // The web service is built from the same configuration, and PART_NUMBER is read from
            // it once here. Later changes to PartNumberProperty therefore do not reach
            // PART_NUMBER.
            _configuration = configuration;
            _propertyWriter = writer;
            _disableCatalogSelection = disableCatalogSelection;
            _api = new GarmeTia.SelsaRixWebService(_configuration);
            _entityComparer = new CADEntityComparer();
            State = new State<StateType>();
            PART_NUMBER = _configuration.PartNumberProperty;
        }

        public void SetCustomEntityComparer(IEqualityComparer<ICADEntity> comparer)
        {
            // Passing null keeps the current comparer rather than clearing it.
            _entityComparer = comparer ?? _entityComparer;
        }

        /// <summary>
        /// Resolves the target catalog from the configured catalog name and makes sure it exists
        /// with a part number setup before generating. It always writes to the configuration
        /// property storage and never overwrites existing or renamed items.
        /// </summary>
        private Tuple<bool?, PnGenerationError> DoGeneratePartNumberSimplified(List<ICADEntity> entities)
        {
            ChangeState("Getting catalogs list", 0, StateType.InProgress);
            // Two lists are fetched: every catalog, used to resolve the name, and the by-param
            // list, used only to decide whether a catalog needs patching.
            var allCatalogs = _api.GetCatalogList(false);
            var byParamCatalogs = _api.GetCatalogListByParam(true);

            ChangeState("Getting catalogs list by param", 5, StateType.InProgress);

            var catalogName = _configuration.SelsaRixCatalog.Name;
            var selectedCatalogId = _configuration.SelsaRixCatalog.Value;
            // A missing configured name falls back to the default catalog name from
            // ConfigurationHelper.
            var selectedCatalogName = catalogName ?? ConfigurationHelper.GetDefaultCatalogName(_configuration);
            // Name matching is case-insensitive; no match leaves defaultCatalog null.
            var defaultCatalog = allCatalogs.FirstOrDefault(c => string.Equals(c.Name, selectedCatalogName, StringComparison.InvariantCultureIgnoreCase));
            // The assignments inside the arguments overwrite both locals. With no match, the pair
            // holds the default name and a null id, which CreateOrPatchCatalogWithPnSetup then
            // receives.
            var catalogData = new NameValuePair<string>(
                selectedCatalogName = defaultCatalog?.Name ?? ConfigurationHelper.GetDefaultCatalogName(_configuration),
                selectedCatalogId = defaultCatalog?.Id
            );

            // Only a catalog already in the by-param list skips patching; the check is by name
            // only and does not compare its setup.
            var isCatalogAlreadyForByParamCatalog = byParamCatalogs.Exists(c => string.Equals(c.Name, selectedCatalogName, StringComparison.InvariantCultureIgnoreCase));

            if (isCatalogAlreadyForByParamCatalog == false)
            {
                ChangeState("Patching catalog", 10, StateType.InProgress);
                var prefix = ConfigurationHelper.GetPartNumberPrefix(_configuration);
                var pnSetup = GarmeTia.Utils.GetPartNumberSetup(prefix, selectedCatalogName);
                // The returned pair replaces the local one, so the id the service returns is the
                // one stored in the configuration and used for generation.
                catalogData = _api.CreateOrPatchCatalogWithPnSetup(catalogData, pnSetup);
            }

            // Writing the resolved pair back into the configuration makes the next run start from
            // this catalog.
            _configuration.SelsaRixCatalog = catalogData;
            return GeneratePartNumbers(entities, catalogData.Value, catalogData.Name, PartNumberStorage.PartNumberConfigProperty, false, false);
        }

        /// <summary>
        /// Resolves the catalog from the configured name like the simplified path, but decides
        /// whether to patch by checking the catalog's settings against the requested pattern. It
        /// writes to the storage the caller chooses.
        /// </summary>
        private Tuple<bool?, PnGenerationError> GeneratePartNumbersAdvancedContext(List<ICADEntity> entities, PartNumberStorage storage, PartNumberPattern partNumberPattern)
        {
            ChangeState("Getting catalogs list", 0, StateType.InProgress);
            var allCatalogs = _api.GetCatalogList(false);
            // The by-param result is not used here; only the call is made.
            _api.GetCatalogListByParam(true);

            ChangeState("Getting catalogs list by param", 5, StateType.InProgress);

            var catalogName = _configuration.SelsaRixCatalog.Name;
            var selectedCatalogName = catalogName ?? ConfigurationHelper.GetDefaultCatalogName(_configuration);
            var defaultCatalog = allCatalogs.FirstOrDefault(c => string.Equals(c.Name, selectedCatalogName, StringComparison.InvariantCultureIgnoreCase));
            catalogName = defaultCatalog?.Name ?? ConfigurationHelper.GetDefaultCatalogName(_configuration);
            var catalogId = defaultCatalog?.Id;

            var shouldPatchCatalog = false;
            // The inventory document is fetched only when a matching catalog id exists. If that
            // fetch returns null, shouldPatchCatalog stays false and the catalog is used as is.
            if (!string.IsNullOrEmpty(catalogId))
            {
                var catalog = _api.GetInventoryDocument(catalogId, false);
                if (catalog != null)
                {
                    // A patch is needed if auto part numbers or unique part numbers are off, or if
                    // the stored pattern differs from partNumberPattern. For example, a catalog
                    // with both flags on and an equal pattern is left unchanged.
                    shouldPatchCatalog = !catalog.AutoPartNumbers || !catalog.UniquePartNumbers
                        || !GarmeTia.Utils.PartNumberPatternAreEqual(GarmeTia.Utils.GetPartNumberPatternFromObject(catalog.PartNumberPattern), partNumberPattern);
                }
            }

            // No id means no catalog matched the name, so the catalog has to be created through
            // the patch call.
            if (string.IsNullOrEmpty(catalogId))
            {
                shouldPatchCatalog = true;
            }

            var catalogData = new NameValuePair<string>(catalogName, catalogId);

            // The "Patching catalog" step is reported even when no patch follows, so progress
            // always passes 10 at this point.
            ChangeState("Patching catalog", 10, StateType.InProgress);
            if (shouldPatchCatalog)
            {
                // Unlike the simplified path, this setup is built from the catalog name and the
                // requested pattern rather than the configured prefix.
                var pnSetup = GarmeTia.Utils.GetPartNumberSetup(catalogName, partNumberPattern);
                catalogData = _api.CreateOrPatchCatalogWithPnSetup(catalogData, pnSetup);
            }

            _configuration.SelsaRixCatalog = catalogData;
            return GeneratePartNumbers(entities, catalogData.Value, catalogData.Name, storage, false, false);
        }

        /// <summary>
        /// Runs a full-hierarchy generation without a catalog selection dialog and returns a
        /// success flag and an error text for the caller to display. When the user stops at the
        /// read-only warning, it returns true with an empty text.
        /// </summary>
        public Tuple<bool,string> GeneratePartNumberSimplified(ICADEntity root, bool advancedModeContext = false, PartNumberStorage storage = PartNumberStorage.PartNumberConfigProperty, PartNumberPattern pnFormat = null)
        {
            var entities = Helpers.Utils.GetFlatHierarchy(root);
            // Duplicates are removed before the read-only filter so the warning compares unique
            // counts. IsReadOnly is false for a path that does not exist, so only existing
            // read-only files are dropped.
            var distinctEntities = entities.Distinct(_entityComparer).ToList();
            var validEntities = distinctEntities.Where(f => !IsReadOnly(f)).ToList();
           
            if (validEntities.Count < distinctEntities.Count )
            {
                if (!UIHelper.ShowYesNoDialog(null, "Some part numbers will not be assigned because you do not have write access to all the selected files or some files are missing.\nDo you wish to continue:?"))
                {
                    Log.Info($"{nameof(PnGenerator)}.{nameof(GeneratePartNumber)}(). User canceled generation of part numbers as not all items had write access.");
                    return new Tuple<bool, string>(true, String.Empty);
                }
            }

            _cancellationTokenSource = new CancellationTokenSource();
            CancellationToken = _cancellationTokenSource.Token;

            _progressWindow = new ProgressDialog();
            _progressWindow.SetMaxProgressQuantity(100);
            _progressWindow.SetCaptionText("Initialization");
            _progressWindow.SetCurrentProgressValue(0);
            _progressWindow.ShowCancelButton();
            _progressWindow.SetProgressBarMode(true);

            // These defaults are what the method returns if the worker throws before assigning a
            // result: false with an empty error.
            var pnGenerationResult = new Tuple<bool?, PnGenerationError>(false, new PnGenerationError()); 
            var errorMessage = "";
            _progressWindow.BackgroundWorker.DoWork += (s, e) =>
            {
                try
                {
                    // For the NX configuration the whole generation is passed through the progress
                    // window's Invoke instead of running directly on the worker thread. The
                    // advanced context path is not used there.
                    if (_configuration is ConfigurationModelNX)
                    {
                        _progressWindow.Invoke((MethodInvoker)(()=> 
                        {
                            pnGenerationResult = DoGeneratePartNumberSimplified(validEntities);
                        }));
                    }
                    else
                    {
                        if (advancedModeContext)
                        {
                            pnGenerationResult = GeneratePartNumbersAdvancedContext(validEntities, storage, pnFormat);
                        }
                        else
                        {
                            pnGenerationResult = DoGeneratePartNumberSimplified(validEntities);
                        }
                    }
                    
                    // An error text is built only when the flag is false. A null flag (rename
                    // preview canceled) leaves the text empty, and the return turns null into
                    // false.
                    if (pnGenerationResult.Item1.HasValue)
                    {
                        if (pnGenerationResult.Item1.Value == false)
                        {
                            errorMessage = $"Part Number Range has been exceeded in catalog: {pnGenerationResult.Item2.CatalogName}.\nContact your SelsaRix Administrator.";
                        }
                    }
                }
                catch (OperationCanceledException ex)
                {
                    // Cancellation is reported to the caller as true with no error text, the same
                    // as a user stopping at the warning.
                    pnGenerationResult = new Tuple<bool?, PnGenerationError>(true, new PnGenerationError()); 
                    Log.Warn($"{nameof(PnGenerator)}.{nameof(GeneratePartNumber)}(). Part Numbers generation has been canceled.");
                }
                catch (AccessViolationException ex)
                {
                    // The entity named in the text is the root, not the entity that was being
                    // processed.
                    errorMessage = $"{nameof(PnGenerator)}.{nameof(GeneratePartNumber)}(). Failed to extract properties from '{root.Name}'. Please rebuild the document and retry to generate part number.";
                    Log.Error(errorMessage);
                }
                catch (Exception ex)
                {
                    errorMessage = ($"{nameof(PnGenerator)}.{nameof(GeneratePartNumber)}(). Part Numbers generation has failed with message '{ex.Message}'.");
                    Log.Error(errorMessage);
                }
            };

            // Closing the window ends the modal ShowDialog below, so the method returns only after
            // the worker finishes.
            _progressWindow.BackgroundWorker.RunWorkerCompleted += (s, e) => { _progressWindow.Close(); };
            _progressWindow.Shown += (s, e) =>
            {
                // The context must be captured before the worker starts, because the first
                // ChangeState in the worker posts to it.
                SynchronizationContext = SynchronizationContext.Current;
                _progressWindow.BackgroundWorker.RunWorkerAsync();
            };
            _progressWindow.Canceled += (s, e) =>
            {
                // The token is cancelled first; the Canceled state type is exempt from the
                // cancellation check, so this ChangeState does not throw, and the worker throws at
                // its next progress report.
                _cancellationTokenSource.Cancel();
                ChangeState("Canceling", State.Progress, StateType.Canceled);
            };
            _progressWindow.ShowDialog();
            var interopHelper = new System.Windows.Interop.WindowInteropHelper(_progressWindow);
            interopHelper.Owner = ParentWindow.Handle;

            // A null flag, which means the rename preview was canceled, is returned as false.
            return new Tuple<bool, string>(pnGenerationResult.Item1 ?? false, errorMessage);
        }
        /// <summary>
        /// Runs generation from the WPF view model, which is either supplied by the caller or
        /// created and shown here. When a view model is supplied, no window is shown and the
        /// per-item result dialog is suppressed. Returns false only when the user backs out before
        /// the run starts; once the progress dialog closes it returns true whatever the outcome.
        /// </summary>
        public bool GeneratePartNumberSW(ICADEntity root, List<PartNumberStorage> storages, bool includeRoot = true, PNGeneratorViewModel pnGenerationVM = null, List<ICADEntity> selectedEntities = null)
        {
            // The message callback lets the view model show, for each storage choice, the note
            // GetOverwritePartNumberIfExistMessage builds for the root.
            var model = pnGenerationVM ?? new PNGeneratorViewModel(_configuration, _api, GetDefaultCatalog(root), storages, root.Type == CADEntityType.Assembly
                , PART_NUMBER, root.Name, (storage) => GetOverwritePartNumberIfExistMessage(root, storage), _disableCatalogSelection, true);

            if (pnGenerationVM == null)
            {
                if (new PNGeneratorWindow(ParentWindow.Handle, model).ShowDialog() != true)
                {
                    return false;
                }
            }

            var catalogId = model.SelectedCatalog.Value;
            var catalogName = model.SelectedCatalog.Name;
            var getPNForAssyStructure = model.GetPNForAssyStructure;
            var recurseAllAssemblies = model.RecurseIntoAssyStructure;
            var createNewItems = model.CreateNewItems;
            var overwriteRenamedFiles = model.OverwriteRenamedFiles;

            // The chosen storage and catalog are written into the configuration;
            // DoGeneratePartNumber later reads PartNumberStorage back from it through
            // StringToStorage.
            _configuration.PartNumberStorage = model.SelectedStorage.GetDisplayName();
            _configuration.SelectedCatalog = catalogName;

            var processedItems = new List<PNGenerationResultDialog.GridItem>();

            // Without the assembly structure option only the root is processed.
            var selection = new List<ICADEntity>() { root };
            if (getPNForAssyStructure)
            {
                selection = recurseAllAssemblies
                    ? Helpers.Utils.GetFlatHierarchy(root, includeRoot)
                    : Helpers.Utils.GetFirstLevelItems(root, includeRoot);
            }

            //we need to use selectedEntities - selected in grid - are actual entities to be renamed. Selection could be already overridden by user for not valid files
            if (selectedEntities != null && selectedEntities.Count > 0)
            {
                // A non-empty selectedEntities list replaces the computed selection entirely,
                // including its root handling.
                selection = selectedEntities;
            }
            var distinctEntities = selection.Distinct(_entityComparer).ToList();
            var validEntities = distinctEntities.Where(f => !IsReadOnly(f)).ToList();

            if (validEntities.Count < distinctEntities.Count)
            {
                if (!UI.UIHelper.ShowYesNoDialog(ParentWindow,
                        "Some part numbers will not be assigned because you do not have write access to all the selected files or some files are missing.\n\nDo you wish to continue?"))
                {
                    Log.Info($"{nameof(PnGenerator)}.{nameof(GeneratePartNumber)}(). User canceled generation of part numbers as not all items had write access.");
                    return false;
                }
            }

            // Except removes duplicates, so each skipped file gets one row even if it appears
            // several times in the selection.
            var invalidEntities = selection.Except(validEntities, _entityComparer).ToList();
            if (invalidEntities.Count > 0)
            {
                foreach (var entity in invalidEntities)
                {
                    // Rows for read-only files are added before the run, so they appear in the
                    // result grid next to the generated ones.
                    processedItems?.Add(new PNGenerationResultDialog.GridItem() { FileName = Path.GetFileName(entity.FilePath), AssignedPartNumber = "-", Catalog = new NameValuePair<string>(), IsAssigned = false, Result = PNGenerationResultDialog.Status.SkippedReadonly });
                }
            }

            if (_configuration.UseCategories)
            {
                // The category check runs on the whole selection, read-only items included, and
                // stops the run when a mapped catalog is missing.
                if (!CanGeneratePartNumberWithCategories(selection))
                {
                    return false;
                }
            }

            _cancellationTokenSource = new CancellationTokenSource();
            CancellationToken = _cancellationTokenSource.Token;

            _progressWindow = new ProgressDialog();
            _progressWindow.SetMaxProgressQuantity(100);
            _progressWindow.SetCaptionText("Initialization");
            _progressWindow.SetCurrentProgressValue(0);
            _progressWindow.ShowCancelButton();
            _progressWindow.SetProgressBarMode(true);

            _progressWindow.BackgroundWorker.DoWork += (s, e) =>
            {
                // The result dialog is shown only when this method built the view model itself.
                bool generateProperty = pnGenerationVM == null;
                // createNewItems is passed as the flag that reprocesses entities already found in
                // a catalog.
                DoGeneratePartNumber(root, validEntities, catalogId, catalogName,  createNewItems, overwriteRenamedFiles, processedItems: processedItems, shouldShowResultDialog: generateProperty);

            };
            _progressWindow.BackgroundWorker.RunWorkerCompleted += (s, e) => { _progressWindow.Close(); };
            _progressWindow.Shown += (s, e) =>
            {
                SynchronizationContext = SynchronizationContext.Current;
                _progressWindow.BackgroundWorker.RunWorkerAsync();
            };
            _progressWindow.Canceled += (s, e) =>
            {
                _cancellationTokenSource.Cancel();
                ChangeState("Canceling", State.Progress, StateType.Canceled);
            };
            
            // The owner is set before ShowDialog, so the progress window opens owned by the host
            // window.
            var interopHelper = new System.Windows.Interop.WindowInteropHelper(_progressWindow);
            interopHelper.Owner = ParentWindow.Handle;
            _progressWindow.ShowDialog();
            return true;
        }

        /// <summary>
        /// Runs generation from the WinForms form. With the assembly structure option it processes
        /// many entities on a progress dialog; otherwise it assigns one number to the root
        /// synchronously with its own prompts. It returns false when the user cancels before work
        /// starts and true in every other case, including a declined final confirmation.
        /// </summary>
        public bool GeneratePartNumber(ICADEntity root, List<PartNumberStorage> storages, bool includeRoot = true)
        {
            var form = new GeneratePartNumberForm(_configuration, _api, GetDefaultCatalog(root), storages, root.Type == CADEntityType.Assembly
                , PART_NUMBER, _disableCatalogSelection);
            // A form whose result is already Abort before it is shown is not displayed at all.
            if (form.DialogResult == DialogResult.Abort)
            {
                Log.Warn($"{nameof(PnGenerator)}.{nameof(GeneratePartNumber)}(). Failed to open the window as dialog result was set to abort.");
                return false;
            }

            form.TopMost = AlwaysTopMost;
            form.ShowInTaskbar = ShowInTaskBar;
            // When hidden from the taskbar, the form is centered and forced on top once shown so
            // it cannot end up behind the host window.
            if (ShowInTaskBar == false)
            {
                form.StartPosition = FormStartPosition.CenterScreen;
                form.Shown += (sender, args) =>
                {
                    if (sender is Form frm)
                    {
                        frm.TopMost = true;
                        frm.BringToFront();
                    }
                };
            }
            
            if (form.ShowDialog() == DialogResult.Cancel)
                return false;

            // Logging is initialised only after the user accepts the form, from the configured app
            // data folder and log level.
            InitLogger();

            var catalogId = form.SelectedCatalogId;
            var catalogName = form.SelectedCatalogName;

            var recurseAllAssemblies = form.RecurseIntoAssyStructure;
            var createNewItems = form.CreateNewItems;
            var overwriteRenamedFiles = form.OverwriteRenamedFiles;

            if (form.GetPNForAssyStructure)
            {
                // The OptionalMessage form lists tables and properties; the other form names the
                // storage and the recursion scope.
                var message = OptionalMessage == null
                    ? GetPNsGenerationConfirmationMsg(catalogName, _configuration.PartNumberStorage, recurseAllAssemblies, PART_NUMBER)
                    : GetPNsGenerationConfirmationMsg(catalogName, OptionalMessage);

                if (!UI.UIHelper.ShowYesNoDialog(null, message))
                {
                    Log.Info($"{nameof(PnGenerator)}.{nameof(GeneratePartNumber)}(). User canceled generation of part numbers.");
                    return false;
                }

                var selection = recurseAllAssemblies
                    ? Helpers.Utils.GetFlatHierarchy(root, includeRoot)
                    : Helpers.Utils.GetFirstLevelItems(root, includeRoot);

                var distinctEntities = selection.Distinct(_entityComparer).ToList();
                var validEntities = distinctEntities.Where(f => !IsReadOnly(f)).ToList();

                if (validEntities.Count < distinctEntities.Count)
                {
                    if (!UI.UIHelper.ShowYesNoDialog(null,
                            "Some part numbers will not be assigned because you do not have write access to all the selected files or some files are missing.\nDo you wish to continue?"))
                    {
                        Log.Info($"{nameof(PnGenerator)}.{nameof(GeneratePartNumber)}(). User canceled generation of part numbers as not all items had write access.");
                        return false;
                    }
                }

                if (_configuration.UseCategories)
                {
                    // The read-only filter is ignored for this check; the whole selection is
                    // examined.
                    if (!CanGeneratePartNumberWithCategories(selection))
                    {
                        return false;
                    }
                }

                _cancellationTokenSource = new CancellationTokenSource();
                CancellationToken = _cancellationTokenSource.Token;

                _progressWindow = new ProgressDialog();
                _progressWindow.SetMaxProgressQuantity(100);
                _progressWindow.SetCaptionText("Initialization");
                _progressWindow.SetCurrentProgressValue(0);
                _progressWindow.ShowCancelButton();
                _progressWindow.SetProgressBarMode(true);

                _progressWindow.BackgroundWorker.DoWork += (s, e) =>
                {
                    // As in the simplified path, the NX configuration runs the generation through
                    // the progress window's Invoke; the early return prevents running it a second
                    // time directly.
                    if (_configuration is ConfigurationModelNX)
                    {
                        _progressWindow.Invoke((MethodInvoker)(()=>
                        {
                            DoGeneratePartNumber(root, validEntities, catalogId, catalogName, createNewItems, overwriteRenamedFiles);
                        }));
                        return;
                    }
                    DoGeneratePartNumber(root, validEntities, catalogId, catalogName, createNewItems, overwriteRenamedFiles);
                };
                _progressWindow.BackgroundWorker.RunWorkerCompleted += (s, e) => { _progressWindow.Close(); };
                _progressWindow.Shown += (s, e) =>
                {
                    SynchronizationContext = SynchronizationContext.Current;
                    _progressWindow.BackgroundWorker.RunWorkerAsync();
                };
                _progressWindow.Canceled += (s, e) =>
                {
                    _cancellationTokenSource.Cancel();
                    ChangeState("Canceling", State.Progress, StateType.Canceled);
                };
                _progressWindow.ShowDialog();
                var interopHelper = new System.Windows.Interop.WindowInteropHelper(_progressWindow);
                interopHelper.Owner = ParentWindow.Handle;
            }
            else
            {
                // The single-root path rejects a read-only root outright instead of asking whether
                // to continue.
                if (IsReadOnly(root))
                {
                    UI.UIHelper.ShowErrorMessage($@"You do not have write access to the selected {_configuration.GetSourceProductName()} file. SelsaRix cannot save a property unless you have write access. Operation canceled.", "", shouldUseMarkdown: false, showInTaskBar: ShowInTaskBar);
                    Log.Warn($"{nameof(PnGenerator)}.{nameof(GeneratePartNumber)}(). Failed to perform part number generation as root is readonly");
                    return false;
                }

                // Null or empty means the user declined a prompt or no number could be obtained;
                // only a real number leads to the success message.
                var retVal = GeneratePartNumber(root, catalogId, StringToStorage(_configuration.PartNumberStorage));
                if (!string.IsNullOrEmpty(retVal))
                {
                    DisplaySuccessMessage(catalogName, catalogId, _configuration.PartNumberStorage, retVal);
                }
            }
            return true;
        }
        /// <summary>
        /// Runs GeneratePartNumbers on the worker thread and turns its result into a final state or
        /// message. The SolidWorks add-in shows a per-item grid instead of a success or failure
        /// message, and every exception is caught here, so the BackgroundWorker always completes
        /// and closes the window.
        /// </summary>
        private void DoGeneratePartNumber(ICADEntity root, List<ICADEntity> validEntities, string catalogId, string catalogName, bool createNewItems, bool overwriteRenamedFiles, List<PNGenerationResultDialog.GridItem> processedItems = null, bool shouldShowResultDialog = true)
        {
            try
            {
                // The storage comes from the configuration string, so it must match one of the
                // storage display names.
                var retVal = GeneratePartNumbers(validEntities, catalogId, catalogName, StringToStorage(_configuration.PartNumberStorage), createNewItems, overwriteRenamedFiles, processedItems);
                // for cancel
                if (retVal.Item1.HasValue == false)
                {
                    return;
                }
                if (_configuration is ConfigurationModelSolidWorksAddIn)
                {
                    if(shouldShowResultDialog)
                    {
                        // The grid dialog is shown through the progress window's Invoke, so it
                        // runs on that window's thread and is owned by it.
                        _progressWindow.Invoke(new Func<bool?>(() => new PNGenerationResultDialog(_progressWindow, processedItems, _configuration.UrlApi, StringToStorage(_configuration.PartNumberStorage)).ShowDialog()));
                    }
                    // For the add-in, Success is set even when the flag is false, since each
                    // item's outcome is already in the grid, and ShowSuccessDialog shows nothing
                    // for this configuration.
                    ChangeState(string.Empty, 100, StateType.Success);
                    return;
                }

                if (retVal.Item1.Value) //Successful PN generation 
                {
                    var message = _generatePartNumberMsg;
                    // Example: 3 skipped entities add a blank line and "3 were skipped because
                    // they already exist on selsarix" to the base message.
                    if (retVal.Item2.SkippedEntitiesCount > 0)
                    {
                        message += $"\n\n{retVal.Item2.SkippedEntitiesCount} were skipped because they already exist on selsarix";
                    }

                    ChangeState(message, 100, StateType.Success);
                }
                else //Failed PN generation, because PN range was exceeded
                {
                    // The Failed state routes this text to ShowErrorDialog through StateChanged.
                    ChangeState($"Part Number Range has been exceeded in catalog: {retVal.Item2.CatalogName}.\nContact your SelsaRix Administrator.", 100, StateType.Failed);
                }
            }
            catch (OperationCanceledException ex)
            {
                // Cancellation, including the one thrown by ChangeState at the final step, is only
                // logged.
                Log.Warn($"{nameof(PnGenerator)}.{nameof(GeneratePartNumber)}(). Part Numbers generation has been canceled.");
            }
            catch (AccessViolationException)
            {
                var links = new List<Tuple<string, string>>()
                {
                    new ("support@pnservice.example", "mailto:support@pnservice.example"),
                };
                // The message names the root even when another entity failed.
                UI.UIHelper.ShowErrorMessage($"Failed to extract properties from '{root.Name}'. Please rebuild the document and retry to generate part number.\n\nIf issue persists, please contact SelsaRix support.", 
                    "Part Number generation failed.", links, shouldUseMarkdown: false, showInTaskBar: ShowInTaskBar);
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(PnGenerator)}.{nameof(GeneratePartNumber)}(). Part Numbers generation has failed with message '{ex.Message}'.");
                UI.UIHelper.ShowErrorMessage($"Failed to generate part numbers for '{root.Name}'.\n\n{ex.Message}.", 
                    "Part Number generation failed.", shouldUseMarkdown: false, showInTaskBar: ShowInTaskBar);
            }
        }
        /// <summary>
        /// Returns false, after listing each mapped catalog that is missing from the by-param
        /// catalog list, when some entity's category maps to such a catalog. Returns true when
        /// every mapped catalog exists, when no mapping is used, or when any step throws.
        /// </summary>
        private bool CanGeneratePartNumberWithCategories(List<ICADEntity> entities)
        {
            // check if catalog for category exist
            try
            {
                var allCatalogs = _api.GetCatalogListByParam(true);

                // get all distinct used categories
                var categoryCatalogsToUse = GetUsedCategoryMappings(entities);

                var catalogCatalogsToCreate = new List<CatalogInfoModel>();
                foreach (var item in categoryCatalogsToUse)
                {
                    // Catalog names are compared with the default ordinal, case-sensitive
                    // comparison here, unlike the case-insensitive lookups elsewhere in this
                    // class.
                    var catalog = allCatalogs.FirstOrDefault(c => string.Equals(c.Name, item.CatalogName));
                    if (catalog == null)
                    {
                        catalogCatalogsToCreate.Add(item);
                    }
                }

                if (catalogCatalogsToCreate.Count == 0)
                {
                    return true;
                }

                var lines = new List<Tuple<string, string, string>>();
                // Each missing catalog adds two lines, a catalog line with a link to it and a
                // category line without a link. A mapping used by several entities is listed once
                // per entity.
                foreach (var cat in catalogCatalogsToCreate)
                {
                    var categoryUrl = GarmeTia.Utils.PrepareBOMDocumentLink(GarmeTia.Utils.GetAppUrlByApiUrl(_configuration.UrlApi), cat.CatalogId, EBOMType.Inventory);
                    lines.Add(new Tuple<string, string, string>(cat.CatalogName, categoryUrl, "Catalog: "));
                    lines.Add(new Tuple<string, string, string>(cat.CategoryPropertyValue, string.Empty, "Category: "));
                }
                
                UI.UIHelper.ShowMessage(null, Resources.msg_PnGenProcessingStop, Resources.msg_PnGenProcessingStopCaption, UI.EMessageBoxIcon.Warning, lines, null, null, false);
                return false;
            }
            catch (Exception ex)
            {
                // An exception is only logged at Info and generation goes ahead as if all catalogs
                // existed.
                Log.Info($"{nameof(PnGenerator)}.{nameof(CanGeneratePartNumberWithCategories)}(). Message '{ex.Message}'");
            }

            return true;
        }
        /// <summary>
        /// Collects one CatalogInfoModel per entity whose category property holds a non-empty
        /// string that matches a mapping entry; duplicates are kept. Mapping entries are read
        /// positionally: index 0 is the category value, 1 the catalog id and 2 the catalog name.
        /// </summary>
        private List<CatalogInfoModel> GetUsedCategoryMappings(List<ICADEntity> entities)
        {
            var usedMappings = new List<CatalogInfoModel>();
            foreach (var entity in entities)
            {
                // The property name is matched case-insensitively; a value that is not a string is
                // ignored.
                var categoryProperty = entity.Properties.FirstOrDefault(p => string.Equals(_configuration.CategoryProperty, p.Name, StringComparison.InvariantCultureIgnoreCase));
                if (categoryProperty != null)
                {
                    if (categoryProperty.Value is string propertyValue)
                    {
                        if (!string.IsNullOrEmpty(propertyValue))
                        {
                            // A null mapping list yields null here, so the entity adds nothing.
                            var cat = _configuration.PropertyCatalogMapping?.FirstOrDefault(p => string.Equals(p[0], propertyValue, StringComparison.InvariantCultureIgnoreCase));
                            if (cat != null)
                            {
                                var catalog = new CatalogInfoModel(cat[2], cat[1], cat[0]);
                                usedMappings.Add(catalog);
                            }
                        }
                    }
                }
            }
            return usedMappings;
        }

        /// <summary>
        /// Positional mapping entry turned into named fields for the missing-catalog message.
        /// </summary>
        private class CatalogInfoModel
        {
            public string CatalogName { get; set; }
            public string CatalogId { get; set; }
            public string CategoryPropertyValue { get; set; }

            public CatalogInfoModel(String catalogName, string catalogId, string categoryPropertyValue)
            {
                CatalogName = catalogName;
                CatalogId = catalogId;
                CategoryPropertyValue = categoryPropertyValue;
            }
        }
        /// <summary>
        /// Details of a failed run. GeneratePartNumbers fills the catalog, entity and storage on
        /// failure and only SkippedEntitiesCount on success.
        /// </summary>
        private class PnGenerationError
        {
            public string CatalogName { get; set; }
            public string CatalogId { get; set; }
            public ICADEntity Entity { get; set; }
            public PartNumberStorage Storage { get; set; }
            public string PartNumberValue { get; set; }
            public int SkippedEntitiesCount { get; set; }
        }

        /// <summary>
        /// False when the file does not exist, so missing files count as writable and stay in the
        /// valid lists.
        /// </summary>
        private bool IsReadOnly(ICADEntity entity)
        {
            var filePath = entity.FilePath;
            if (!File.Exists(filePath))
                return false;
            var fileInfo = new FileInfo(filePath);
            return ((fileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly);
        }
        /// <summary>
        /// Unlike IsReadOnly, a missing file counts as invalid here.
        /// </summary>
        private bool IsFileValid(ICADEntity entity)
        {
            var filePath = entity.FilePath;
            if (!File.Exists(filePath))
                return false;
            var fileInfo = new FileInfo(filePath);
            if ((fileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                return false;
            return true;
        }
        /// <summary>
        /// Finds the catalog preselected in the dialogs from the entity's category property when
        /// categories are enabled; otherwise, or when the value is empty or unmapped, returns null.
        /// </summary>
        private string GetDefaultCatalog(ICADEntity entity)
        {
            string retVal = null;
            if (_configuration.UseCategories)
            {
                // The configuration-specific property is tried first; if it is absent, the custom
                // property without a configuration is read into the same variable.
                if (!_propertyWriter.PropertyExist(entity, _configuration.CategoryProperty, entity.ConfigurationName,
                        out var value))
                {
                    _propertyWriter.PropertyExist(entity, _configuration.CategoryProperty, string.Empty,
                        out value);
                }

                if (!string.IsNullOrEmpty(value))
                {
                    // Last() takes the final element of the entry; for a three-element entry that
                    // is index 2, the position read as the catalog name elsewhere in this class.
                    // The category comparison here is case-sensitive.
                    retVal = _configuration.PropertyCatalogMapping?.FirstOrDefault(p => p[0].Equals(value))?.Last();
                }
            }
            return retVal;
        }
        /// <summary>
        /// Writes the value under the PART_NUMBER property in the chosen storage. A failed write is
        /// only logged to the part number report, so callers still treat the entity as assigned.
        /// </summary>
        private void StorePartNumber(ICADEntity entity, string propName, string partNumberValue, PartNumberStorage storage)
        {
            if (!_propertyWriter.WriteProperty(entity, PART_NUMBER, partNumberValue, storage))
            {
                Log.InfoPartNumberReport($@"Failed to store {partNumberValue} into {PART_NUMBER} property");
            }
        }
        /// <summary>
        /// Returns null when the service returns nothing. Otherwise the number's text is returned
        /// unchecked, including the "-1" value that callers treat as range exceeded.
        /// </summary>
        private string CreateAndGetNextPartNumber(ICADEntity entity, string catalogId)
        {
            var pn = _api.CreateAndGetNextPartNumber(catalogId);

            if (pn == null)
            {
                Log.Error($"{nameof(PnGenerator)}.GetNextPartNumber(). Failed to get next part number from {catalogId} for part {entity.Name}");
                return null;
            }

            return pn.PartNumber;
        }

        /// <summary>
        /// Only the first catalog id is checked. True when that catalog holds a geometrical part
        /// number whose SourceId equals the entity's, compared case-insensitively, so false marks
        /// an entity whose part number exists but under another source, which GeneratePartNumbers
        /// treats as renamed.
        /// </summary>
        private bool DocumentWithSourceIdExist(ICADEntity entity, List<string> catalogIds)
        {
            var catalogId = catalogIds.FirstOrDefault();
            var catalog = _api.GetInventoryDocument(catalogId);
            var doc = catalog?.GeometricalPartNumbers?.FirstOrDefault(f => string.Equals(f.SourceId, entity.SourceId, StringComparison.InvariantCultureIgnoreCase));
            return doc != null;
        }

        /// <summary>
        /// Decides whether the entity's part number already exists in any catalog and returns,
        /// through out parameters, the (name, items id) pairs of those catalogs and the part number
        /// that was looked up.
        /// </summary>
        private bool DocumentExist(ICADEntity entity, out List<Tuple<string, string>> existingCatalogs, out string entityPartNumber)
        {
            existingCatalogs = new List<Tuple<string, string>>();

            // Default lookup key: the entity name without its extension, used when neither of the
            // sources below supplies one.
            var entityPathFileName = Path.GetFileNameWithoutExtension(entity.Name);

            //get part number from context if available - supports renaming on release
            if (Context == null)
            {
                // The property name must match PART_NUMBER exactly; an empty or non-string value
                // keeps the file name as the key.
                var propertyPartNumber = entity.Properties.FirstOrDefault(p => p.Name.Equals(PART_NUMBER));
                if (propertyPartNumber != null && propertyPartNumber.Value is string part)
                {
                    if (!string.IsNullOrEmpty(part))
                    {
                        entityPathFileName = part;
                    }
                }
            }
            else
            {
                // With a context set, its name always wins, even over a stored part number.
                entityPathFileName = Context.GetName(entity);
            }

            entityPartNumber = entityPathFileName;
            var catalogs = _api.GetCatalogListByPartNumber(entityPathFileName);
            existingCatalogs = catalogs.Select(s => new Tuple<string, string>(s.Name, s.ItemsId)).ToList();
            return catalogs.Count > 0;
        }

        /// <summary>
        /// Maps the entity's category value to a (catalog id, catalog name) pair. Null means
        /// categories cannot decide, and GeneratePartNumbers then falls back to the selected
        /// catalog.
        /// </summary>
        private Tuple<string, string> GetCatalogIdNamePair(ICADEntity entity)
        {
            if (string.IsNullOrEmpty(_configuration.CategoryProperty))
            {
                return null;
            }
            // use property to get category name 
            var categoryProperty = entity.Properties.FirstOrDefault(p => p.Name.Equals(_configuration.CategoryProperty));
            if (categoryProperty == null)
            {
                return null;
            }

            var propertyValue = categoryProperty.Value as string;
            if (string.IsNullOrWhiteSpace(propertyValue))
            {
                return null;
            }

            if (_configuration.PropertyCatalogMapping == null)
            {
                return null;
            }

            var mapping = _configuration.PropertyCatalogMapping.FirstOrDefault(p => p[0].Equals(propertyValue, StringComparison.InvariantCultureIgnoreCase));
            if (mapping != null)
            {
                return new Tuple<string, string>(mapping[1], mapping[2]);
            }

            return null;
        }

        /// <summary>
        /// Generates part numbers in two passes. The first pass sorts entities into new,
        /// overwritten, renamed candidates and skipped; the second requests and stores a number for
        /// each entity kept. It returns at the first entity that fails, so later entities keep
        /// their old values. Progress runs from 15 to at most 55 in the first pass and then up to
        /// at most 95.
        /// </summary>
        private Tuple<bool?, PnGenerationError> GeneratePartNumbers(List<ICADEntity> entities, string catalogId, string catalogName
            , PartNumberStorage storage, bool overwriteExistingItems, bool overwriteRenamedFiles, List<PNGenerationResultDialog.GridItem> processedItems = null)
        {
            ChangeState("Starting part number generation", 12, StateType.InProgress);
            var noneOfPNRangesWasExceeded = true;

            ChangeState("Resolving document structure", 15, StateType.InProgress);
            double currProgress = 15;

            // Example: 4 entities give a step of 10, so the first pass reports 25, 35, 45 and 55.
            // With no entities the loop never runs, so the step is not used.
            var progressStep = 40 / (double)entities.Count;

            var skippedEntitiesCount = 0;
            var itemIndex = 1;
            var itemsCount = entities.Count;

            var renamedSelsaRixItems = new List<Tuple<ICADEntity, string>>();
            var entitiesToProcess = new List<ICADEntity>();
            //count all existing parts to decide if we should skip item
            foreach (var entity in entities)
            {
                currProgress += progressStep;
                // Each report can throw OperationCanceledException, which is how a cancel stops
                // the loop.
                ChangeState($"Processing item {itemIndex} of {itemsCount}", (int)currProgress, StateType.InProgress);

                itemIndex++;

                //items does not exist in any catalog - need to add it to catalog
                if (!DocumentExist(entity, out var existingCatalogs, out var entityPartNumber))
                {
                    entitiesToProcess.Add(entity);
                }
                else if (overwriteExistingItems)
                {
                    // With overwriting on, an entity found in a catalog still gets a new number.
                    entitiesToProcess.Add(entity);
                }
                else
                {
                    if (overwriteRenamedFiles)
                    {
                        // Renamed candidates go to a separate list and are confirmed in the
                        // preview below before they are processed.
                        if (!DocumentWithSourceIdExist(entity, existingCatalogs.Select(s => s.Item2).ToList()))
                        {
                            renamedSelsaRixItems.Add(new Tuple<ICADEntity, string>(entity, entityPartNumber));
                            continue;
                        }

                    }
                    // Skipped entities are recorded with the first existing catalog and the
                    // Assigned status but IsAssigned false, and counted for the success message.
                    processedItems?.Add(new PNGenerationResultDialog.GridItem() { FileName = Path.GetFileName(entity.FilePath), AssignedPartNumber = "-", Catalog = new NameValuePair<string>() { Name = existingCatalogs?.FirstOrDefault()?.Item1, Value = existingCatalogs?.FirstOrDefault()?.Item2 }, IsAssigned = false, Result = PNGenerationResultDialog.Status.Assigned });
                    skippedEntitiesCount++;
                    Log.InfoPartNumberReport($@"Skipping {entity.Name} with part number {entityPartNumber} as it already exist in catalog {string.Join(",", existingCatalogs.Select(s => s.Item1))}");
                }
            }

            //check and confirm renaming existing files
            if (renamedSelsaRixItems.Any())
            {
                // The preview is shown through the progress window's Invoke. Its result is null to
                // cancel the run, false to skip the renamed items and true to renumber them.
                var result = (bool?)_progressWindow.Invoke(new Func<bool?>(() =>
                {
                    var dialog = new PartNumberPreviewWindow(_progressWindow, renamedSelsaRixItems.Select(s=>new Tuple<string, string>(s.Item1.Name, s.Item2)).ToList());
                    dialog.ShowDialog();
                    return dialog.CustomDialogResult;
                }));

                if (result == null)
                {
                    Log.Info($@"User canceled part number generation.");
                    return new Tuple<bool?, PnGenerationError>(null, new PnGenerationError());
                }

                if (result == false)
                {
                    var skippedEntityNames = string.Join("\n", renamedSelsaRixItems.Select(e => e.Item1.Name));
                    Log.InfoPartNumberReport($@"User skipped part number generation for the following items {skippedEntityNames}");
                    foreach (var item in renamedSelsaRixItems)
                    {
                        processedItems?.Add(new PNGenerationResultDialog.GridItem() { FileName = Path.GetFileName(item.Item1.FilePath), AssignedPartNumber = "-", Catalog = new NameValuePair<string>(), IsAssigned = false, Result = PNGenerationResultDialog.Status.SkippedRenamed });
                    }
                    // When the user declines, renamed items are reported as SkippedRenamed and removed,
                    // so the second pass processes only new or overwritten items.
                    renamedSelsaRixItems = new List<Tuple<ICADEntity, string>>();
                }
            }

            var desiredTotalProgressShare = entitiesToProcess.Count + renamedSelsaRixItems.Count;
            // The divisor is kept at least 1, so with nothing to process the step becomes 40 and
            // the loop below never runs.
            if (desiredTotalProgressShare == 0) desiredTotalProgressShare = 1;
            // Example: 2 entities to process after the first pass reaches 55 give a step of 20,
            // reporting 75 and 95.
            progressStep = 40 / (double)desiredTotalProgressShare;

            // Renamed items confirmed in the preview are processed after the new and overwritten
            // ones.
            foreach (var entity in entitiesToProcess.Concat(renamedSelsaRixItems.Select(s=>s.Item1)))
            {
                currProgress = currProgress + progressStep;
                ChangeState("Generating Part Numbers...", (int)currProgress, StateType.InProgress);
                
                var selectedCatalogId = catalogId;
                var selectedCatalogName = catalogName;
                if (_configuration.UseCategories)
                {
                    Log.InfoPartNumberReport("Categories will be taken into consideration");
                    var catalogIdName = GetCatalogIdNamePair(entity);
                    // Each id and name falls back separately to the selected catalog when the
                    // category gives no pair.
                    selectedCatalogId = catalogIdName?.Item1 ?? catalogId;
                    selectedCatalogName = catalogIdName?.Item2 ?? catalogName;
                }
                if (SetPartNumber(entity, selectedCatalogId, selectedCatalogName, storage, out var generatePartNumber) == false)
                {
                    // A null part number here means the request threw or returned nothing, and is
                    // shown as Error. A non-null value can only be the range-exceeded marker, and
                    // is shown as PNRangeExceeded.
                    processedItems?.Add(new PNGenerationResultDialog.GridItem() { FileName = Path.GetFileName(entity.FilePath), AssignedPartNumber = "-", Catalog = new NameValuePair<string>() { Name = selectedCatalogName, Value = selectedCatalogId }, IsAssigned = false, Result = (generatePartNumber == null ? PNGenerationResultDialog.Status.Error : PNGenerationResultDialog.Status.PNRangeExceeded) });
                    // Returning here leaves any remaining entities unprocessed, and the caller
                    // sees false together with the failing catalog.
                    return new Tuple<bool?, PnGenerationError>(false, new PnGenerationError() { CatalogId = selectedCatalogId, CatalogName = selectedCatalogName, Entity = entity, Storage = storage });
                }
                processedItems?.Add(new PNGenerationResultDialog.GridItem() { FileName = Path.GetFileName(entity.FilePath), AssignedPartNumber = generatePartNumber, Catalog = new NameValuePair<string>() { Name = selectedCatalogName, Value = selectedCatalogId }, IsAssigned = true, Result = PNGenerationResultDialog.Status.Assigned });
            }

            // Reaching this point means no entity failed, so the flag is true.
            return new Tuple<bool?, PnGenerationError>(noneOfPNRangesWasExceeded, new PnGenerationError() { SkippedEntitiesCount = skippedEntitiesCount });
        }

        /// <summary>
        /// Gets the next number from the catalog and stores it. Returns false when the service
        /// returns null, when it returns the "-1" marker or when anything throws; the out value
        /// then holds null or "-1", which the caller uses to choose the result status.
        /// </summary>
        private bool SetPartNumber(ICADEntity entity, string idOfCatalog, string nameOfCatalog, PartNumberStorage storage, out string generatePartNumber)
        {
            try
            {
                var partNumberRetVal = CreateAndGetNextPartNumber(entity, idOfCatalog);
                generatePartNumber = partNumberRetVal;
                if (partNumberRetVal == null)
                {
                    return false;
                }
                // The "-1" value is logged as an exceeded part number range and the property is
                // not written.
                if (string.Equals(partNumberRetVal, "-1"))
                {
                    Log.InfoPartNumberReport(
                        $@"Failed to generate part number for item {entity.Name}, catalogName {nameOfCatalog}, catalogId {idOfCatalog}, storage {storage}. Part Number Range has been exceeded.");
                    return false;
                }

                StorePartNumber(entity, PART_NUMBER, partNumberRetVal, storage);

                Log.InfoPartNumberReport($@"Sending {entity.Name} with part number {partNumberRetVal} saved in {storage} to {nameOfCatalog}");

                return true;
            }
            catch (Exception ex)
            {
                Log.Warn($"{nameof(PnGenerator)}.{nameof(SetPartNumber)}(). Failed to generate part number for item {entity.Name}, catalogName {nameOfCatalog}, catalogId {idOfCatalog}, storage {storage} with message: {ex.Message}");
                // Reset to null so that an exception is reported as Error rather than as an
                // exceeded range.
                generatePartNumber = null;
                return false;
            }
        }

        /// <summary>
        /// Single-entity path: asks about any existing value, requests a number, then asks for
        /// final confirmation before writing. The number is requested before that final
        /// confirmation, and declining returns null without writing it.
        /// </summary>
        private string GeneratePartNumber(ICADEntity root, string catalogId, PartNumberStorage storage)
        {
            if (!OverwritePartNumberIfExist(root, storage))
                return null;

            var partNumber = CreateAndGetNextPartNumber(root, catalogId);
            // Null and the "-1" marker share one message, which mentions the range as a possible
            // cause.
            if (partNumber == null || string.Equals(partNumber, "-1"))
            {
                UI.UIHelper.ShowErrorMessage("Failed to get a part number from the selected catalog. The part number range may have been exceeded.", "Part Number generation failed.", shouldUseMarkdown: false, showInTaskBar: ShowInTaskBar);
                return null;
            }

            var pnStorageDisplayName = storage.GetDisplayName();
            
            // The storage's display name is replaced by the property name for the two property
            // storages, so the prompt names the actual property.
            if (storage == PartNumberStorage.PartNumberCustomProperty)
                pnStorageDisplayName = PART_NUMBER + " property";
            if (storage == PartNumberStorage.PartNumberConfigProperty)
                pnStorageDisplayName = PART_NUMBER + " configuration property";

            var type = root.Type.ToString().ToLower();
            if (!UI.UIHelper.ShowYesNoDialog(null, $"SelsaRix will write the value of {partNumber} to {pnStorageDisplayName} for the {root.Name} {type}"))
                return null;

            StorePartNumber(root, PART_NUMBER, partNumber, storage);

            return partNumber;
        }
        /// <summary>
        /// Checks the BoM, custom and configuration properties for an existing part number and asks
        /// the user whether to go ahead. It returns the user's answer, or true when nothing
        /// conflicts. The messages rank configuration properties above custom properties, and both
        /// above the user-specified or BoM value.
        /// </summary>
        private bool OverwritePartNumberIfExist(ICADEntity entity, PartNumberStorage pnStorage)
        {
            var displayName = pnStorage.GetDisplayName();
            var productName = _configuration.GetSourceProductName();

            var partNumberBoMPropExist = _propertyWriter.BoMPropertyExist(entity, out var partNumberBoMProp);
            var cPartNumberExist = _propertyWriter.PropertyExist(entity, PART_NUMBER, string.Empty, out var partNumberCProp);
            var cConfigPartNumberExist = _propertyWriter.PropertyExist(entity, PART_NUMBER, entity.ConfigurationName, out var partNumberConfigProp);

            // Example: with CustomProperty storage and both a BoM and a custom value present, the
            // BoM check comes first, so the lower-precedence message is shown and the existing
            // custom value message is not.
            switch (pnStorage)
            {
                case PartNumberStorage.PartNumberUserSpecified:
                    if (cPartNumberExist || cConfigPartNumberExist)
                    {
                        var tab = cConfigPartNumberExist ? "configuration properties" : "custom properties";
                        return UI.UIHelper.ShowYesNoDialog(ParentWindow, string.Format(Resources.msg_PartNumberHigherPrecedence, displayName, tab));
                    }

                    if (partNumberBoMPropExist)
                    {
                        return UI.UIHelper.ShowYesNoDialog(ParentWindow, string.Format(Resources.msg_PartNumberExists, productName, displayName, partNumberBoMProp));
                    }
                    break;
                case PartNumberStorage.PartNumberCustomProperty:
                    if (cConfigPartNumberExist)
                    {
                        return UI.UIHelper.ShowYesNoDialog(ParentWindow, string.Format(Resources.msg_PartNumberHigherPrecedence, displayName, "configuration properties"));
                    }

                    if (partNumberBoMPropExist)
                    {
                        return UI.UIHelper.ShowYesNoDialog(ParentWindow, string.Format(Resources.msg_PartNumberLowerPrecedence, displayName, "bill of material options"));
                    }

                    if (cPartNumberExist)
                    {
                        return UI.UIHelper.ShowYesNoDialog(ParentWindow, string.Format(Resources.msg_PartNumberExists, productName, displayName, partNumberCProp));
                    }
                    break;
                // For configuration storage a custom value is named before a BoM value when both
                // exist.
                case PartNumberStorage.PartNumberConfigProperty:
                    if (cPartNumberExist || partNumberBoMPropExist)
                    {
                        var tab = cPartNumberExist ? "custom properties" : "bill of material options";
                        return UI.UIHelper.ShowYesNoDialog(ParentWindow, string.Format(Resources.msg_PartNumberLowerPrecedence, displayName, tab));
                    }

                    if (cConfigPartNumberExist)
                    {
                        return UI.UIHelper.ShowYesNoDialog(ParentWindow, string.Format(Resources.msg_PartNumberExists, productName, displayName, partNumberConfigProp));
                    }
                    break;
            }
            return true;
        }
        /// <summary>
        /// Mirrors OverwritePartNumberIfExist branch for branch but returns the note text instead
        /// of asking, with an empty string when nothing conflicts. The view model calls it for each
        /// storage choice.
        /// </summary>
        public string GetOverwritePartNumberIfExistMessage(ICADEntity entity, PartNumberStorage pnStorage)
        {
            var displayName = pnStorage.GetDisplayName();
            var productName = _configuration.GetSourceProductName();

            var partNumberBoMPropExist = _propertyWriter.BoMPropertyExist(entity, out var partNumberBoMProp);
            var cPartNumberExist = _propertyWriter.PropertyExist(entity, PART_NUMBER, string.Empty, out var partNumberCProp);
            var cConfigPartNumberExist = _propertyWriter.PropertyExist(entity, PART_NUMBER, entity.ConfigurationName, out var partNumberConfigProp);

            switch (pnStorage)
            {
                case PartNumberStorage.PartNumberUserSpecified:
                    if (cPartNumberExist || cConfigPartNumberExist)
                    {
                        var tab = cConfigPartNumberExist ? "configuration properties" : "custom properties";
                        return string.Format(Resources.msg_note_PartNumberHigherPrecedence, displayName, tab);
                    }

                    if (partNumberBoMPropExist)
                    {
                        return string.Format(Resources.msg_note_PartNumberExists, productName, displayName, partNumberBoMProp);
                    }
                    break;
                case PartNumberStorage.PartNumberCustomProperty:
                    if (cConfigPartNumberExist)
                    {
                        return string.Format(Resources.msg_note_PartNumberHigherPrecedence, displayName, "configuration properties");
                    }

                    if (partNumberBoMPropExist)
                    {
                        return string.Format(Resources.msg_note_PartNumberLowerPrecedence, displayName, "bill of material options");
                    }

                    if (cPartNumberExist)
                    {
                        return string.Format(Resources.msg_note_PartNumberExists, productName, displayName, partNumberCProp);
                    }
                    break;
                case PartNumberStorage.PartNumberConfigProperty:
                    if (cPartNumberExist || partNumberBoMPropExist)
                    {
                        var tab = cPartNumberExist ? "custom properties" : "bill of material options";
                        return string.Format(Resources.msg_note_PartNumberLowerPrecedence, displayName, tab);
                    }

                    if (cConfigPartNumberExist)
                    {
                        return string.Format(Resources.msg_note_PartNumberExists, productName, displayName, partNumberConfigProp);
                    }
                    break;
            }
            return string.Empty;
        }
        /// <summary>
        /// Builds the confirmation for a structure-wide run from the catalog, the storage, the
        /// recursion scope and whether categories are used.
        /// </summary>
        private string GetPNsGenerationConfirmationMsg(string catalogName, string storage, bool recurseAllAssemblies, string partNumberPropertyName)
        {
            var storageName = storage;
            // A string that matches no storage display name comes back as
            // default(PartNumberStorage), and the raw storage string is then shown unchanged.
            var pnStorage = StringToStorage(storage);
            if (pnStorage == PartNumberStorage.PartNumberCustomProperty)
            {
                storageName = partNumberPropertyName + " property";
            }
            else if (pnStorage == PartNumberStorage.PartNumberConfigProperty)
            {
                storageName = partNumberPropertyName + " configuration property";
            }

            // Placeholder order is catalog, storage, scope, "not " for disabled categories, then
            // GenerationTarget.
            const string body = "SelsaRix will assign Part Numbers from {0} catalog to {1} for the selected {4}{2}. Category values will {3}be respected.";
            var scope = recurseAllAssemblies ? " and all parts and assemblies" : " and all its first-level parts and assemblies";
            // Example: GenerationTarget "Part" makes the text end "for the selected Part. Category
            // values will be respected." when categories are on.
            if (!string.Equals(GenerationTarget, "Assembly", StringComparison.InvariantCultureIgnoreCase))
            {
                scope = string.Empty;
            }
            return string.Format(body, catalogName, storageName, scope, _configuration.UseCategories ? "" : "not ", GenerationTarget);
        }

        /// <summary>
        /// Builds the confirmation from OptionalMessage, whose keys are table names and whose
        /// values are property names.
        /// </summary>
        private string GetPNsGenerationConfirmationMsg(string catalogName, Dictionary<string, string> partNumbers)
        {
            var categoryPart = _configuration.UseCategories
                ? "Category values will be respected"
                : "Category values will not be respected";
            // An empty map is treated as a single catalog and names the configured part number
            // property.
            if (partNumbers.Count() == 0) //single catalog
            {
                return
                    $"SelsaRix will assign Part Numbers from {catalogName} catalog to {_configuration.PartNumberProperty} for the selected document. {categoryPart}.";
            }

            var tables = string.Join(", ", partNumbers.Keys);
            var pns = string.Join(", ", partNumbers.Values);

            var propertiesStr = partNumbers.Count > 1 ? "properties" : "property";
            var tablesStr = partNumbers.Count > 1 ? "tables" : "table";
            // Only when the default and the configured property names match (ignoring case) are
            // the map's own property names listed. Example: {T1: PN1, T2: PN2} gives "PN1, PN2
            // properties for the following tables: T1, T2".
            if (string.Equals(_configuration.PartNumberDefault, _configuration.PartNumberProperty,
                    StringComparison.InvariantCultureIgnoreCase))
            {
                return
                    $"SelsaRix will assign Part Numbers from {catalogName} catalog to {pns} {propertiesStr} for the following {tablesStr}: {tables}. {categoryPart}.";
            }

            return
                $"SelsaRix will assign Part Numbers from {catalogName} catalog to {_configuration.PartNumberProperty} property for the following {tablesStr}: {tables}. {categoryPart}.";
        }

        /// <summary>
        /// Reports one generated number with a link that opens the catalog in the web app.
        /// </summary>
        private void DisplaySuccessMessage(string catalogName, string catalogId, string partNumberStorage, string partNumber = "")
        {
            var url = ResolveAppUrl(_configuration.UrlApi, catalogId);
            var links = GetLinks(catalogName, url);

            UI.UIHelper.ShowMessage($"Part Number {partNumber} successfully added to catalog and value assigned in {_configuration.GetSourceProductName()} as {partNumberStorage}", "Part Number successfully generated", UI.EMessageBoxIcon.Information, links, null, shouldUseMarkdown: false, showInTaskBar: ShowInTaskBar);
        }
        /// <summary>
        /// Builds the catalog link from the configured API URL: the derived app URL, then the
        /// inventory spreadsheet path, then the catalog id.
        /// </summary>
        private string ResolveAppUrl(string apiUrl, string catalogId)
        {
            return GarmeTia.Utils.GetAppUrlByApiUrl(_configuration.UrlApi) + "/spreadsheet/inventory/" + catalogId;
        }
        private List<Tuple<string, string>> GetLinks(string catalogName, string url)
        {
            var link1 = new Tuple<string, string>(catalogName, url);
            return new List<Tuple<string, string>> { link1 };
        }

        /// <summary>
        /// Changes state and updates the progress dialog
        /// </summary>
        protected void ChangeState(string message, int progress, StateType type)
        {
            // Every state except Canceled checks the token first, so a requested cancel surfaces
            // as OperationCanceledException at the next progress report, before State is touched.
            if (StateType.Canceled != type)
                ThrowIfCancellationRequested();

            if (StateType.Failed == type)
            {
                Log.Warn($"ValvoNor. {nameof(ChangeState)}(). type:'{type}'. progress:'{progress}'. message:'{message}'");
            }
            else
            {
                Log.Debug($"ValvoNor. {nameof(ChangeState)}(). type:'{type}'. progress:'{progress}'. message:'{message}'");
            }

            State.Message = message;
            State.Progress = progress;
            State.Type = type;

            // The dialog update is posted rather than run directly, because this is usually called
            // from the worker thread.
            StateChanged(State);
        }
        /// <summary>
        /// Routes a state to UI work on the captured context. Failed shows only the error dialog,
        /// Success updates the progress and then shows the success dialog, and every other type
        /// only updates the progress.
        /// </summary>
        private void StateChanged(State<StateType> state)
        {
            switch (state.Type)
            {
                case StateType.Failed:
                    SynchronizationContext.ExecuteAsync(ShowErrorDialog, state.Message);
                    break;
                case StateType.Success:
                    SynchronizationContext.ExecuteAsync(UpdateProgressDialog, state.Message, state.Progress);
                    SynchronizationContext.ExecuteAsync(ShowSuccessDialog, state.Message);
                    break;
                case StateType.Pending:
                case StateType.InProgress:
                default:
                    SynchronizationContext.ExecuteAsync(UpdateProgressDialog, state.Message, state.Progress);
                    break;
            }
        }

        /// <summary>
        /// The dialog offers the part number log file path as its link, so the user can open the
        /// report.
        /// </summary>
        private void ShowErrorDialog(string message)
        {
            var links = Log.GetPnLogFilePath(null);
            UI.UIHelper.ShowMessage(message, UI.EMessageBoxIcon.Error, links, null);
        }
        /// <summary>
        /// The SolidWorks add-in gets no success box, since its result grid already reports the
        /// outcome.
        /// </summary>
        private void ShowSuccessDialog(string message)
        {
            if (_configuration is ConfigurationModelSolidWorksAddIn)
            {
                return;
            }
            var links = Log.GetPnLogFilePath(null);
            UI.UIHelper.ShowMessage(message, UI.EMessageBoxIcon.Information, links, null);
        }
        /// <summary>
        /// Runs on the captured UI context through StateChanged, and acts on whichever progress
        /// window the current run created.
        /// </summary>
        private void UpdateProgressDialog(string captionLabel, int value)
        {
            _progressWindow.SetCaptionText(captionLabel);
            _progressWindow.SetCurrentProgressValue(value);
        }
        private void ThrowIfCancellationRequested()
        {
            // Uses the token copied when the current run started; ChangeState relies on this to
            // stop the worker.
            CancellationToken.ThrowIfCancellationRequested();
        }
        /// <summary>
        /// Maps a storage display name back to the enum with exact, case-sensitive matches; any
        /// other string gives default(PartNumberStorage).
        /// </summary>
        private PartNumberStorage StringToStorage(string storageName)
        {
            var pnStorage = default(PartNumberStorage);
            if (storageName.Equals(PartNumberStorage.PartNumberUserSpecified.GetDisplayName()))
            {
                pnStorage = PartNumberStorage.PartNumberUserSpecified;
            }
            else if (storageName.Equals(PartNumberStorage.PartNumberCustomProperty.GetDisplayName()))
            {
                pnStorage = PartNumberStorage.PartNumberCustomProperty;
            }
            else if (storageName.Equals(PartNumberStorage.PartNumberConfigProperty.GetDisplayName()))
            {
                pnStorage = PartNumberStorage.PartNumberConfigProperty;
            }
            return pnStorage;
        }

        private void InitLogger()
        {
            // The log goes to the configuration's app data folder at its configured level; this is
            // called only by the WinForms entry point after its form is accepted.
            Log.Init(_configuration.GetAppDataFolder(), _configuration.LogLevel);
        }
    }
}
