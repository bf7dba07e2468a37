/*
 * Runs the base import behind a modal progress dialog and reports each outcome to the user.
 * DoImportInternal creates a cancellation token source and a ProgressDialog. When the dialog is
 * shown, it captures the UI SynchronizationContext and starts the dialog's background worker,
 * which runs the base import. State changes raised through the subscribed events are marshaled
 * through that captured context to update the progress bar or to open the error or success
 * dialogs. The configuration, connection and access checks cancel the import and show a message
 * when they fail. When a dialog sets the retry flag, another run starts after the progress dialog
 * closes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.Importer.Model;
using SelsaRix.InternalLogger;
using SelsaRix.GarmeTia;
using SelsaRix.GarmeTia.Models.SelsaRixDocument;
using SelsaRix.Serializer;
using SelsaRix.UI;
using SelsaRix.UI.Properties;
using SelsaRix.UI.WPF.Dialogs;
using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.Importer.Helpers;
using SelsaRix.Importer.Model;
using SelsaRix.InternalLogger;
using SelsaRix.GarmeTia;
using SelsaRix.GarmeTia.Models.SelsaRixDocument;
using SelsaRix.GarmeTia.Models.User;
using SelsaRix.UI;
using SelsaRix.UI.WPF.Dialogs;
using ProgressDialog = SelsaRix.UI.WPF.Dialogs.ProgressDialog;

namespace SelsaRix.Importer
{
    public class UIImporter : Importer, IDisposable
    {
        /// <summary>
        /// Native handle of the host window. A value of zero makes ParentWindow look up the current
        /// process window on first use.
        /// </summary>
        private IntPtr _parentWindow;
        /// <summary>
        /// Replaced by every DoImportInternal run. While it exists, it owns configuration error
        /// messages, and Dispose releases the one from the latest run.
        /// </summary>
        private ProgressDialog _progressWindow;
        /// <summary>
        /// Also created per run, so CancelImport does nothing until DoImportInternal has run at
        /// least once.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Passed unchanged to the success message box in ShowSuccessDialog and may be null.
        /// </summary>
        private EventHandler _onSuccessDialogShown;
        /// <summary>
        /// Forwarded to the success message box as well.
        /// </summary>
        private bool closeEndDialogOnMouseClick;

        /// <summary>
        /// Set from a StructureCreatedDialog's RetryOperation. DoImportInternal reads it after the
        /// progress dialog closes, clears it and runs again.
        /// </summary>
        protected bool _retryImport;

        public bool UpdatingExistingDocument { get; set; }

        private WindowWrapper ParentWindow
        {
            get
            {
                // A zero handle from the constructor falls back to the current process window, and
                // the result is cached. If that lookup also returns zero, it is repeated on every
                // access.
                if (IntPtr.Zero == _parentWindow)
                {
                    _parentWindow = SelsaRix.GarmeTia.Utils.GetCurrentProcessWindowHandle();
                }
                return (WindowWrapper)_parentWindow;
            }
       }

        /// <summary>
        /// Both long-handle overloads chain to this constructor, so every instance gets the four
        /// event subscriptions made here.
        /// </summary>
        public UIImporter(IntPtr hwnd, ConfigurationModel configuration, SerializerContext serializerContext, EntityExtractorDelegat extractorHandler, EventHandler onSuccessDialogShown = null, bool closeEndDialogOnMouseClick = false)
            :base(configuration, serializerContext, extractorHandler)
        {
            _parentWindow = hwnd;
            _onSuccessDialogShown = onSuccessDialogShown;
            this.closeEndDialogOnMouseClick = closeEndDialogOnMouseClick;
            // StateChanged is what turns base-class state reports into progress updates and result
            // dialogs.
            OnStateChanged += StateChanged;
            OnBOMSerialized += BOMSerialized;
            OnBOMImported += BOMImported;
            // CheckServiceUser returns false only when the user declines the uploader account
            // prompt.
            OnBeforeImport += CheckServiceUser;
        }

        #region Construstors to support VBA
        /// <summary>
        /// Contructor is used to support VBA (special overload because VBA can't deal with bigger than int pointer)
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="configuration"></param>
        /// <param name="serializerContext"></param>
        /// <param name="extractorHandler"></param>
        public UIImporter(long hwnd, ConfigurationModel configuration, SerializerContext serializerContext, EntityExtractorDelegat extractorHandler)
            : this((IntPtr)hwnd, configuration, serializerContext, extractorHandler)
        {

        }
        #endregion

        #region Constructors to support Excel

        /// <summary>
        /// This constructor is mainly to support Excel
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="configuration"></param>
        /// <param name="serializerContext"></param>
        /// <param name="extractorHandler"></param>
        public UIImporter(long hwnd, ConfigurationModel configuration, SerializerContext serializerContext, EntityExtractorDelegat extractorHandler, BomOrderProviderDelegate orderExtractor, CheckDocumentSize checkDocumentSize)
            : this(new IntPtr(hwnd), configuration, serializerContext, extractorHandler)
        {
            // These two handlers are assigned after chaining, so they are set when the constructor
            // returns and before any import can run.
            _bomOrderExtractorHandler = orderExtractor;
            _checkDocumentSizeHandler = checkDocumentSize;
        }

        #endregion

        #region Implementation of IDisposable

        /// <summary>
        /// Either object can be null if no import ran. Only the objects from the most recent run
        /// are held here.
        /// </summary>
        public void Dispose()
        {
            if (_progressWindow != null)
            {
                _progressWindow.Dispose();
            }

            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Dispose();
            }
        }

        #endregion

        public void CancelImport()
        {
            // Before the first DoImportInternal there is no token source, so the call neither
            // cancels nor reports a Canceled state.
            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Cancel();
                // The token is cancelled first, and the Canceled state is reported afterwards.
                ChangeState("Canceling", StateType.Canceled);
            }
        }

        protected override void ThrowIfCancellationRequested()
        {
            base.ThrowIfCancellationRequested();
        }

        protected override bool CheckConfiguration()
        {
            bool result = base.CheckConfiguration();
            if (!result)
            {
                CancelImport();

                // While a run's progress dialog exists, it owns the error box; otherwise the host
                // window does.
                var parentWindow = _progressWindow != null ? (WindowWrapper)_progressWindow : ParentWindow;
                UIHelper.ShowConfigurationError(parentWindow, Resources.msg_AuthTitle, Resources.msg_AuthDetailsNotFulfilled, Configuration);
            }

            return result;
        }

        public override bool CheckConnection()
        {
            bool result = base.CheckConnection();
            if (!result)
            {
                CancelImport();
                var parentWindow = _progressWindow != null ? (WindowWrapper)_progressWindow : ParentWindow;
                // Same handling as CheckConfiguration, but the message says the credentials are
                // wrong rather than incomplete.
                UIHelper.ShowConfigurationError(parentWindow, Resources.msg_AuthTitle, Resources.msg_AuthDetailsWrong, Configuration);
            }

            return result;
        }

        public override bool CheckAccess()
        {
            // Trial accounts are turned away before the base access check runs. They get a license
            // prompt with no owner window that links to the trial sign-up page, or an empty link
            // if building it failed.
            if (CheckIfTrialAccount())
            {
                CancelImport();
                UIHelper.ShowLicenseError(null, GetTrialLink(), "[SelsaRix]: License Required", null);
                return false;
            }

            bool result = base.CheckAccess();
            if (!result)
            {
                CancelImport();
                UIHelper.ShowWarningMessage(Resources.msg_AccessError, Resources.msg_AccessTitle);
            }

            return result;
        }

        /// <summary>
        /// Returns true for a legacy license without calling handler. For a seat-based license,
        /// handler gets the same result that is returned. Any other license type, or an exception
        /// (which is logged), returns false without calling handler.
        /// </summary>
        public override bool CheckLicense(Action<bool, ConfigurationModel> handler, Action<ConfigurationModel> wmLicenseHandler = null)
        {
            try
            {
                // Each call builds a new web service client from the current credentials and
                // stores it in _api.
                _api = new SelsaRixWebService(_configuration.UserLogin, _configuration.UserPassword, _configuration.UrlApi);

                Profile profile = _api.GetUserProfileInfo();

                // Disable license check
                if (SelsaRix.GarmeTia.Utils.IsLegacyLicense(profile))
                    return true;

                // Implementation of new License module
                if (SelsaRix.GarmeTia.Utils.IsSeatBasedLicense(profile))
                {
                    if (!GarmeTia.Utils.IsPlmLicenseAvailable(profile))
                    {
                        // Without a PLM license the WM settings are switched off, and
                        // wmLicenseHandler, when given, receives the changed configuration.
                        _configuration.WMEnableSettings = false;
                        wmLicenseHandler?.Invoke(_configuration);
                    }

                    // Check if the user is occupying a seat
                    if (!GarmeTia.Utils.IsSeatAvailable(Configuration, profile))
                    {
                        // seat is not available, prompt the user to buy one
                        if (!UIHelper.ShowSeatLicenseWarning(_parentWindow, _api, profile, Configuration))
                        {
                            // If the user declines to take a seat, any open license session is
                            // deleted on the server. FpId and the flag are cleared so the
                            // configuration matches that deleted session.
                            if (Configuration.LicenseSessionEnabled)
                            {
                                _api.DeleteSession(false, Configuration.FpId, ConfigurationHelper.GetCadSystemDisplayName(Configuration));
                                Configuration.FpId = null;
                                Configuration.LicenseSessionEnabled = false;
                            }

                            handler(false, _configuration);
                            return false;
                        }
                    }

                    // make license check: check if user is another concurrent session of that user to support licesing
                    bool isLicenseAvailable = GarmeTia.Utils.CheckLicenseSession(_api, _configuration, UIHelper.ShowLicenseNotAvailableMessage);
                    // The session check may show a license-not-available message through the
                    // callback passed in.
                    handler(isLicenseAvailable, _configuration);
                    return isLicenseAvailable;
                }

                return false;
            }
            catch (Exception ex)
            {
                Log.Warn("UIImporter.CheckLicense(). Failed to perform license check: '{0}'", ex.Message);
            }

            return false;
        }

        private string GetTrialLink()
        {
            // Any exception while building the URL yields an empty string instead, so CheckAccess
            // still has a link argument to pass.
            try
            {
                return SelsaRix.GarmeTia.Utils.GetSelsaRixUrl(_configuration.UrlApi, "/trial-sign-up");
            }
            catch (Exception) { }

            return string.Empty;
        }

        /// <summary>
        /// For a BOM, the header reads "Updating BOM in SelsaRix" when UpdatingExistingDocument is
        /// true and "Creating BOM in SelsaRix" otherwise.
        /// </summary>
        private string GetHeaderText()
        {
            // Catalog and single-item imports get fixed headers, so UpdatingExistingDocument
            // matters only for the remaining types.
            if (Configuration.BOMtype == EBOMType.PartCatalog)
                return "Creating Catalog in SelsaRix";
            if (Configuration.BOMtype == EBOMType.SingleItem)
                return "Sending Item to SelsaRix";
            return "" + (UpdatingExistingDocument ? "Updating" : "Creating") + " BOM in SelsaRix";
        }

        /// <summary>
        /// The order of steps matters. The dialog is configured, handlers are attached, and then
        /// ShowDialog blocks. When the dialog is shown, the worker starts; when the worker
        /// completes, the dialog closes; after that the retry flag is checked. Returns true
        /// whatever the import outcome, which reaches the user only through dialogs.
        /// </summary>
        protected override bool DoImportInternal()
        {
            // Each run, retries included, gets a new source, so a token cancelled in an earlier
            // run does not cancel the next.
            _cancellationTokenSource = new CancellationTokenSource();
            CancellationToken = _cancellationTokenSource.Token;

            _progressWindow = new ProgressDialog();
            // Only SolidWorks add-in configurations pass false here.
            _progressWindow.SetProgressBarMode(!(Configuration is ConfigurationModelSolidWorksAddIn));
            _progressWindow.SetCurrentProgressValue(0);
            // Progress is reported on a 0–100 scale, starting at 0.
            _progressWindow.SetMaxProgressQuantity(100);
            _progressWindow.SetCaptionText("Initialization");
            _progressWindow.SetHeader(GetHeaderText());
            _progressWindow.ShowCancelButton();

            // Is needed for Excel
            _progressWindow.SetParent(ParentWindow.Handle);

            // Runs on the worker thread. Exceptions are caught here so the worker always completes
            // and RunWorkerCompleted closes the dialog. Cancellation is logged at debug level, and
            // other failures log only their message.
            _progressWindow.BackgroundWorker.DoWork += (s, e) =>
            {
                try
                {
                    if (Configuration is ConfigurationModelNX)
                    {
                        // NX API has to execute in main thread
                        _progressWindow.Invoke( new Action(() =>
                        {
                            // Invoke blocks the worker until the base import has finished on the
                            // dialog's thread, so the worker does not complete early.
                            base.DoImportInternal();
                          }));
                    }
                    else
                    {
                        base.DoImportInternal();
                    }
                }
                catch (OperationCanceledException)
                {
                    Log.Debug("Import has been canceled");
                }
                catch (Exception ex)
                {
                    Log.Warn("Failed to import document. Message: '{0}'", ex.Message);
                }
            };

            _progressWindow.BackgroundWorker.RunWorkerCompleted += (s, e) =>
            {
                // Closing the dialog makes ShowDialog below return, which is what lets the retry
                // check run.
                _progressWindow.Close();
            };

            _progressWindow.Shown += (s, e) =>
            {
                // The worker starts only after the dialog is shown, so the captured context
                // belongs to the dialog's UI thread. Every ExecuteAsync and Send in StateChanged
                // and ShowSuccessDialog depends on this value being set first.
                SynchronizationContext = SynchronizationContext.Current;
                _progressWindow.BackgroundWorker.RunWorkerAsync();
            };

            _progressWindow.Canceled += (s, e) =>
            {
                // The Cancel button reports the Canceled state before cancelling the token, the
                // reverse of CancelImport.
                ChangeState("Canceling", StateType.Canceled);
                _cancellationTokenSource.Cancel();
            };

            _progressWindow.ShowDialog();

            // Reported entities and State are reset so the retry starts clean. The retry runs as a
            // nested call, and its result is not used.
            if (_retryImport)
            {
                ErrorReporter.ClearEntities();
                State = new State<StateType>();
                _retryImport = false;
                // Perform Import again if user clicks "Retry"
                DoImportInternal();
            }

            return true;
        }

        void UpdateProgressDialog(State<StateType> state)
        {
            // Called through the captured context, so the dialog is updated on its own thread.
            _progressWindow.SetProgressBarState(state.Message, state.Progress, state.ProcessedItemCount, state.CurrentItemName, state.ThumbnailContext, state.FileContext);
        }

        void StateChanged(State<StateType> state)
        {
            switch (state.Type)
            {
                // A failure shows only the error dialog and sends no final progress update.
                case StateType.Failed:
                    {
                        SynchronizationContext.ExecuteAsync(ShowErrorDialog, state.Message);
                    }
                    break;

                case StateType.Success:
                    {
                        // The final progress values are handed to the context before the success
                        // dialog.
                        SynchronizationContext.ExecuteAsync(UpdateProgressDialog, state);
                        SynchronizationContext.ExecuteAsync(ShowSuccessDialog, state.Message);
                    }
                    break;

                // Pending and every other state type, Canceled included, only update the progress
                // bar.
                case StateType.Pending:
                default:
                    {
                        SynchronizationContext.ExecuteAsync(UpdateProgressDialog, state);
                    }
                    break;
            }
        }

        void BOMSerialized(string json)
        {
            // A null or empty JSON result is treated as a model with no parts. The warning box
            // includes the log file path, and the import is cancelled after the message call
            // returns.
            if (string.IsNullOrEmpty(json))
            {
                string errMessage = "The model does not appear to have any parts available. SelsaRix requires at least one part to create a BOM.\n\n\n\n" +
                                    "Note that SelsaRix ignores suppressed parts. Please check that you have at least one unsuppressed part.";

                UIHelper.ShowMessage(ParentWindow, errMessage, "No parts found", EMessageBoxIcon.Warning, Log.GetLogFilePath());

                CancelImport();
            }
        }

        void BOMImported(SelsaRixDocument bomDocument)
        {
            // A DocumentUpdatedVersion of 0 counts as created, anything else as updated. For
            // example, version 0 with the name "Frame" gives "Frame created successfully".
            var actionName = bomDocument.DocumentUpdatedVersion == 0 ? "created" : "updated";
            var message = $"{bomDocument.Name} {actionName} successfully";
            var url = SelsaRix.GarmeTia.Utils.PrepareBOMDocumentLink(Configuration.UrlApi.GetAppUrlByApiUrl(), bomDocument.Id, Configuration.BOMtype);

            SelsaRix.GarmeTia.Utils.RunMonitorBalloonTip(message, url);
        }

        void ShowErrorDialog(string msg)
        {
            // SolidWorks add-ins get a StructureCreatedDialog in error form, whose Retry choice
            // sets _retryImport. Other hosts get a plain error box, which offers no retry.
            if (Configuration is ConfigurationModelSolidWorksAddIn)
            {
                var iLogPath = Log.GetLogFilePath1();
                StructureCreatedDialog win = new StructureCreatedDialog(_configuration.BOMtype, msg, null, fileName, iLogPath);
                win.ShowDialog();
                _retryImport = win.RetryOperation;
            }
            else
            {
                UIHelper.ShowMessage(ParentWindow, msg, "Application Error", EMessageBoxIcon.Error, Log.GetLogFilePath());
            }
        }

        void ShowSuccessDialog(string msg)
        {
            if (!(Configuration is ConfigurationModelSolidWorksAddIn))
            {
                // The label comes from the first imported document: "Catalog: " when its
                // DocumentType is "ItemsDocument", otherwise "Part Number: ".
                var title = ImportedDocuments.FirstOrDefault().DocumentType != "ItemsDocument" ? "Part Number: " : "Catalog: ";
                // Each row is a (text, link, label) tuple. A name row with no link and a monitor
                // status row are appended after the document rows.
                var documentLinks = GenerationImportedBoMExtLinks(ImportedDocuments).Select(s => new Tuple<string, string, string>(s.Item1, s.Item2, title)).ToList();
                documentLinks.Add(new Tuple<string, string, string>(ImportedDocumentsName, string.Empty, "Name: "));
                documentLinks.Add(new Tuple<string, string, string>("click to display", "SelsaRixMonitor", "File upload status: "));

                // Any logged warning, error or fatal message selects the warning variant. For
                // example, 1 warning with 0 errors and 0 fatals gives a sum of 1, which is not
                // zero. In that case the row list is passed through Log.GetLogFilePath before it
                // is shown.
                if (Log.WarnMessageCount + Log.ErrorMessageCount + Log.FatalMessageCount != 0)
                {
                    documentLinks = Log.GetLogFilePath(documentLinks);
                    var contentMessage = $"{msg}, but there are errors during export. Click the links below to open your documents:";

                    UIHelper.ShowMessage(ParentWindow, contentMessage, "Export completed with warning", EMessageBoxIcon.Warning, documentLinks, null,  _onSuccessDialogShown, closeEndDialogOnMouseClick);
                }
                else
                {
                    var contentMessage = $"{msg}! Click the links below to open your documents:";

                    UIHelper.ShowMessage(ParentWindow, contentMessage, "Export completed", EMessageBoxIcon.Information, documentLinks, null, _onSuccessDialogShown, closeEndDialogOnMouseClick);
                }
            }
            else
            {
                // The SolidWorks path splits reported entities by status. Skipped items go to one
                // list, and items whose derivative file generation failed go to another, where
                // IsFile is set.
                var reportedEntities = ErrorReporter.GetReportedItemsAsList();

                var skippedEntities = reportedEntities
                    .Where(i => i.Status == SkippedEntity.ItemStatus.Skipped)
                    .Select(i => new SkippedComponent()
                    {
                        FileName = i.FileName,
                        Reason = i.Reason.GetDisplayName(),
                        Status = i.Status.GetDisplayName()
                    }).ToList();

                var generationFailedEntities = reportedEntities
                    .Where(i => i.Status == SkippedEntity.ItemStatus.DerivativeFileGenerationFailed)
                    .Select(i => new SkippedComponent()
                    {
                        FileName = i.FileName,
                        Reason = i.Reason.GetDisplayName(),
                        Status = i.Status.GetDisplayName(),
                        IsFile = i.Status == SkippedEntity.ItemStatus.DerivativeFileGenerationFailed
                    }).ToList();

                var link = GetImportedBoMExtLink(ImportedDocuments.FirstOrDefault());

                // True only when the first imported document has version 0.
                bool newStructureCreated = ImportedDocuments.First().DocumentUpdatedVersion != 0 ? false : true;
                var items = new List<ItemViewModel>();

                // list only if more than 1 items were added
                if (importedTopLevelItems.Count > 1)
                {
                    // Each tuple maps Item1 to the part number and Item2 to the catalog name, and
                    // Item3 is an id turned into a link. When the count is 1 or less, the list is
                    // left as it is.
                    items = importedTopLevelItems.Select(i => new ItemViewModel()
                    {
                        PartNumber = i.Item1,
                        CatalogName = i.Item2,
                        CatalogUrl = GetImportedBoMExtLink(i.Item3)
                    }).ToList();

                    // Cleared after copying, so the next run collects its own top-level items.
                    importedTopLevelItems = new List<Tuple<string, string, string>>();
                }

                StructureCreatedDialog dialog = new StructureCreatedDialog(Configuration.BOMtype, newStructureCreated,
                    _configuration.SelsaRixInInnerBrowser, link, fileName, partNumber, description, partsCount,
                    assembliesCount, filesPreparedForUpload, thumbnailsPreparedForUpload, skippedEntities,
                    generationFailedEntities, items);

                WindowInteropHelper helper = new WindowInteropHelper(dialog);
                // Makes the native host window the owner of the WPF dialog.
                helper.Owner = ParentWindow.Handle;

                // Send blocks until the dialog closes, so RetryOperation and SelsaRixInInnerBrowser
                // below are read after the user has answered.
                SynchronizationContext.Send((o) =>
                {
                    dialog.ShowDialog();
                }, null);

                _retryImport = dialog.RetryOperation;
                // The inner browser choice is written back to the configuration and stays there
                // for later runs of this importer.
                _configuration.SelsaRixInInnerBrowser = dialog.SelsaRixInInnerBrowser;
            }
        }

        List<Tuple<string, string>> GenerationImportedBoMExtLinks(List<SelsaRixDocument> bomDocuments)
        {
            // Returns one (name, link) pair per document, in input order. Returns null when the
            // configuration, API URL, document list or derived app URL is missing, and an empty
            // list for an empty input.
            if (_configuration == null || string.IsNullOrEmpty(_configuration.UrlApi) || bomDocuments == null)
                return null;
            var appUrl = _configuration.UrlApi.GetAppUrlByApiUrl();
            if (string.IsNullOrEmpty(appUrl))
                return null;
            List<Tuple<string, string>> links = new List<Tuple<string, string>>();
            foreach (var bomDocument in bomDocuments)
            {
                var link = SelsaRix.GarmeTia.Utils.PrepareBOMDocumentLink(appUrl, bomDocument.Id, _configuration.BOMtype);
                links.Add(new Tuple<string, string>(bomDocument.Name, link));
            }
            return links;
        }

        string GetImportedBoMExtLink(SelsaRixDocument bomDocument)
        {
            // Same checks as GenerationImportedBoMExtLinks, applied to a single document.
            if (_configuration == null || string.IsNullOrEmpty(_configuration.UrlApi) || bomDocument == null)
                return null;
            var appUrl = _configuration.UrlApi.GetAppUrlByApiUrl();
            if (string.IsNullOrEmpty(appUrl))
                return null;

            return SelsaRix.GarmeTia.Utils.PrepareBOMDocumentLink(appUrl, bomDocument.Id, _configuration.BOMtype);
        }

        string GetImportedBoMExtLink(string id)
        {
            // Same checks, keyed by a document id string; an empty id returns null.
            if (_configuration == null || string.IsNullOrEmpty(_configuration.UrlApi) || string.IsNullOrEmpty(id))
                return null;
            var appUrl = _configuration.UrlApi.GetAppUrlByApiUrl();
            if (string.IsNullOrEmpty(appUrl))
                return null;

            return SelsaRix.GarmeTia.Utils.PrepareBOMDocumentLink(appUrl, id, _configuration.BOMtype);
        }

        /// <summary>
        /// Runs before import and returns true in every case except when the user cancels the
        /// account prompt. Checks run in order: a non-Google Drive cloud, no SaveConfig callback,
        /// no uploader service name, or a case-insensitive name match each allow the import at
        /// once.
        /// </summary>
        bool CheckServiceUser()
        {
            if (_configuration.CloudType != ECloudType.GoogleDrive)
            {
                Log.Info($"Importer.CheckServiceUser(). User selected CloudType different from GoogleDrive.");
                return true;
            }
            if (SaveConfig == null)
            {
                Log.Info($"Importer.CheckServiceUser(). Callback for saving configuration is not defined");
                return true;
            }

            var uploaderServiceName = Helpers.Utils.GetSelsaRixUploaderServiceName();
            if (string.IsNullOrEmpty(uploaderServiceName))
            {
                Log.Info($"Importer.CheckServiceUser(). SelsaRixBackgroundUploader service has not been started");
                return true;
            }

            var cachedUploaderUserName = _configuration.ServiceUserName;
            if (string.Equals(uploaderServiceName, cachedUploaderUserName, StringComparison.InvariantCultureIgnoreCase))
            {
                Log.Info($"Importer.CheckServiceUser(). SelsaRixBackgroundUploader service name is equal to the name stored in the configuration, user name {uploaderServiceName}");
                return true;
            }

            try
            {
                // An empty or "LocalSystem" cached name is replaced silently by the service name,
                // and the configuration is saved without asking.
                if (string.IsNullOrEmpty(cachedUploaderUserName) || cachedUploaderUserName.Equals("LocalSystem"))
                {
                    Log.Info($"Importer.CheckServiceUser(). Cached user name is empty or default, assigning actual user name to cached user name {uploaderServiceName}");
                    _configuration.ServiceUserName = uploaderServiceName;
                    SaveConfig?.Invoke(_configuration);
                    return true;
                }

                // When a different account was stored before, the prompt shows that old name. OK
                // stores and saves the new name, and Cancel stops the export.
                if (!UIHelper.ShowYesNoDialog((WindowWrapper)_parentWindow, string.Format(Resources.msg_UploaderAccountChanged, cachedUploaderUserName), "[SelsaRix] - Warning", "&OK", "&Cancel", Resources.tooltip_UploaderAccountChanged))
                {
                    Log.Info($"Importer.CheckServiceUser(). User has cancelled BOM export");
                    return false;
                }
                _configuration.ServiceUserName = uploaderServiceName.ToString(); 
                SaveConfig?.Invoke(_configuration);
            }
            catch (Exception e)
            {
                // Any exception is only logged, and the method still returns true.
                Log.Error($"Importer.CheckServiceUser(). exception was thrown with message {e.Message}.");
            }
            return true;
        }
    }
}
