/*
 * Holds the state behind a dialog that reports the outcome of a BOM or catalog export, either a
 * critical failure or a completed create or update. The critical constructor sets IsCriticalIssue
 * and keeps the exception and log path. The results constructor stores the counts, the URL and the
 * lists of skipped and failed components. Most flags are plain properties or are computed from
 * those lists. Only the two toggle handlers raise change notifications, so other property changes
 * after construction are not announced. Commands close the window by setting its DialogResult,
 * open URLs or the mail client through the shell, copy error text, or export the log file.
 */
using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.GarmeTia;
using SelsaRix.UI.Commands;
using SelsaRix.UI.WPF.Commands;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;

namespace SelsaRix.UI.WPF.Dialogs
{
    public class StructureCreatedDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// Set only by the results constructor, so it is null in critical-failure mode; read by
        /// OpenDefaultBrowser.
        /// </summary>
        private readonly string bomOrInventoryURL;
        /// <summary>
        /// Set only by the critical constructor; ExportErrorLog returns early unless it names an
        /// existing file.
        /// </summary>
        private readonly string logFilePath;

        public List<ItemViewModel> ExportedItems { get; set; }

        /// <summary>
        /// Set by Retry before the window closes with false, so callers tell a retry apart from a
        /// cancel by this flag.
        /// </summary>
        public bool TryRetryOperation { get; set; }

        public string Status { get; set; }

        public bool IsCriticalIssue { get; set; }

        public string CriticalMessage { get; set; }

        public Exception CriticalException { get; set; }

        public bool ShowCriticalErrorSection { get; set; }

        /// <summary>
        /// Exception message and stack trace joined by a newline, or empty when there is no
        /// exception.
        /// </summary>
        public string ExtendedErrorInformation
        {
            get
            {
                if (CriticalException == null)
                {
                    return string.Empty;
                }

                return CriticalException.Message + "\n" + CriticalException.StackTrace;
            }
        }

        public string OperationName { get; set; }

        public string BOMType { get; set; }

        public string FileName { get; set; }

        public string PartNumber { get; set; }

        public string Description { get; set; }

        public int NumAssembliesProcessed { get; set; }

        public int NumPartsProcessed { get; set; }

        public int NumFilesPreparedForUpload { get; set; }

        public int NumImagesPreparedForUpload { get; set; }

        /// <summary>
        /// For example, 0 files and 2 images gives true.
        /// </summary>
        public bool AnyFilesUploading => NumFilesPreparedForUpload + NumImagesPreparedForUpload > 0;

        public bool ShowBOMInTaskPane { get; set; }

        public bool ShowWarningDetails { get; set; }

        public bool ShowErrorDetails { get; set; }

        /// <summary>
        /// True when at least one entity failed or was skipped; null lists count as zero.
        /// </summary>
        public bool AllosShowWarningOrErrorDetails => FailedToProcessEntitiesCount + SkippedComponentsCount > 0;

        /// <summary>
        /// Retry is offered for critical failures and for failed components, but not when
        /// components were only skipped.
        /// </summary>
        public bool ShouldShowRetryButton => IsCriticalIssue || SomeComponentsFailedToProcess;

        public string WarningDetailsText { get; set; }

        public List<SkippedComponent> SkippedComponents { get; }

        public List<SkippedComponent> FailedToProcessEntities { get; }

        public bool SomeComponentsWereSkipped => SkippedComponents != null && SkippedComponents.Count > 0;

        public bool SomeComponentsFailedToProcess => FailedToProcessEntities != null && FailedToProcessEntities.Count > 0;

        public bool IssuesHappenedDuringExport => SomeComponentsFailedToProcess || SomeComponentsWereSkipped;

        public int SkippedComponentsCount => SkippedComponents?.Count ?? 0;

        public int FailedToProcessEntitiesCount => FailedToProcessEntities?.Count ?? 0;

        /// <summary>
        /// Splits failed entities by IsFile: with 3 entries of which 1 is a file, this gives 2 and
        /// FailedToProcessFile gives 1.
        /// </summary>
        public int FailedToProcessComponentsCount => FailedToProcessEntities?.Count(c => !c.IsFile) ?? 0;

        public int FailedToProcessFile => FailedToProcessEntities?.Count(c => c.IsFile) ?? 0;

        /// <summary>
        /// Enabled only while error details are shown and at least one entity failed.
        /// </summary>
        public bool EnableContactSupport => ShowErrorDetails && FailedToProcessEntitiesCount > 0;

        /// <summary>
        /// Critical-failure mode: counts, lists and Status keep their defaults, so the list-based
        /// flags are false and retry stays available through IsCriticalIssue.
        /// </summary>
        public StructureCreatedDialogViewModel(
              EBOMType bomType
            , string criticalMessage
            , Exception exception
            , string fileName
            , string logFilePath)
        {
            BOMType = EBOMTypeToString(bomType);
            OperationName = EBOMTypeToOperationName(bomType);
            IsCriticalIssue = true;
            FileName = fileName;
            WarningDetailsText = "[View Error Details]";
            CriticalMessage = criticalMessage;
            CriticalException = exception;
            this.logFilePath = logFilePath;
        }

        public StructureCreatedDialogViewModel(
            EBOMType bomType,
            bool created,
            bool selsaRixInInnerBrowser,
            string bomUrl,
            string fileName,
            string partNumber,
            string description,
            int partsCount,
            int assembliesCount,
            int fileForUploadCount,
            int imagesForUploadCount,
            List<SkippedComponent> skippedComponents,
            List<SkippedComponent> failedToProcessComponents,
            List<ItemViewModel> items)
        {
            BOMType = EBOMTypeToString(bomType);

            Status = created ?
                "Created" :
                "Updated";

            ShowBOMInTaskPane = selsaRixInInnerBrowser;
            bomOrInventoryURL = bomUrl;
            FileName = fileName;
            PartNumber = partNumber;
            Description = description;
            NumPartsProcessed = partsCount;
            NumAssembliesProcessed = assembliesCount;
            NumFilesPreparedForUpload = fileForUploadCount;
            NumImagesPreparedForUpload = imagesForUploadCount;
            SkippedComponents = skippedComponents;
            FailedToProcessEntities = failedToProcessComponents;
            WarningDetailsText = "[View Warning Details]";
            
            // Failures outrank skips in the initial label, matching the labels the toggle handler
            // chooses.
            if (FailedToProcessEntitiesCount > 0)
            {
                WarningDetailsText = "[View Issues Details]";
            }

            ExportedItems = items;
        }

        public ICommand OpenSelsaRixMonitorCmd => new Command(() => Utils.RunMonitor(), null);

        public ICommand SelsaRixInBrowserCmd => new Command(OpenDefaultBrowser, null);

        public ICommand OkCmd => new RelayCommand<Window>(OnOk, null);

        public ICommand CancelCmd => new RelayCommand<Window>(OnCancel, null);

        public ICommand ViewHideWarningDetailsCmd => new Command(OnShowHideWarningDetails, null);

        public ICommand ContactSupportCmd => new Command(OnContactSupport, null);

        public ICommand ShowHideCriticalErrorInfoCmd => new Command(ShowHideCriticalErrorInfo, null);

        public ICommand ExportErrorLogCmd => new Command(ExportErrorLog, null);

        public ICommand CopyErrorToClipboardCmd => new Command(CopyErrorToClipboard, null);

        public ICommand RetryCmd => new RelayCommand<Window>(Retry, null);

        public ICommand OpenCatalogCmd => new RelayCommand<string>(OpenCatalog, null);


        /// <summary>
        /// No view model data is consumed, and saving always reports success.
        /// </summary>
        public override void Activate(ViewModelData viewModelData)
        {
        }

        public override bool SaveViewModelData()
        {
            return true;
        }

        /// <summary>
        /// Null or empty URLs are ignored; any exception from starting the URL becomes a warning
        /// message instead of propagating.
        /// </summary>
        private void OpenCatalog(string url)
        {
            try
            {
                if (!string.IsNullOrEmpty(url))
                {
                    Process.Start(url);
                }
            }
            catch (Exception)
            {
                UIHelper.ShowWarningMessage("Unable to open the catalog. Please check your default browser settings.", "", false);
            }
        }

        /// <summary>
        /// Closes with false like cancel, but sets TryRetryOperation first so the caller can tell
        /// the two apart.
        /// </summary>
        private void Retry(Window window)
        {
            TryRetryOperation = true;
            window.DialogResult = false;
        }

        /// <summary>
        /// Offers to save a copy of the log under its own file name; overwrite is allowed because
        /// the dialog already prompted, and any exception from the dialog or the copy is swallowed.
        /// </summary>
        private void ExportErrorLog()
        {
            if (!File.Exists(logFilePath))
            {
                return;
            }

            try
            {
                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog
                {
                    Filter = "Log files (*.csv)|*.csv|All files (*.*)|*.*",
                    DefaultExt = ".csv",
                    OverwritePrompt = true,
                    FileName = Path.GetFileName(logFilePath)
                };

                var dialogResult = saveFileDialog.ShowDialog();
                if (dialogResult == true)
                {
                    File.Copy(logFilePath, saveFileDialog.FileName, overwrite:true);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Does nothing outside critical mode; the text is the message, a blank line, then the
        /// exception message, a blank line and the stack trace when an exception exists.
        /// </summary>
        private void CopyErrorToClipboard()
        {
            if (IsCriticalIssue)
            {
                var sb = new StringBuilder();
                sb.AppendLine(CriticalMessage);
                sb.AppendLine();

                if (CriticalException != null)
                {
                    sb.AppendLine(CriticalException.Message);
                    sb.AppendLine();
                    sb.AppendLine(CriticalException.StackTrace);
                }
                
                Clipboard.SetText(sb.ToString());
            }
        }

        /// <summary>
        /// Flips the section and swaps the label between the view and hide error texts; any other
        /// label value resets to the view text.
        /// </summary>
        private void ShowHideCriticalErrorInfo()
        {
            ShowCriticalErrorSection = !ShowCriticalErrorSection;
            if (string.Equals(WarningDetailsText, "[View Error Details]"))
            {
                WarningDetailsText = "[Hide Error Details]";
            }
            else
            {
                WarningDetailsText = "[View Error Details]";
            }

            OnPropertyChanged(nameof(WarningDetailsText));
            OnPropertyChanged(nameof(ShowCriticalErrorSection));
        }

        private void OnContactSupport()
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = "mailto:support@vendor.example",
                UseShellExecute = true
            });
        }

        /// <summary>
        /// Each details flag toggles only when its list is non-empty; for example, with 2 skipped
        /// and 0 failed, the first call shows "[Hide Warning Details]" and the second goes back to
        /// "[View Warning Details]".
        /// </summary>
        private void OnShowHideWarningDetails()
        {
            if (SomeComponentsFailedToProcess)
            {
                ShowErrorDetails = !ShowErrorDetails;
            }

            if (SomeComponentsWereSkipped)
            {
                ShowWarningDetails = !ShowWarningDetails;
            }
            
            if (ShowWarningDetails)
            {
                if (FailedToProcessEntitiesCount > 0)
                {
                    WarningDetailsText = "[Hide Issues Details]";
                }
                else
                {
                    WarningDetailsText = "[Hide Warning Details]";
                }
            }
            else if (FailedToProcessEntitiesCount > 0)
            {
                WarningDetailsText = "[View Issues Details]";
            }
            else
            {
                WarningDetailsText = "[View Warning Details]";
            }

            // Notifies every flag this handler can change, including the derived
            // EnableContactSupport.
            OnPropertyChanged(nameof(WarningDetailsText));
            OnPropertyChanged(nameof(ShowWarningDetails));
            OnPropertyChanged(nameof(ShowErrorDetails));
            OnPropertyChanged(nameof(EnableContactSupport));
        }

        private void OnCancel(Window window)
        {
            window.DialogResult = false;
        }

        private void OnOk(Window window)
        {
            window.DialogResult = true;
        }

        /// <summary>
        /// Opens the stored BOM or inventory URL with the shell's default handler.
        /// </summary>
        private void OpenDefaultBrowser()
        {
            using (var openSite = new Process())
            {
                openSite.StartInfo = new ProcessStartInfo(bomOrInventoryURL)
                {
                    UseShellExecute = true
                };
                openSite.Start();
            }
        }

        /// <summary>
        /// BOM, MultiLevelBOM and FlattenedBOM map to "BOM"; Active, MyInventory and any other
        /// value map to "Catalog".
        /// </summary>
        private string EBOMTypeToString(EBOMType bomType)
        {
            switch (bomType)
            {
                case EBOMType.BOM:
                case EBOMType.MultiLevelBOM:
                case EBOMType.FlattenedBOM:
                    return "BOM";
                case EBOMType.Active:
                    return "Catalog";
                case EBOMType.MyInventory:
                    return "Catalog";
            }

            return "Catalog";
        }

        /// <summary>
        /// Unlisted values fall back to "Inventory", the same name MyInventory gets.
        /// </summary>
        private string EBOMTypeToOperationName(EBOMType bomType)
        {
            switch (bomType)
            {
                case EBOMType.BOM:
                case EBOMType.MultiLevelBOM:
                case EBOMType.FlattenedBOM:
                    return "BOM";
                case EBOMType.Active:
                    return "Save Item";
                case EBOMType.MyInventory:
                    return "Inventory";
            }

            return "Inventory";
        }
    }

    /// <summary>
    /// One row of the skipped or failed lists; IsFile decides whether a failure counts as a file or
    /// a component.
    /// </summary>
    public class SkippedComponent
    {
        public string FileName { get; set; }

        public string Status { get; set; }

        public string Reason { get; set; }

        public bool IsFile { get; set; }
    }

    public class ItemViewModel
    {
        public string PartNumber { get; set; }

        public string CatalogName { get; set; }

        public string CatalogUrl { get; set; }
    }
}
