/*
 * Shows a modal progress dialog while a background worker checks a CAD assembly before a BOM
 * export, and returns whether the export may go ahead. The worker flattens the assembly tree and
 * groups its entities by part number to find local clashes. It then asks the SelsaRix web service
 * for BOM documents that already use those part numbers. Every progress or failure report goes
 * through ChangeState, which is also where cancellation is checked. A Failed report opens a
 * duplicates window on the dialog's thread, and the user's answer there can overwrite
 * allowBomExport. UIAnalyzeAssemblyStructure must run first, because it creates the dialog, the
 * token and the state object that the other instance methods use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.GarmeTia;
using SelsaRix.GarmeTia.Models.SelsaRixDocument;
using SelsaRix.Serializer;
using SelsaRix.Serializer.Model;
using SelsaRix.UI.Properties;
using SelsaRix.UI.WPF.Dialogs;
using SelsaRix.InternalLogger;
using SelsaRix.Importer.Model;

namespace SelsaRix.Importer
{
    public class UIAnalyzer
    {
        /// <summary>
        /// Guards the result lists and the progress counter that the Parallel.ForEach bodies in
        /// AnalyzeAssemblyStructure share.
        /// </summary>
        private readonly object locker = new object();
        private readonly long hWnd;

        private readonly ConfigurationModel configuration;

        /// <summary>
        /// Each tuple holds a BOM part number, the web app URL and the local file name.
        /// AnalyzeAssemblyStructure fills this list and ShowErrorDialog reads it after a Failed
        /// state.
        /// </summary>
        private List<Tuple<string, string, string>> urls;
        private List<Tuple<string, string, string>> diffProductUrl;
        
        private ProgressDialog progressDialog;
        private CancellationTokenSource cancellationTokenSource;
        private CancellationToken cancellationgToken;
        private SynchronizationContext SynchronizationContext;

        /// <summary>
        /// Gives the component count that GetEntities uses to size each progress step.
        /// </summary>
        private readonly Func<ICADEntity, int> getComponentsCount;
        private State<StateType> state;
        /// <summary>
        /// The value UIAnalyzeAssemblyStructure returns. The worker sets it first, and
        /// ShowErrorDialog may then replace it with the user's choice.
        /// </summary>
        private bool allowBomExport;

        public UIAnalyzer(
            long hWnd,
            ConfigurationModel configuration,
            Func<ICADEntity, int> getComponentsCount)
        {
            this.hWnd = hWnd;
            this.configuration = configuration;
            this.getComponentsCount = getComponentsCount;
        }

        /// <summary>
        /// Blocks in ShowDialog until the worker finishes and RunWorkerCompleted closes the dialog,
        /// then returns the final allowBomExport.
        /// </summary>
        public bool UIAnalyzeAssemblyStructure(ICADEntity entity, SerializerContext swContext)
        {
            progressDialog = new ProgressDialog();
            progressDialog.SetMaxProgressQuantity(100);
            progressDialog.SetCaptionText("Analyzing Assembly Structure");
            progressDialog.SetCurrentProgressValue(0);
            progressDialog.ShowCancelButton();
            progressDialog.SetProgressBarMode(true);
            progressDialog.SetParent(new IntPtr(hWnd));

            cancellationTokenSource = new CancellationTokenSource();
            cancellationgToken = cancellationTokenSource.Token;
            state = new State<StateType>();

            progressDialog.BackgroundWorker.DoWork += (s, e) =>
            {
                try
                {
                    var result = AnalyzeAssemblyStructure(entity, swContext);
                    allowBomExport = result.Item1;

                    if (!allowBomExport)
                    {
                        // Item2 is null or empty when duplicates were found, so ShowErrorDialog
                        // lists them; otherwise it shows Item2 as a plain message.
                        ChangeState(result.Item2, 100, StateType.Failed);
                    }
                }
                catch (OperationCanceledException)
                {
                    Log.Debug("UIAnalyzeAssemblyStructure canceled");
                    // The Canceled type skips the token check in ChangeState, which would
                    // otherwise throw again inside this catch.
                    ChangeState("Canceled", 100, StateType.Canceled);
                }
                catch (Exception ex)
                {
                    // Other failures are only logged, so allowBomExport keeps whatever value it
                    // already had.
                    Log.Warn(ex.Message);
                }
            };

            // The worker starts only after the dialog is shown, so the dialog exists before the
            // worker calls Invoke on it.
            progressDialog.Shown += (s, e) =>
            {
                SynchronizationContext = SynchronizationContext.Current;
                progressDialog.BackgroundWorker.RunWorkerAsync();
            };

            progressDialog.BackgroundWorker.RunWorkerCompleted += (s, e) => { progressDialog.Close(); };
            // Cancelling only sets the token. The worker stops at its next
            // ThrowIfCancellationRequested or ChangeState call.
            progressDialog.Canceled += (s, e) => cancellationTokenSource.Cancel();
            progressDialog.ShowDialog();

            return allowBomExport;
        }

        /// <summary>
        /// Returns (can export, message). Progress moves through 0–35 while the tree is walked,
        /// 35–70 over the flattened items, then +5, then +2 for each remote hit.
        /// </summary>
        private Tuple<bool, string> AnalyzeAssemblyStructure(
            ICADEntity cadEntity,
            SerializerContext swContext)
        {
            // Maps a source ID to a part number for each assembly that is not purchased and has
            // child items. Only these part numbers are checked remotely.
            var map = new Dictionary<string, string>();
            // Part number mapped to entities with distinct SourceIds. A list longer than one means
            // different sources would share one part number.
            var entities = new Dictionary<string, List<ICADEntity>>();

            var items = GetEntities(cadEntity);
            
            ChangeState("Parsing assembly structure...", 35, StateType.InProgress);
            var progress = 35d;
            // items always contains the root, so the count is at least 1. For example, 70 items
            // gives a step of 0.5 per item.
            var progressStep = 35d / items.Count();

            foreach (var item in items)
            {
                ThrowIfCancellationRequested();
                ChangeState("Analyzing references for " + item.Name, (int)progress, StateType.InProgress);
                progress += progressStep;

                var sourceId = swContext.GetSourceID(item);
                var partNumber = swContext.GetName(item);

                if (item.Type == CADEntityType.Assembly && !map.ContainsKey(sourceId))
                {
                    var isPurchased = item.IsPurchased;
                    var items2 = item.Items ?? Enumerable.Empty<CADEntityInstance>();
                    // Despite its name, this is true when the assembly is not purchased and has at
                    // least one child instance.
                    var hasNoInstances = isPurchased == false && items2.Count() != 0;

                    if (hasNoInstances)
                    {
                        map.Add(sourceId, partNumber);
                    }
                }

                if (entities.ContainsKey(partNumber))
                {
                    if (entities[partNumber].FirstOrDefault(i => i.SourceId == item.SourceId) == null)
                    {
                        entities[partNumber].Add(item);
                    }
                }
                else
                {
                    entities.Add(partNumber, new List<ICADEntity> { item });
                }
            }

            // Lazy query, evaluated again by Any and by the foreach.
            var entriesWithDuplicates = entities
                .Where(i => i.Value.Count > 1);

            if (entriesWithDuplicates.Any())
            {
                var sb = new StringBuilder();

                foreach (var entry in entriesWithDuplicates)
                {
                    var configurations = string.Empty;

                    foreach (var item in entry.Value)
                    {
                        var appendix = item.ConfigurationName;
                        if (string.IsNullOrEmpty(appendix))
                        {
                            appendix = "Default";
                        }

                        configurations += "    " + Path.GetFileName(item.FilePath) + " with " + appendix +
                                          " configuration;\n";
                    }

                    // For example: "2 items where Part Number value will be set to P-100 in
                    // SelsaRix:" followed by one indented line per file and configuration.
                    sb.Append(string.Format("{0} items where Part Number value will be set to {1} in SelsaRix:\n{2}\n",
                        entry.Value.Count, entry.Key, configurations));
                }

                var message = Resources.msg_BomUpdateCanceledAsDuplicatesDetected + "\n\n" + sb.ToString();

                // If the user declines, the result is (false, null), and the worker turns that
                // into a Failed state with a null message.
                if (!ShowDialogFromProgressDialog(message, progressDialog.Handle))
                {
                    return new Tuple<bool, string>(false, null);
                }
            }

            progress += 5d;
            ChangeState("Checking for duplicates on selsarix", (int)progress, StateType.InProgress);

            // Bom document by part number disregarding the configuration
            if (configuration.GroupAllConfigurations)
            {
                return new Tuple<bool, string>(true, string.Empty);
            }

            var api = new SelsaRixWebService(configuration);
            api.GetToken();

            if (!api.IsTokenValid())
            {
                // If interactive authentication also fails, the analysis fails with an empty
                // message.
                if (!Utils.CheckConnectionByAuth(api, configuration, Helpers.Utils.AuthFlowCallback))
                {
                    return new Tuple<bool, string>(false, string.Empty);
                }
            }

            var urls = new List<Tuple<string, string, string>>();
            var diffProductUrls = new List<Tuple<string, string, string>>();
            var renamedItems = new List<Tuple<string, string, string, string>>();
            var renameItemsFunctions = new List<Action>();

            // Runs the part-number queries in parallel. Every write to the shared lists and to
            // progress happens under locker.
            Parallel.ForEach(map.Values, (bomPartNumber, loopState) =>
            {
                // Only documents whose type is BomDocument (any letter case) are considered. A
                // null or empty answer means no conflict for that part number.
                var bomDocuments = api.GetBOMDocumentsByPartNumber(bomPartNumber)?.Where(
                    b => string.Equals(
                        b.DocumentType,
                        "BomDocument",
                        StringComparison.InvariantCultureIgnoreCase)).ToList();

                if (bomDocuments == null || bomDocuments.Count == 0)
                {
                    return;
                }

                foreach (var bomDocument in bomDocuments)
                {
                    var sourceId = bomDocument.SourceId;
                    // A document whose SourceId is a key of the local map is this assembly's own
                    // BOM, not a duplicate.
                    if (map.ContainsKey(sourceId))
                    {
                        continue;
                    }

                    // The first local entity with that part number supplies the file name shown to
                    // the user.
                    var entity = entities[bomDocument.BomPartNumber].FirstOrDefault();
                    var url = GetAppUrl(bomDocument.Id);
                    var document = new Tuple<string, string, string>(bomDocument.BomPartNumber, url, Path.GetFileName(entity.FilePath));

                    // A document created by another source product goes to its own list and gets a
                    // separate warning.
                    if (!string.Equals(
                        bomDocument.SourceProduct,
                        swContext.SourceProductName,
                        StringComparison.InvariantCultureIgnoreCase))
                    {
                        lock (locker)
                        {
                            ChangeState("Checking if the document was created by different procuct", (int)progress, StateType.InProgress);
                            progress += 2;
                            diffProductUrls.Add(document);
                        }

                        continue;
                    }

                    // Only in the SolidWorks add-in configuration, a document with the same file
                    // but another configuration name counts as renamed. Its source-ID update is
                    // stored as an action and runs only if the user agrees.
                    if (configuration is ConfigurationModelSolidWorksAddIn && IsEntityRenamed(bomDocument, entity))
                    {
                        lock (locker)
                        {
                            renamedItems.Add(new Tuple<string, string, string, string>(
                                bomDocument.Name,
                                GetAppUrl(bomDocument.Id),
                                entity.ConfigurationName,
                                bomDocument.ConfigurationName));
                            renameItemsFunctions.Add(() =>
                            {
                                api.UpdateDocumentSourceId(bomDocument.Id, entity.SourceId,
                                    entity.ConfigurationName);
                            });
                        }

                        continue;
                    }

                    // Any other matching document is reported as an existing BOM with the same
                    // part number.
                    lock (locker)
                    {
                        ChangeState("Checking for duplicates on selsarix", (int)progress, StateType.InProgress);
                        progress += 2;
                        urls.Add(document);
                    }
                }
            });

            // The renamed-items window runs on the dialog's thread through Invoke. If the user
            // accepts and ticks overwrite, the stored updates run in parallel. An exception here
            // is logged, and the check goes on.
            if (renamedItems.Count > 0)
            {
                try
                {
                    var overwriteBOMs = false;
                    var allowBomImport = false;

                    allowBomImport = (bool)progressDialog.Invoke(
                        (Func<bool>)(() =>
                        {
                            var dialog = new DuplicatesInfoWindow(Resources.msgRenamedItems, renamedItems, progressDialog.Handle);
                            var result = dialog.ShowDialog() ?? false;
                            overwriteBOMs = dialog.OverwriteBOMs;

                            return result;
                        }));

                    if (!allowBomImport)
                    {
                        return new Tuple<bool, string>(false, string.Empty);
                    }

                    if (allowBomImport && overwriteBOMs)
                    {
                        Parallel.ForEach(renameItemsFunctions, (func, loopState) =>
                        {
                            func.Invoke();
                        });
                    }
                }
                catch (Exception e)
                {
                    Log.Warn("UIAnalyzer.AnalyzeAssemblyStructure(). Failed to process renamed duplicates, message: '{0}'", e.Message);
                }
            }

            // Stored in fields so ShowErrorDialog can list them once the worker reports Failed.
            this.urls = urls;
            diffProductUrl = diffProductUrls;

            // Any remote conflict fails with an empty message, which routes ShowErrorDialog to the
            // URL lists, where the user may still allow the export.
            if (urls.Count > 0 || diffProductUrls.Count > 0)
            {
                return new Tuple<bool, string>(false, string.Empty);
            }

            return new Tuple<bool, string>(true, string.Empty);
        }

        /// <summary>
        /// For example, an id of "42" gives the app base URL derived from UrlApi followed by
        /// "/spreadsheet/bom/42".
        /// </summary>
        private string GetAppUrl(string id)
        {
            return Utils.GetAppUrlByApiUrl(configuration.UrlApi) +
                $"/spreadsheet/bom/{id}";
        }

        /// <summary>
        /// Reports progress from 0 toward 35 while walking the tree, raising it by one step per
        /// child instance. The counter stops rising once it passes 35, so it can exceed 35 by at
        /// most one step.
        /// </summary>
        private IEnumerable<ICADEntity> GetEntities(ICADEntity root)
        {
            var progress = 0d;

            ChangeState("Parsing assembly structure...", (int)progress, StateType.InProgress);
            var step = 35d / getComponentsCount(root);

            return GetFlatHierarchy(root, () =>
            {
                if (progress <= 35)
                {
                    progress += step;
                }
                    
                ChangeState("Parsing assembly structure...", (int)progress, StateType.InProgress);
            });
        }

        /// <summary>
        /// Takes the part of SourceId before the character just ahead of the configuration name,
        /// then strips the folder and extension. For example, "C:\p\Bracket.sldprt|Default" with
        /// "Default" gives "Bracket". If the name is missing, index is -1, Substring throws, and
        /// the document Name is returned instead.
        /// </summary>
        private string GetFileNameFromSourceId(SelsaRixDocument selsarixEntity)
        {
            try
            {
                var index = selsarixEntity.SourceId.IndexOf(
                    selsarixEntity.ConfigurationName, StringComparison.InvariantCultureIgnoreCase);
                return Path.GetFileNameWithoutExtension(selsarixEntity.SourceId.Substring(0, index - 1));
            }
            catch (Exception e)
            {
                Log.Warn("UIAnalyzer.GetFileNameFromSourceId(). Failed to resolve name, message: '{0}'",
                    e.Message);
            }

            return selsarixEntity.Name;
        }

        /// <summary>
        /// True when the file names match but the configuration names differ, both compared
        /// ignoring case.
        /// </summary>
        private bool IsEntityRenamed(SelsaRixDocument selsarixEntity, ICADEntity localEntity)
        {
            var nameFromSourceId = GetFileNameFromSourceId(selsarixEntity);

            return string.Equals(
                       localEntity.Name, nameFromSourceId,
                       StringComparison.InvariantCultureIgnoreCase)
                   && !string.Equals(
                       localEntity.ConfigurationName,
                       selsarixEntity.ConfigurationName,
                       StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// The root is added first. The set uses CADEntityComparer, so an entity met more than once
        /// is stored once, and callback fires once for every child instance visited.
        /// </summary>
        public static HashSet<ICADEntity> GetFlatHierarchy(ICADEntity root, Action callback)
        {
            var container = new HashSet<ICADEntity>(new CADEntityComparer()) { root };

            GetFlatHierarchyHelper(root, container, callback);

            return container;
        }

        /// <summary>
        /// A subassembly is walked again each time it occurs, because only the Add into the set
        /// removes repeats. Items that are null stop that branch with a warning.
        /// </summary>
        private static void GetFlatHierarchyHelper(ICADEntity root, HashSet<ICADEntity> container, Action callback)
        {
            if (root.Items == null)
            {
                Log.Warn("UIAnalyzer.GetFlatHierarchyHelper(). Items collection does not exist.");
                return;
            }

            foreach (var item in root.Items)
            {
                callback();
                ICADEntity entity = null;

                try
                {
                    // Reading Entity can throw. The failing item is logged and skipped, but
                    // callback has already counted it.
                    entity = item.Entity;
                }
                catch (Exception e)
                {
                    Log.Warn("UIAnalyzer.GetFlatHierarchyHelper(). Failed to process one of the items, message: '{0}'", e.Message
                    );
                    continue;
                }

                if (entity == null)
                {
                    Log.Warn("UIAnalyzer.GetFlatHierarchyHelper(). Skipping iteration because entity is null");
                    continue;
                }

                container.Add(entity);

                var subItems = entity.Items;

                if (subItems != null && subItems.Any())
                {
                    GetFlatHierarchyHelper(item.Entity, container, callback);
                }
            }
        }

        /// <summary>
        /// Every report except Canceled is also a cancellation point, so progress updates from any
        /// method can stop the worker with OperationCanceledException.
        /// </summary>
        protected void ChangeState(string message, int progress, StateType type)
        {
            if (StateType.Canceled != type)
            {
                ThrowIfCancellationRequested();
            }

            if (type == StateType.Failed)
            {
                Log.Warn("ValvoNor. ChangeState(). type:'{0}'. progress:'{1}'. message:'{2}'", type, progress, message);
            }
            else
            {
                Log.Debug("ValvoNor. ChangeState(). type:'{0}'. progress:'{1}'. message:'{2}'", type, progress, message);
            }

            // One shared state object is reused for every report, and StateChanged reads it right
            // away.
            state.Message = message;
            state.Progress = progress;
            state.Type = type;
            StateChanged(state);
        }

        private void ThrowIfCancellationRequested()
        {
            cancellationgToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// A Failed state opens its window synchronously through Invoke, so the worker waits until
        /// the user closes it. All other types only update the caption and the progress bar.
        /// </summary>
        private void StateChanged(State<StateType> state)
        {
            switch (state.Type)
            {
                case StateType.InProgress:
                    UpdateProgressDialog(state.Message, state.Progress);
                    break;
                case StateType.Failed:
                    progressDialog.Invoke(new Action(() =>
                    {
                        ShowErrorDialog(state.Message);
                    }));
                    break;
                default:
                    UpdateProgressDialog(state.Message, state.Progress);
                    break;
            }
        }

        /// <summary>
        /// A window closed without a choice returns null from ShowDialog, which is treated as
        /// false.
        /// </summary>
        private bool ShowDialogFromProgressDialog(string message, IntPtr handle)
        {
            return (bool)progressDialog.Invoke((Func<bool>)(() =>
            {
                var dialog = new DuplicatesInfoWindow(message, handle, null);
                var result = dialog.ShowDialog();

                if (!result.HasValue)
                {
                    return false;
                }

                return result.GetValueOrDefault();
            }));
        }

        /// <summary>
        /// With an empty message, the different-product list comes first, and declining it stops
        /// there. Otherwise the existing-BOM list follows, and the answer to the last window shown
        /// becomes allowBomExport.
        /// </summary>
        private void ShowErrorDialog(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                if (urls != null || diffProductUrl != null)
                {
                    if (diffProductUrl.Count > 0)
                    {
                        var dph = progressDialog.Handle;
                        var dpw = new DuplicatesInfoWindow(Resources.msg_BomUpdateCancelAsItemWasCreatedByDifferentProduct, diffProductUrl, dph);
                        allowBomExport = dpw.ShowDialog() ?? false;

                        if (!allowBomExport)
                        {
                            return;
                        }
                    }

                    if (urls.Count > 0)
                    {
                        var w = new DuplicatesInfoWindow(Resources.msg_BomUpdateCanceledAsItemExists, urls, progressDialog.Handle);
                        allowBomExport = w.ShowDialog() ?? false;
                    }
                }
            }
            else
            {
                var w = new DuplicatesInfoWindow(message, progressDialog.Handle, null);
                allowBomExport = w.ShowDialog() ?? false;
            }
        }

        /// <summary>
        /// Called from the worker thread on every progress report.
        /// </summary>
        private void UpdateProgressDialog(string captionLabel, int value)
        {
            progressDialog.SetCaptionText(captionLabel);
            progressDialog.SetCurrentProgressValue(value);
        }
    }
}
