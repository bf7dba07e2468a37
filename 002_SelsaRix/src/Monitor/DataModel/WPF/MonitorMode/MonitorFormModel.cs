/*
 * Acts as the view model for the monitor window and its tray icon. The constructor registers a
 * callback with ServiceManager.StartMonitoring; each uploads state it delivers is passed to
 * OnServiceMonitor, which on the UI dispatcher stores the state, merges its data and file entries
 * into the two tab models and switches to one of three panels. The three visibility setters hide
 * one another and set MonitorStatus and the tray icon animation. For each distinct locker path
 * taken from the data items, a background task polls until that file is gone and then may show a
 * dialog of links and a balloon tip. Closing the window only hides it until CloseApp sets the
 * exiting flag.
 */
using SelsaRix.Monitor.DataModel.Helpers;
using SelsaRix.Monitor.DataModel.WPF;
using SelsaRix.Monitor.DataModel.WPF.MonitorMode.MainForm;
using SelsaRix.Monitor.UploaderServiceReference;
using SelsaRix.Monitor.Properties;
using SelsaRix.GarmeTia.Models.ContextMapping;
using SelsaRix.UI;
using SelsaRix.UI.Commands;
using SelsaRix.UI.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.GarmeTia;
using Utils = SelsaRix.GarmeTia.Utils;

namespace SelsaRix.Monitor.DataModel.WPF.MonitorMode
{
    /// <summary>
    /// Each settable property raises OnPropertyChanged with its own name so bound controls refresh;
    /// several setters also change other properties and the tray icon.
    /// </summary>
    public class MonitorFormModel : CommonModel, INotifyPropertyChanged
    {
        /// <summary>
        /// The initial title has no service part; it gets one only once the setter runs.
        /// </summary>
        private string appName = $"{Resources.ApplicationName}. Version {Utils.GetExtractorVersion()}";

        public string AppName
        {
            get => appName;
            set
            {
                // The setter rebuilds the title from the fixed prefix instead of appending to the
                // current value, so repeated polls never stack suffixes; for example, setting
                // "2.1" gives "<ApplicationName>. Version <extractor version> / 2.1". The raw
                // value is not kept anywhere else.
                appName = $"{Resources.ApplicationName}. Version {Utils.GetExtractorVersion()} / {value}";
                OnPropertyChanged(nameof(AppName));
            }
        }

        private string monitorStatus;

        /// <summary>
        /// The value Resources.StopStatus is special: the monitor and connection setters check for
        /// it and then leave the status text alone, so a stopped state survives later polls.
        /// </summary>
        public string MonitorStatus
        {
            get => monitorStatus;
            set
            {
                monitorStatus = value;
                OnPropertyChanged(nameof(MonitorStatus));
            }
        }

        private string uploaderStatus;

        public string UploaderStatus
        {
            get => uploaderStatus;
            set
            {
                uploaderStatus = value;
                OnPropertyChanged(nameof(UploaderStatus));
            }
        }

        private bool isMonitorVisible;

        /// <summary>
        /// Setting true makes the monitor panel the only visible one; setting false only raises the
        /// change. Unless uploading was stopped, the status becomes the counts from
        /// SetMonitorProgress and the tray icon starts animating. The logic runs on every
        /// assignment of true, even when the value was already true.
        /// </summary>
        public bool IsMonitorVisible
        {
            get => isMonitorVisible;
            set
            {
                isMonitorVisible = value;
                OnPropertyChanged(nameof(IsMonitorVisible));

                if (!isMonitorVisible) return;

                // Assigning false to the other two does not recurse back here, because their
                // setters return right after raising the change when the value is false.
                IsConnectionVisible = !isMonitorVisible;
                IsExceptionVisible = !isMonitorVisible;

                // Once the user has stopped uploading, the status stays at StopStatus and the
                // animation stays off.
                if (MonitorStatus == Resources.StopStatus) return;

                MonitorStatus = SetMonitorProgress();
                StartAnimation();
            }
        }

        private bool isConnectionVisible;

        /// <summary>
        /// Shown when the service answers but has no pending work. Unless stopped, it replaces the
        /// status with ConnectionStatus and halts the animation.
        /// </summary>
        public bool IsConnectionVisible
        {
            get => isConnectionVisible;
            set
            {
                isConnectionVisible = value;
                OnPropertyChanged(nameof(IsConnectionVisible));

                if (!isConnectionVisible) return;

                IsMonitorVisible = !isConnectionVisible;
                IsExceptionVisible = !isConnectionVisible;

                if (MonitorStatus == Resources.StopStatus) return;

                MonitorStatus = Resources.ConnectionStatus;
                StopAnimation();
            }
        }

        private bool isExceptionVisible;

        /// <summary>
        /// Shown at construction and whenever the service callback delivers null.
        /// </summary>
        public bool IsExceptionVisible
        {
            get => isExceptionVisible;
            set
            {
                isExceptionVisible = value;
                OnPropertyChanged(nameof(IsExceptionVisible));

                if (!isExceptionVisible) return;

                IsMonitorVisible = !isExceptionVisible;
                IsConnectionVisible = !isExceptionVisible;
                // Unlike the other two panels there is no StopStatus check here, so a stopped
                // status is overwritten with ExceptionStatus.
                MonitorStatus = Resources.ExceptionStatus;
                StopAnimation();
            }
        }

        /// <summary>
        /// MenuItems holds start, stop, clear/update and exit in that order; UpdateMenuItemsStates
        /// finds entries by Name, not by position.
        /// </summary>
        public ObservableCollection<MenuItemModel> MenuItems { get; }
        public ObservableCollection<TabItemViewModel> TabItems { get; }

        /// <summary>
        /// Indexes into TabItems: 0 is the data tab and 1 is the storage tab.
        /// </summary>
        private int selectedTabIndex;

        public int SelectedTabIndex
        {
            get => selectedTabIndex;
            set
            {
                selectedTabIndex = value;
                OnPropertyChanged(nameof(SelectedTabIndex));
            }
        }

        /// <summary>
        /// Locker paths that already have a polling task, so later callbacks listing the same path
        /// start no second InternalMonitor. Paths are added on the dispatcher thread and removed
        /// from thread-pool tasks.
        /// </summary>
        private readonly List<string> monitorsInProgress = new List<string>();
        /// <summary>
        /// Captured from the constructing thread and used to marshal collection and property
        /// updates made from service callbacks and background tasks.
        /// </summary>
        private readonly Dispatcher currentDispatcher;
        private readonly Window window;
        /// <summary>
        /// Folder under the roaming application data directory where the context mapping file and
        /// the clear-and-update signal file are looked for.
        /// </summary>
        private readonly string wmFolderPath;
        /// <summary>
        /// Latest non-null state, assigned only on the dispatcher in OnServiceMonitor and read by
        /// SetMonitorProgress and by the link dialog after a locker disappears; it is null until
        /// the first state arrives.
        /// </summary>
        private GetUploadsState actualUploadsState;
        /// <summary>
        /// Decides in the Closing handler whether the window is hidden or really closed.
        /// </summary>
        private bool exiting = false;
        private DispatcherTimer animationTimer;
        private int animationFrame = 0;
        private System.Drawing.Icon[] animationIcons;

        public MonitorFormModel(MonitorForm window)
        {
            this.window = window;
            // The constructor is expected to run on the UI thread, because every later Invoke
            // targets this dispatcher.
            currentDispatcher = Dispatcher.FromThread(Thread.CurrentThread);
            wmFolderPath = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
                $"SelsaRix\\{Resources.ServiceFolder}");

            SetTabIndex(0);

            // Starts on the exception panel until a state arrives. The animation timer does not
            // exist yet, which is why StopAnimation tolerates a null timer.
            IsExceptionVisible = true;
            DocumentDataModel selsaRixDataModel = new DocumentDataModel();
            StorageDataModel storageDataModel = new StorageDataModel();

            // Each state the service delivers is handed, together with the two tab models, to
            // OnServiceMonitor; the async lambda awaits it so that a clear-and-update round
            // finishes inside the callback.
            ServiceManager.StartMonitoring(async (uploadsState) =>
            {
                await OnServiceMonitor(uploadsState, selsaRixDataModel, storageDataModel);
            });

            // The window's native handle is given to UIHelper as the parent for dialogs.
            UIHelper.SetParentWindow(new WindowInteropHelper(window).Handle);

            MenuItemModel startMenu = new MenuItemModel
            {
                Id = Resources.StartMenu,
                Name = Resources.StartMenu,
                Command = new CustomCommand(() =>
                {
                    // The status and menu changes happen in StartUploading, which is passed to
                    // ServiceManager as the callback instead of being run here.
                    ServiceManager.SetActiveState(true, StartUploading);
                }),
                Background = Brushes.LightGray,
                Icon = Resources.StartMenuIcon,
                IconForeground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#3eb5f1"))
            };

            MenuItemModel stopMenu = new MenuItemModel
            {
                Id = Resources.StopMenu,
                Name = Resources.StopMenu,
                Command = new CustomCommand(() =>
                {
                    // StopUploading is passed the same way for the inactive state.
                    ServiceManager.SetActiveState(false, StopUploading);
                }),
                Background = Brushes.LightGray,
                Icon = Resources.StopMenuIcon,
                IconForeground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#3eb5f1"))
            };

            MenuItemModel exitMenu = new MenuItemModel
            {
                Id = Resources.ExitMenu,
                Name = Resources.ExitMenu,
                Command = new CustomCommand(CloseApp),
                Background = Brushes.LightGray,
                Icon = Resources.ExitMenuIcon,
                IconForeground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#3eb5f1"))
            };
            
            // The clear/update entry exists only in the window menu; the tray menu built below
            // gets start, stop and exit.
            MenuItems = new ObservableCollection<MenuItemModel>
            {
                startMenu,
                stopMenu,
                new MenuItemModel
                {
                    Id = Resources.ClearUpdateMenu,
                    Name = Resources.ClearUpdateMenu,
                    Command = new CustomCommand(() =>
                    {
                        // Runs on the thread pool; ClearAndUpdate marshals its table clearing back
                        // to the dispatcher itself.
                        Task.Run(async () => { await ClearAndUpdate(selsaRixDataModel, storageDataModel); });
                    }),
                    Background = Brushes.LightGray,
                    Icon = Resources.ClearUpdateMenuIcon,
                    IconForeground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#3eb5f1"))
                },
                exitMenu
            };

            TabItems = new ObservableCollection<TabItemViewModel>
            {
                new TabItemViewModel {Name = Resources.DataTab, Content = selsaRixDataModel},
                new TabItemViewModel {Name = Resources.StorageTab, Content = storageDataModel}
            };

            // The tray menu is built once from these models, copying Name and IsEnabled at this
            // moment, so later enable changes must be pushed by UpdateMenuItemsStates.
            InitializeTrayIcon(new ObservableCollection<MenuItemModel> { startMenu, stopMenu, exitMenu });
            InitializeAnimationIcons();

            // Start is disabled and Stop enabled, and both menus reflect this.
            UpdateMenuItemsStates(false);
            
            // Closing with the window's close button hides the window to the tray; only after
            // CloseApp sets exiting does the close go ahead, and the tray icon is hidden so it
            // does not linger.
            window.Closing += (sender, e) =>
            {
                if (!exiting)
                {
                    e.Cancel = true;
                    window.Hide();
                }
                else
                {
                    notifyIcon.Visible = false;
                }
            };
        }

        /// <summary>
        /// Setting exiting first is required, otherwise the Closing handler would cancel the close.
        /// Invoke lets this run from any thread.
        /// </summary>
        public void CloseApp()
        {
            exiting = true;
            ServiceManager.CloseServiceConnection();
            currentDispatcher.Invoke(() =>
            {
                window.Close();
            });
        }

        public void SetTabIndex(int newIndex)
        {
            SelectedTabIndex = newIndex;
        }

        /// <summary>
        /// The icon is made visible first because a balloon tip needs a visible tray icon; the url
        /// is stored in the icon's Tag.
        /// </summary>
        public void ShowBalloonTip(string tipText, string url, string tipTitle = "[SelsaRix]", System.Windows.Forms.ToolTipIcon tipIcon = System.Windows.Forms.ToolTipIcon.Info)
        {
            notifyIcon.Visible = true;
            notifyIcon.Tag = url;
            notifyIcon.ShowBalloonTip(1, tipTitle, tipText, tipIcon);
        }

        private System.Windows.Forms.NotifyIcon notifyIcon;

        private void InitializeTrayIcon(ObservableCollection<MenuItemModel> contextMenuItems)
        {
            notifyIcon = new System.Windows.Forms.NotifyIcon();
            notifyIcon.Icon = Resources.SelsaRix;
            notifyIcon.Text = Resources.ApplicationName;
            notifyIcon.Visible = true;

            // Double-click restores the hidden window; any exception here is swallowed.
            notifyIcon.DoubleClick += (sender, args) =>
            {
                try
                {
                    window.Show();
                    window.WindowState = WindowState.Normal;
                }
                catch
                {
                    // ignored
                }
            };

            // Each model becomes a WinForms MenuItem whose Text equals the model Name, which is
            // what UpdateMenuItemsStates matches on, and whose Click runs the model's Command with
            // a null parameter.
            notifyIcon.ContextMenu = new System.Windows.Forms.ContextMenu(contextMenuItems.Select(contextMenuItem =>
            {
                System.Windows.Forms.MenuItem result = new System.Windows.Forms.MenuItem
                {
                    Text = contextMenuItem.Name,
                    Enabled = contextMenuItem.IsEnabled,
                };

                result.Click += (s, e) =>
                {
                    contextMenuItem.Command.Execute(null);
                };

                return result;
            }).ToArray());
        }

        private void InitializeAnimationIcons()
        {
            // Frame 0 is the static application icon, so a stopped or wrapped animation shows the
            // normal icon.
            animationIcons = new[]
            {
                Resources.SelsaRix,
                Resources.SelsaRix_1,
                Resources.SelsaRix_2,
                Resources.SelsaRix_3,
            };

            // A DispatcherTimer ticks on the dispatcher thread, so the icon change in the tick
            // handler happens on the UI thread; at 200 ms per frame, the four frames cycle every
            // 800 ms.
            animationTimer = new DispatcherTimer(DispatcherPriority.Normal)
            {
                Interval = TimeSpan.FromMilliseconds(200)
            };

            animationTimer.Tick += AnimationTimer_Tick;
        }

        private void AnimationTimer_Tick(object sender, EventArgs e)
        {
            // The frame wraps around; for example, frame 3 becomes (3 + 1) % 4 = 0.
            animationFrame = (animationFrame + 1) % animationIcons.Length;
            notifyIcon.Icon = animationIcons[animationFrame];
        }

        private void StartAnimation()
        {
            // This guard keeps each poll that sets IsMonitorVisible from restarting the animation
            // at frame 0.
            if (animationTimer.IsEnabled) return;

            animationFrame = 0;
            animationTimer.Start();
        }

        private void StopAnimation()
        {
            // The null-conditional check covers the call made from the constructor before the
            // timer exists; != true treats both null and false as nothing to stop.
            if (animationTimer?.IsEnabled != true) return;

            animationTimer.Stop();
            // Resets the icon to the static one, whichever frame the animation stopped on.
            notifyIcon.Icon = Resources.SelsaRix;
        }

        /// <summary>
        /// Keeps window and tray menus in step: Start gets startEnabled and Stop always gets the
        /// opposite. Entries are found by their display text.
        /// </summary>
        private void UpdateMenuItemsStates(bool startEnabled)
        {
            MenuItemModel startMenu = MenuItems.FirstOrDefault(subItem => subItem.Name == Resources.StartMenu);
            if (startMenu != null)
            {
                startMenu.IsEnabled = startEnabled;
            }

            // The WinForms items have no binding to the models, so their Enabled flags are copied
            // over explicitly.
            System.Windows.Forms.MenuItem startContextMenu = notifyIcon.ContextMenu.MenuItems.Cast<System.Windows.Forms.MenuItem>()
                .FirstOrDefault(contextMenuItem => contextMenuItem.Text == Resources.StartMenu);

            if (startContextMenu != null)
            {
                startContextMenu.Enabled = startMenu.IsEnabled;
            }

            MenuItemModel stopMenu = MenuItems.FirstOrDefault(subItem => subItem.Name == Resources.StopMenu);
            if (stopMenu != null)
            {
                stopMenu.IsEnabled = !startMenu.IsEnabled;
            }

            System.Windows.Forms.MenuItem stopContextMenu = notifyIcon.ContextMenu.MenuItems.Cast<System.Windows.Forms.MenuItem>()
                .FirstOrDefault(contextMenuItem => contextMenuItem.Text == Resources.StopMenu);

            if (stopContextMenu != null)
            {
                stopContextMenu.Enabled = stopMenu.IsEnabled;
            }
        }

        /// <summary>
        /// Animation does not start here; it starts when the next poll with pending work sets
        /// IsMonitorVisible, because the status is no longer StopStatus.
        /// </summary>
        private void StartUploading()
        {
            MonitorStatus = Resources.ProgressStatus;
            UpdateMenuItemsStates(false);
        }

        /// <summary>
        /// Setting StopStatus blocks the monitor and connection setters from changing the status
        /// text on later polls.
        /// </summary>
        private void StopUploading()
        {
            MonitorStatus = Resources.StopStatus;
            UpdateMenuItemsStates(true);
            StopAnimation();
        }

        /// <summary>
        /// Returns null when the mapping file is absent. It is reread on every call, and it is
        /// opened with FileShare.ReadWrite so it can be read while another process has it open for
        /// writing.
        /// </summary>
        private ContextMappingModel GetContextMapping()
        {
            var mappingPath = Path.Combine(wmFolderPath, Resources.ContextMappingFile);

            if (!File.Exists(mappingPath)) return null;
            using (var fileStream = new FileStream(mappingPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (var reader = new StreamReader(fileStream))
                    return Utils.DeserializeContextMapping(reader.ReadToEnd());
            }
        }

        /// <summary>
        /// Matches rows to incoming items by MetadataName against name, mapping null to "" so both
        /// sides join. Only rows whose formatted status text changed are refreshed, so details and
        /// date update only together with the status. Items without a row are appended, and rows
        /// are never removed here; only ClearAndUpdate empties the table.
        /// </summary>
        private void UpdateDataList(DocumentDataModel selsaRixDataModel, UploadDataInfo[] data)
        {
            foreach (var pair in selsaRixDataModel.MetadataRows.Join(data,
                    one => one.MetadataName ?? "",
                    two => two.name ?? "",
                    (one, two) => new { one, two })
                .Where(p => p.one.Status != FormatDataStatus(p.two.state)))
            {
                pair.one.Status = FormatDataStatus(pair.two.state);
                pair.one.StatusDetails = pair.two.toolTip;
                // dateAdded is treated as ticks by new DateTime(long), and "g" gives the current
                // culture's short date and time.
                pair.one.Date = new DateTime(pair.two.dateAdded).ToString("g");
            }

            // ToList fixes the set of new items before Add runs, because the predicate reads
            // MetadataRows, which the loop then changes; two incoming items sharing a new name
            // both become rows.
            foreach (var lostItem in data.Where(dataItem => selsaRixDataModel.MetadataRows.All(metadataItem => metadataItem.MetadataName != dataItem.name)).ToList())
            {
                var type = lostItem.type.ToString();
                // Project items show a resource display name; other types show their enum name.
                if(lostItem.type == DataType.Project)
                {
                    type = SelsaRix.Monitor.Properties.Resources.ProjectDisplayName;
                }

                // Without a display name, the name is the file name with ".json" removed; for
                // example, "C:\a\Plan.json" gives "Plan".
                selsaRixDataModel.MetadataRows.Add(new MetadataTable
                {
                    Type = type,
                    Name = string.IsNullOrEmpty(lostItem.displayName) ?
                            Path.GetFileName(lostItem.name).Replace(".json", string.Empty) : lostItem.displayName,
                    MetadataName = lostItem.name,
                    Status = FormatDataStatus(lostItem.state),
                    StatusDetails = lostItem.toolTip,
                    Date = new DateTime(lostItem.dateAdded).ToString("g")
                });
            }
        }

        /// <summary>
        /// When a context mapping exists, its FileNames table renames incoming files before
        /// matching. The renaming is done in place on the objects in the passed array, which is the
        /// stored state's files, so later readers see the mapped names.
        /// </summary>
        private void UpdateFileList(StorageDataModel storageDataModel, UploadFileInfo[] files)
        {
            Dictionary<string, string> fileItems = new Dictionary<string, string>();

            if (GetContextMapping() is ContextMappingModel contextMapping)
            {
                // FileItems keys have the form file name, Separator, then a thumbnail, reference
                // or viewer key; they supply display names for new rows below.
                fileItems = contextMapping.FileItems ?? fileItems;

                if (contextMapping.FileNames != null)
                {
                    foreach (var fileInfo in files)
                    {
                        if (contextMapping.FileNames.TryGetValue(fileInfo.name, out var value))
                        {
                            fileInfo.name = value;
                        }
                    }
                }
            }

            // Same merge as UpdateDataList, keyed on full file name; only status and date are
            // refreshed, and only when the status text changes.
            foreach (var pair in storageDataModel.FileRows.Join(files,
                    one => one.FullFileName ?? "",
                    two => two.name ?? "",
                    (one, two) => new { one, two })
                .Where(p => p.one.Status != FormatFileStatus(p.two.status)))
            {
                pair.one.Status = FormatFileStatus(pair.two.status);
                // Unlike data items, file dateAdded is already a DateTime.
                pair.one.Date = pair.two.dateAdded.ToString("g");
            }

            foreach (var lostItem in files.Where(dataItem => storageDataModel.FileRows.All(metadataItem => metadataItem.FullFileName != dataItem.name)).ToList())
            {
                // By default the displayed name is just the file name part of the full path.
                string lostItemName = Path.GetFileName(lostItem.name);

                // Only names containing the service folder are looked up. Each lookup requires a
                // different storage type, so at most one can apply; for example, a file "a.png" in
                // SelsaRixStorage is looked up as "a.png" + Separator + ReferenceKey.
                if (lostItem.name != null && lostItem.name.Contains(Resources.ServiceFolder))
                {
                    string fileKey = lostItemName + Resources.Separator + Resources.ThumbnailKey;
                    if (lostItem.storage == EStorageType.SelsaRix && fileItems.TryGetValue(fileKey, out var value1))
                    {
                        lostItemName = value1;
                    }

                    fileKey = lostItemName + Resources.Separator + Resources.ReferenceKey;
                    if (lostItem.storage == EStorageType.SelsaRixStorage && fileItems.TryGetValue(fileKey, out var value2))
                    {
                        lostItemName = value2;
                    }

                    fileKey = lostItemName + Resources.Separator + Resources.ViewerKey;
                    if (lostItem.storage == EStorageType.ForgeSelsaRix && fileItems.TryGetValue(fileKey, out var value3))
                    {
                        lostItemName = value3;
                    }
                }

                // Storage is shown as the enum member name.
                storageDataModel.FileRows.Add(new FileTable
                {
                    Storage = lostItem.storage.ToString(),
                    FileName = lostItemName,
                    FullFileName = lostItem.name,
                    Status = FormatFileStatus(lostItem.status),
                    Date = lostItem.dateAdded.ToString("g")
                });
            }
        }

        /// <summary>
        /// The returned text is also what UpdateDataList compares to detect a change; unlisted
        /// values fall back to the enum name.
        /// </summary>
        private  string FormatDataStatus(DataStatus dataStatus)
        {
            switch (dataStatus)
            {
                case DataStatus.New:
                    return "Queued for sending";
                case DataStatus.InProgress:
                    return "In progress";
                case DataStatus.Created:
                    return "Generated";
                case DataStatus.Rejected:
                    return "Rejected. Not valid";
                case DataStatus.InternalError:
                    return "Failed. Internal Error";
                default:
                    return dataStatus.ToString();
            }
        }

        /// <summary>
        /// As with data statuses, this text drives change detection in UpdateFileList, and unlisted
        /// values show the enum name.
        /// </summary>
        private string FormatFileStatus(EUploadStatus status)
        {
            switch (status)
            {
                case EUploadStatus.FileError:
                    return "File access error";
                case EUploadStatus.InProgress:
                    return "Uploading in progress";
                case EUploadStatus.New:
                    return "Queued for uploading";
                case EUploadStatus.RefError:
                    return "Error updating SelsaRix reference";
                case EUploadStatus.RefUpdated:
                    return "Reference updated in SelsaRix";
                case EUploadStatus.Shared:
                    return "Waiting for reference update";
                case EUploadStatus.Uploaded:
                    return "Uploaded to storage";
                case EUploadStatus.UploadError:
                    return "Uploading error";
                case EUploadStatus.AuthorizationError:
                    return "Cloud authorization error";
                case EUploadStatus.InsufficientStorage:
                    return "Not enough space";
                default:
                    return status.ToString();
            }
        }

        /// <summary>
        /// Builds pairs of display text and URL for the given documents, returning null when no app
        /// URL can be derived from the API URL. For a BOM with bomType "MultiLevelBOM" and id 42,
        /// the URL is the app URL + "/spreadsheet/bom/42?viewMode=multiple"; "PartCatalog" or
        /// "ItemToCatalog" use "/inventory/" instead. Other types link to the bare app URL.
        /// </summary>
        private List<Tuple<string, string>> GenerationImportedBoMExtLinks(GetUploadsState uploadsState, UploadDataInfo[] bomDocuments)
        {
            var appUrl = Utils.GetAppUrlByApiUrl(uploadsState.selsaRixUrl);
            if (string.IsNullOrEmpty(appUrl)) return null;

            List<Tuple<string, string>> links = new List<Tuple<string, string>>();
            foreach (var document in bomDocuments)
            {
                var link = new System.Text.StringBuilder(appUrl);

                switch (document.type)
                {
                    case DataType.BOM:
                        link = link.Append("/spreadsheet")
                            .Append(uploadsState.bomType.Equals("PartCatalog") || uploadsState.bomType.Equals("ItemToCatalog") ? "/inventory/" : "/bom/")
                            .Append(document.id)
                            .Append("?viewMode=")
                            .Append(uploadsState.bomType.Equals("MultiLevelBOM") ? "multiple" : "single");
                        break;
                    case DataType.Project:
                        link = link.Append("/dashboard?table=design&filter=PROJECTS&id=").Append(document.id);
                        break;
                }

                var value = link.ToString();
                // The text is the display name, or the file name without ".json".
                links.Add(new Tuple<string, string>(string.IsNullOrEmpty(document.displayName) ?
                    new FileInfo(document.name).Name.Replace(".json", string.Empty) : document.displayName, value));
            }

            return links;
        }

        /// <summary>
        /// Runs on the dispatcher and blocks there until the modal dialog is closed. When any
        /// warning, error or fatal count is non-zero, the log file with the latest access time in
        /// the shared background uploader logs folder is appended as an extra link to its full
        /// path, and the dialog uses the exclamation icon.
        /// </summary>
        private void InvokeLinks(GetUploadsState uploadsState, UploadDataInfo[] bomDocuments)
        {
            var links = GenerationImportedBoMExtLinks(uploadsState, bomDocuments);
            if (links == null || links.Count == 0) return;
            
            string titile;
            MessageBoxHyperLinkForm messageBoxHyperLinkForm;

            if ((uploadsState.warnMessageCount + uploadsState.errorMessageCount + uploadsState.fatalMessageCount) != 0)
            {
                var lastLogFile = (new DirectoryInfo(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "SelsaRix\\BackgroundUploader\\logs")).GetFiles().OrderByDescending(file => file.LastAccessTime)).FirstOrDefault();

                if (lastLogFile != null)
                {
                    links.Add(new Tuple<string, string>(lastLogFile.Name, lastLogFile.FullName));
                }

                titile = "Export is completed, but there are errors during the process. Click the links below to open your documents:";
                messageBoxHyperLinkForm = new MessageBoxHyperLinkForm(EMessageBoxIcon.Exclamation);
            }
            else
            {
                titile = "Export is completed! Click the links below to open your documents:";
                messageBoxHyperLinkForm = new MessageBoxHyperLinkForm(EMessageBoxIcon.Information);
            }
            
            messageBoxHyperLinkForm.WindowTitle = null;
            messageBoxHyperLinkForm.MainLabelText = titile;
            // Document links come first, followed by the log file link if one was added.
            messageBoxHyperLinkForm.LinkFactory(links);
            messageBoxHyperLinkForm.Refresh();
            messageBoxHyperLinkForm.BringToFront();
            messageBoxHyperLinkForm.ShowDialog();
        }

        /// <summary>
        /// Invoke is synchronous, so both tables are empty before the service is asked to rebuild;
        /// the next states then repopulate every row through the new-item branches.
        /// </summary>
        private async Task ClearAndUpdate(DocumentDataModel selsaRixDataModel, StorageDataModel storageDataModel)
        {
            this.currentDispatcher.Invoke(() =>
            {
                selsaRixDataModel.MetadataRows.Clear();
                storageDataModel.FileRows.Clear();
            });

            await ServiceManager.ClearAndUpdate();
        }

        /// <summary>
        /// A locker file's presence means work is still running. If the file is empty when first
        /// read, a link dialog and balloon tip follow its removal; if it has content or cannot be
        /// read, nothing is shown. If no locker exists, the path is only released, so a later
        /// callback can watch it again.
        /// </summary>
        private async Task InternalMonitor(string pathToLocker)
        {
            bool isLocked = File.Exists(pathToLocker);

            if (isLocked)
            {
                bool showDialog;
                try
                {
                    showDialog = File.ReadAllText(pathToLocker).Length == 0;
                }
                catch (IOException)
                {
                    showDialog = false;
                }
                catch (Exception)
                {
                    showDialog = false;
                }

                // Existence is checked before each 3 s delay, so after the file disappears there
                // is still one more 3 s wait before the loop exits.
                while (isLocked)
                {
                    isLocked = File.Exists(pathToLocker);
                    await Task.Delay(3000);
                }

                // The path is released before the dialog so another callback can begin watching
                // it; the later Remove then finds nothing and changes nothing.
                monitorsInProgress.Remove(pathToLocker);

                if (showDialog)
                {
                    this.currentDispatcher.Invoke(() =>
                    {
                        // Uses the latest stored state at completion time, not the state from when
                        // watching began, and keeps BOM and Project items that have an id.
                        InvokeLinks(actualUploadsState, actualUploadsState.data
                            .Where(d => (d.type == DataType.BOM || d.type == DataType.Project) && !string.IsNullOrEmpty(d.id)).ToArray());
                    });

                    // Because Invoke waits and the dialog is modal, this balloon appears only
                    // after the user closes the dialog.
                    ShowBalloonTip("The upload process is complete! You can review the file statuses in the Monitor", null);
                }
            }

            monitorsInProgress.Remove(pathToLocker);
        }

        /// <summary>
        /// Reads the last stored state; a null state or an empty file list gives ProgressStatus
        /// instead of counts. Statuses outside the four groups count only toward Total, so the
        /// groups need not add up to it.
        /// </summary>
        private string SetMonitorProgress()
        {
            // "Uploaded" counts files that are uploaded to storage other than SelsaRix, or shared.
            // "Success" counts files that are uploaded to SelsaRix or whose reference is updated.
            // For example, with 5 files of which 1 is New, 2 are Shared and 2 are RefUpdated, the
            // text reads Progress 1, Uploaded 2, Failed 0, Success 2, Total 5.
            var countProgress = actualUploadsState?.files.Count(file => file.status == EUploadStatus.New || file.status == EUploadStatus.InProgress) ?? 0;
            var countUploaded = actualUploadsState?.files.Count(file => (file.status == EUploadStatus.Uploaded && file.storage != EStorageType.SelsaRix)
                || file.status == EUploadStatus.Shared) ?? 0;
            var countError = actualUploadsState?.files.Count(file => file.status == EUploadStatus.AuthorizationError || file.status == EUploadStatus.FileError
                || file.status == EUploadStatus.InsufficientStorage || file.status == EUploadStatus.RefError || file.status == EUploadStatus.UploadError) ?? 0;
            var countSuccess = actualUploadsState?.files.Count(file => (file.status == EUploadStatus.Uploaded && file.storage == EStorageType.SelsaRix)
                || file.status == EUploadStatus.RefUpdated) ?? 0;
            var countTotal = actualUploadsState?.files.Length ?? 0;

            if(countTotal != 0)
            {
                return $"In Progress: {countProgress}. Uploaded: {countUploaded}. Failed: {countError}. Success: {countSuccess}. Total: {countTotal}";
            }
            else
            {
                return Resources.ProgressStatus;
            }
        }

        /// <summary>
        /// May run off the UI thread, so stored state and tables are changed only inside the
        /// dispatcher Invoke. A null state switches to the exception panel. When the signal file
        /// exists, the round clears and rebuilds, deletes the signal and skips merging this state.
        /// </summary>
        private async Task OnServiceMonitor(GetUploadsState uploadsState, DocumentDataModel selsaRixDataModel, StorageDataModel storageDataModel)
        {
            if (uploadsState == null)
            {
                IsExceptionVisible = true;
                return;
            }

            string clearAndUpdateSignal = Path.Combine(wmFolderPath, Resources.ClearAndUpdateFile);

            if (System.IO.File.Exists(clearAndUpdateSignal))
            {
                await ClearAndUpdate(selsaRixDataModel, storageDataModel);
                System.IO.File.Delete(clearAndUpdateSignal);
            }
            else
            {
                currentDispatcher.Invoke(() =>
                {
                    actualUploadsState = uploadsState;

                    AppName = actualUploadsState.serviceVersion;

                    UpdateDataList(selsaRixDataModel, actualUploadsState.data);
                    UpdateFileList(storageDataModel, actualUploadsState.files);

                    // Pending work means data that is new, in progress or created, or files that
                    // are new, in progress, shared, or uploaded to a storage other than
                    // EStorageType.SelsaRix; pending work shows the monitor panel, otherwise the
                    // connection panel.
                    if (actualUploadsState.data.Any(dataItem => dataItem.state == DataStatus.New
                        || dataItem.state == DataStatus.InProgress || dataItem.state == DataStatus.Created)
                        || actualUploadsState.files.Any(fileItem => fileItem.status == EUploadStatus.New || fileItem.status == EUploadStatus.InProgress
                        || (fileItem.storage != EStorageType.SelsaRix && fileItem.status == EUploadStatus.Uploaded) || fileItem.status == EUploadStatus.Shared))
                    {
                        IsMonitorVisible = true;
                    }
                    else
                    {
                        IsConnectionVisible = true;
                    }

                    // With no data items there are no lockers to watch; this return leaves only
                    // the dispatcher lambda.
                    if (actualUploadsState.data.Length == 0)
                        return;

                    // Monitor current completion
                    var paths = actualUploadsState.data
                        .Select(item => Path.Combine(new FileInfo(item.name).Directory.Parent.Parent.FullName, "locker")).Distinct();
                    // Each locker sits two levels above the item's folder; for example,
                    // "C:\r\job\out\meta\x.json" gives "C:\r\job\locker". Distinct gives items
                    // sharing that root a single watcher.
                    foreach (var pathToLocker in paths)
                    {
                        // The check and the add both run on the dispatcher thread, so one callback
                        // cannot start two watchers for the same path.
                        if (!monitorsInProgress.Contains(pathToLocker))
                        {
                            monitorsInProgress.Add(pathToLocker);

                            // Not awaited, so the dispatcher callback returns at once while
                            // polling continues on the thread pool.
                            Task.Run(async () =>
                            {
                                await InternalMonitor(pathToLocker);
                            });
                        }
                    }
                });
            }
        }
    }
}
