/*
 * Updates the properties of one part from a document the user picks in a property view. The
 * constructor hooks BeforeUpdate and StateChanged onto the base class events. BeforeUpdate shows
 * the view and stores the chosen document, then asks the user to confirm or cancels. DoUpdate
 * opens a modal progress window whose background worker runs the base update. DoUpdateInternal
 * parses the document into property sets keyed by part number, keeps only the set for this part,
 * and applies each property through UpdateProperty, which runs on the progress window's thread.
 * State changes drive the progress caption and the closing error or success dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.Importer.Model;
using SelsaRix.InternalLogger;
using SelsaRix.GarmeTia.Models.SelsaRixDocument;
using SelsaRix.UI;
using Column = SelsaRix.GarmeTia.Models.SelsaRixDocument.Column;

namespace SelsaRix.Updater
{
    /// <summary>
    /// Updater for a single part, identified by the part number and file name given at
    /// construction.
    /// </summary>
    public class PartUIUpdater : Updater
    {
        #region Fields

        /// <summary>
        /// Set by BeforeUpdate from the view; when it stays null, DoUpdate returns at once and
        /// nothing is updated.
        /// </summary>
        private SelsaRixDocument _inventoryDocument;

        /// <summary>
        /// Created anew in each DoUpdate. UpdateProperty, ShowErrorDialog and ShowSuccessDialog
        /// dereference it without a null check, so they depend on DoUpdate having run first.
        /// </summary>
        private ProgressDialog _progressWindow;
        private readonly IntPtr _parentWindow;
        /// <summary>
        /// Selects which property set is applied; GetPropertiesToBeUpdated compares it to the
        /// document's part numbers ignoring case.
        /// </summary>
        private readonly string _partNumber;
        private readonly string _fileName;

        #endregion

        public string PartNumber { get { return _partNumber; } }

        #region Constructors
        /// <summary>
        /// Handlers are registered before any update can start, so BeforeUpdate and StateChanged
        /// see every event; the long window handle is wrapped as an IntPtr for later owner windows.
        /// </summary>
        public PartUIUpdater(long hwnd, string sourceProduct, ConfigurationModel cfg,
            string partNumber, string fileName
            ) : base(sourceProduct, cfg)
        {
            OnBeforeUpdate += BeforeUpdate;
            OnStateChanged += StateChanged;
            _partNumber = partNumber;
            _fileName = fileName;
            _parentWindow = new IntPtr(hwnd);
        }
       
        #endregion

        #region ProgressDialog update

        private void UpdateProgressDialog(string captionLabel, int value)
        {
            // The caption travels as the worker's user state with the percentage. The
            // null-conditional calls make this a no-op while no progress window exists.
            _progressWindow?.BackgroundWorker?.ReportProgress(value, captionLabel);
        }

        private void ShowErrorDialog(State<StateType> state)
        {
            // Control.Invoke runs the close and the message box on the thread that owns the
            // progress window.
            _progressWindow.Invoke(new Action(delegate
            {
                _progressWindow.Close();
                UIHelper.ShowErrorMessage(
                    state.Message, 
                    "Application Error",
                    Log.GetLogFilePath());
            }));
        }

        private void ShowSuccessDialog(State<StateType> state)
        {
            _progressWindow.Invoke(new Action(delegate
            {
                // Any error or fatal entry logged during the run turns the result into a warning
                // that offers the log file; otherwise a plain success message is shown over the
                // parent window.
                if (Log.ErrorMessageCount +
                    Log.FatalMessageCount > 0)
                {
                    var log =
                        Log.GetLogFilePath(
                            showDialog: true);
                    UIHelper.ShowMessage(
                        Importer.Properties.Resources.UpdaterMsg_Warning,
                        Importer.Properties.Resources.UpdaterMsg_DialogTitle,
                        EMessageBoxIcon.Warning,
                        log);
                }
                else
                {
                    UIHelper.ShowMessage(
                        _parentWindow,
                        Importer.Properties.Resources.UpdaterMsg_Success,
                        Importer.Properties.Resources.UpdaterMsg_DialogTitle);
                }
            }));
        }

        #endregion

        #region Updater Implementation
        protected void StateChanged(State<StateType> state)
        {
            // Failed closes the progress window and shows the error. Success first pushes the
            // final caption and percentage, then shows the result. Every other state only updates
            // the progress window.
            switch (state.Type)
            {
                case StateType.Failed:
                    ShowErrorDialog(state);
                    break;
                case StateType.Success:
                    UpdateProgressDialog(state.Message, state.Progress);
                    // Blocks the calling thread for 600 ms so the final progress value stays
                    // visible before the result dialog appears.
                    Thread.Sleep(600);
                    ShowSuccessDialog(state);
                    break;
                default:
                    UpdateProgressDialog(state.Message, state.Progress);
                    break;
            }
        }

        /// <summary>
        /// If the view closes without a document, this returns without cancelling; DoUpdate then
        /// sees the null field and stops. A failed property lookup informs the user and cancels.
        /// Otherwise the user confirms the listed properties or cancels.
        /// </summary>
        private void BeforeUpdate(Updater updater, string modelSourceId)
        {
            var view = new UI.Views.UpdatePropertiesView(_partNumber, _fileName, BomApi, ch);
            view.ShowInTaskbar = UIHelper.ShowInTaskbar;
            view.Topmost = UIHelper.KeepTopmost;
            view.ShowDialog();
            _inventoryDocument = view.SelsaRixDocument;
            if (_inventoryDocument == null)
            {
                return;
            }
            // The result carries a status flag and the property names that are listed in the
            // confirmation message below.
            var properties = GetPropertiesWhichCanBeUpdated(modelSourceId);
            if(!properties.status)
            {
                UIHelper.ShowMessage(
                    String.Format("Unable to find properties to be updated, it is likely that the item you want to update has been created outside the {0}",
                    ConfigurationHelper.GetSourceProductName(ch)),
                    icon: EMessageBoxIcon.Information);
                updater.Cancel();
                return;
            }
            // Puts each property name on its own line of the message.
            var propertylist = String.Join("\n",properties.properties);

            var msg = new StringBuilder();
            msg.AppendLine(String.Format("The following properties will be updated and/or created in this {0} file.", 
                ConfigurationHelper.GetSourceProductName(ch)));
            msg.AppendLine();
            msg.Append(propertylist);
            // Passing null as the owner means this dialog is not tied to _parentWindow, unlike the
            // success message.
            if (!UIHelper.ShowYesNoDialog(null,
                    msg.ToString(),
                    "[SelsaRix]", "&Ok", "&Cancel"))
            {
                updater.Cancel();
            }
        }
        /// <summary>
        /// Builds every part-number-keyed set from the document and keeps the ones whose key
        /// matches _partNumber ignoring case. Example: with _partNumber "ab-100" and rows keyed
        /// "AB-100" and "XY-2", the result is only {"AB-100": [...]}. The keys themselves are
        /// stored case-sensitively, so two rows whose part numbers differ only by case would both
        /// match.
        /// </summary>
        protected override Dictionary<string, List<BOMProperty>> GetPropertiesToBeUpdated(string modelSourceId)
        {
            Dictionary<string, List<BOMProperty>> elementList = new Dictionary<string, List<BOMProperty>>();
            ResolveElementListCollection(elementList, _inventoryDocument);
            return elementList.Where(e => e.Key.Equals(_partNumber, StringComparison.InvariantCultureIgnoreCase))
                .ToDictionary(x => x.Key, y => y.Value);
        }
        protected override void DoUpdateInternal(string modelSourceId)
        {
            var bomElements = GetPropertiesToBeUpdated(modelSourceId);

            // Progress is set to 20% before the empty check, so even a failed run has moved past
            // initialization.
            ChangeState("Updating model", 20);

            // An empty result reports Failed, which StateChanged turns into the error dialog.
            if (bomElements == null
                || bomElements.Count  == 0)
            {
                Log.Debug("PartUIUpdater.UpdateModel(). Nothing to update. modelSourceId:'{0}'.", modelSourceId);
                ChangeState("Nothing to update. Inventory document is empty or contains only non-geometric elements", StateType.Failed);
                return;
            }

            Log.Debug("PartUIUpdater.UpdateModel(). Inventory document has been parsed. modelSourceId:'{0}'. elements found:'{1}'", modelSourceId, bomElements.Count);

            // Only the first matching set is applied; any further case-variant match is ignored.
            var kvp_firstOrDefault = bomElements.FirstOrDefault();
            foreach (BOMProperty bomProperty in kvp_firstOrDefault.Value)
            {
                #region Check Cancelation State
                // Checked before each property; returning here skips the Success state, so no
                // success dialog is shown for a cancelled run.
                if (IsCancellationRequested)
                {
                    return;
                }
                #endregion
                Log.Debug("PartUIUpdater.UpdateModel(). Updating property:'{1}'. modelSourceId:'{0}'.", modelSourceId, bomProperty);

                #region Update Singular Property
                UpdateProperty(modelSourceId, bomProperty);
                #endregion
            }
            // Reached only when every property was processed; a cancelled run returns earlier and
            // leaves this option as it was.
            ch.AllowPropertyCreationIfNotExist = false;
            ChangeState("Successfully updated", 100, StateType.Success);
        }
        /// <summary>
        /// Returns without showing anything when BeforeUpdate produced no document.
        /// </summary>
        protected override void DoUpdate(string modelSourceId)
        {
            if (_inventoryDocument == null)
            {
                return;
            }
            #region Progress Dialog

            _progressWindow = new ProgressDialog();
            _progressWindow.SetMaxProgressQuantity(100);
            _progressWindow.SetCaptionText("Initialization");
            _progressWindow.SetCurrentProgressValue(0);
            _progressWindow.ShowCancelButton();

            #region Register Handlers

            // The cancel button reports the Canceled state and then requests cancellation, which
            // DoUpdateInternal checks between properties.
            _progressWindow.Canceled += delegate
            {
                ChangeState("Canceling", StateType.Canceled);
                Cancel();
            };

            // The window closes as soon as the worker finishes, whether the update succeeded,
            // failed or was cancelled.
            _progressWindow.BackgroundWorker.RunWorkerCompleted += delegate
            {
                _progressWindow.Close();
            };

            // The worker starts only after the window is shown, so its handle exists for the
            // ReportProgress and Invoke calls made during the update.
            _progressWindow.Shown += delegate
            {
                _progressWindow.BackgroundWorker.RunWorkerAsync();
            };

            _progressWindow.BackgroundWorker.DoWork += delegate
            {
                // The base update runs on the worker's thread, not on the thread that opened the
                // dialog.
                base.DoUpdate(modelSourceId);
            };

            #endregion

            // Blocks until the progress window closes; WindowWrapper makes the host window the
            // owner.
            _progressWindow.ShowDialog(new WindowWrapper(_parentWindow));

            #endregion
        }

        /// <summary>
        /// Turns the document's rows into property lists keyed by each row's part number value,
        /// adding to elementList. A row is used only if it has geometric reference data with a
        /// SourceId. Each cell's column id must be found in Columns and that column must have a
        /// name. Within a row, the first cell for a given column name wins. Example: a geometric
        /// row with "Part Number"="AB-100" and "Material"="Steel" adds elementList["AB-100"]
        /// holding both properties.
        /// </summary>
        private void ResolveElementListCollection(Dictionary<string, List<BOMProperty>> elementList
            , SelsaRixDocument inventoryDocument)
        {
            #region Check Required Parameter

            if (elementList == null)
            {
                throw new ArgumentNullException("elementList is not initialized");
            }

            #endregion
            #region Check Inventory Document

            // A missing, empty or column-less document, or one without geometric rows, leaves
            // elementList unchanged and so yields an empty update.
            if (inventoryDocument == null)
            {
                Log.Warn("Updater.ParseDOMDocument(). Incorrect BOM.");
                return;
            }

            if (inventoryDocument.Data == null ||
                inventoryDocument.Data.Count == 0)
            {
                Log.Debug("Updater.ParseDOMDocument(). BOMDocument is empty");
                return;
            }

            #endregion

            string bomId = inventoryDocument.Id;
            string bomName = inventoryDocument.Name;

            Dictionary<string, Column> bomProperties = inventoryDocument.Columns;
            if (bomProperties == null || bomProperties.Count == 0)
            {
                Log.Warn("Updater.ParseDOMDocument(). BOM properties is not defined. bomName:'{0}'. bomId:'{1}'", bomName, bomId);
                return;
            }

            // Maps row id to its geometric part data, keeping only reference entries that have it;
            // rows absent from this map are skipped below.
            Dictionary<string, GeometricalPartNumbers> geometricalRows = inventoryDocument?.ReferenceData?
                .Where(rd => rd.Value?.GeometricalPartNumbers != null)
                .ToDictionary(rd => rd.Key, rd => rd.Value.GeometricalPartNumbers);
            if (geometricalRows == null || geometricalRows.Count == 0)
            {
                Log.Warn("Updater.ParseDOMDocument(). Geometric elements is not defined. bomName:'{0}'. bomId:'{1}'", bomName, bomId);
                return;
            }

            foreach (KeyValuePair<string, Dictionary<string, string>> row in inventoryDocument.Data)
            {
                string rowId = row.Key;
                if (rowId == null)
                {
                    Log.Warn(
                        "Updater.ParseDOMDocument(). RowId is null. bomName '{0}' bomId: '{1}'",
                        bomName, bomId);
                    continue;
                }
                // Non-geometric rows are logged only at debug level because they are expected in a
                // document.
                if (!geometricalRows.TryGetValue(rowId, out GeometricalPartNumbers gRow))
                {
                    Log.Debug(
                        "Updater.ParseDOMDocument(). Skip non geometric item. rowId:'{2}'. bomName:'{0}'. bomId:'{1}'.",
                        bomName, bomId, rowId);
                    continue;
                }
                string elementSourceId = gRow.SourceId;
                if (elementSourceId == null)
                {
                    Log.Warn(
                        "Updater.ParseDOMDocument(). elementSourceId is null. bomName '{0}' bomId: '{1}', rowId: '{2}'",
                        bomName, bomId, rowId);
                    continue;
                }

                // Keyed by column name, so two columns that share a name collapse to the first one
                // met.
                Dictionary<string, BOMProperty> propertiesSet = new Dictionary<string, BOMProperty>();

                Log.Debug("Updater.ParseDOMDocument(). Start parsing row:'{3}'. bomName:'{0}'. bomId:'{1}'. rowId:'{2}'. type:'{4}'", 
                    bomName, bomId, rowId, elementSourceId, gRow.Type);

                foreach (KeyValuePair<string, string> kvp in row.Value)
                {
                    string colId = kvp.Key;
                    string value = kvp.Value;
                    if (colId == null)
                    {
                        Log.Warn(
                            "Updater.ParseDOMDocument(). ColId is null. bomName '{0}' bomId: '{1}', elementSourceId '{2}'",
                            bomName, bomId, elementSourceId);
                        continue;
                    }
                    // A cell whose column id is not among the document's columns is dropped with a
                    // warning.
                    if (!bomProperties.TryGetValue(colId, out Column currentColumn))
                    {
                        Log.Warn("Updater.ParseDOMDocument(). Incorrect column id:'{3}'. value:'{4}'. bomName:'{0}'. bomId:'{1}'. rowId:'{2}'.", 
                            bomName, bomId, rowId, colId, value);
                        continue;
                    }
                    string columnName = currentColumn.Name;
                    if (columnName == null)
                    {
                        Log.Warn(
                            "Updater.ParseDOMDocument(). ColName is null. bomName '{0}' bomId: '{1}', sourceId '{2}', colId '{3}'",
                            bomName, bomId, elementSourceId, colId);
                        continue;
                    }

                    string propertyId = currentColumn.SourcePropertyId;
                    if (propertiesSet.ContainsKey(columnName))
                    {
                        Log.Warn("Updater.ParseDOMDocument(). Skip duplicated property id:'{3}'. name:'{4}' value:'{5}'. bomName:'{0}'. bomId:'{1}'. rowId:'{2}'.", bomName, 
                            bomId, rowId, propertyId, columnName, value);
                        continue;
                    }

                    // The property type is derived from the column's DataType through
                    // GetBOMPropertyType.
                    EBOMPropertyType bomPropertyType = GetBOMPropertyType(currentColumn?.DataType);
                    BOMProperty bomProperty = new BOMProperty()
                    {
                        Id = propertyId,
                        Name = columnName,
                        Value = value,
                        Type = bomPropertyType
                    };

                    propertiesSet.Add(columnName, bomProperty);

                    Log.Debug("Updater.ParseDOMDocument(). Property added. id:'{3}'. name:'{4}' value:'{5}'. type:'{6}'. bomName:'{0}'. bomId:'{1}'. rowId:'{2}'.", bomName, 
                        bomId, rowId, propertyId, columnName, value, currentColumn.DataType);
                }

                #region Add Set To Dictionary
                if (propertiesSet.Count > 0)
                {
                    // The row must have a "Part Number" column, matched ignoring case. If it has
                    // none, the row is skipped. Only the first row with a given part number is
                    // kept.
                    BOMProperty bomProperty = propertiesSet.Values.ToList().FirstOrDefault(p => String.Equals(p.Name, "Part Number", StringComparison.InvariantCultureIgnoreCase));
                    if (bomProperty == null || elementList.ContainsKey(bomProperty.Value))
                    {
                        Log.Warn("Updater.ParseDOMDocument(). Skip row without part number or with duplicated part number. bomName:'{0}'. bomId:'{1}'. rowId:'{2}'.",
                            bomName, bomId, rowId);
                        continue;
                    }
                    // The part number value becomes the key that GetPropertiesToBeUpdated filters
                    // on; the ContainsKey check above uses the dictionary's default case-sensitive
                    // comparison.
                    elementList.Add(bomProperty.Value, propertiesSet.Values.ToList());

                    Log.Debug("Updater.ParseDOMDocument(). Property set assign to element. row:'{3}'. bomName:'{0}'. bomId:'{1}'. rowId:'{2}'. type:'{4}'",
                        bomName, bomId, rowId, elementSourceId, gRow.Type);
                }

                #endregion
            }
        }

        /// <summary>
        /// Each property is written through Invoke on the progress window's thread; the worker
        /// waits until the base update for that property returns.
        /// </summary>
        protected override void UpdateProperty(string elementSourceId, BOMProperty property)
        {
            _progressWindow.Invoke(new Action(delegate
            {
                base.UpdateProperty(elementSourceId, property);
            }));
        }

        #endregion
    }
}
