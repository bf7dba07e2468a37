/*
 * A WPF dialog that lets the user pick a catalog, either one that already holds the part number
 * (update mode) or another writable catalog (add mode), and optionally turn on part-number
 * generation. Once the content has rendered, it asks the web service for catalogs holding the part
 * number. If there are none, it builds the add list and preselects the default catalog. Each
 * selection runs CatalogsCommand, which checks on a worker thread whether the catalog has
 * automatic part numbers and shows or hides the generation section. OkCmd copies the chosen id and
 * name into CatalogId and CatalogName and sets DialogResult true for the caller to read.
 */
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.GarmeTia;
using SelsaRix.UI.Commands;
using SelsaRix.UI.WPF.Commands;
using SelsaRix.UI.WPF.Dialogs;
using SelsaRix.UI.WPF.PNGeneration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace SelsaRix.UI.WPF.Dialogs
{
    /// <summary>
    /// Interaction logic for CatalogSelectionDialog.xaml
    /// </summary>
    public partial class CatalogSelectionDialog : Window, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Matches the Win32 RECT layout that GetWindowRect fills with screen coordinates.
        /// </summary>
        public struct RECT
        {
            public int Left;        // x position of upper-left corner
            public int Top;         // y position of upper-left corner
            public int Right;       // x position of lower-right corner
            public int Bottom;      // y position of lower-right corner
        }

        /// <summary>
        /// Used by CenterOnOwnerHwnd to read the owner window's bounds; it returns false if the
        /// call fails.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        private readonly SelsaRixWebService api;
        /// <summary>
        /// Preselected in the add list only when a catalog with the same Value is present.
        /// </summary>
        private readonly NameValuePair<string> defaultSelsaRixCatalog;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CatalogsCommand writes SelectedCatalog into this, so it must be assigned before a
        /// catalog with automatic part numbers is selected.
        /// </summary>
        public PNGeneratorViewModel PNGenerationVM
        {
            get => pnGenerationVM;
            set
            {
                pnGenerationVM = value;
                OnPropertyChanged(nameof(PNGenerationVM));
            }
        }
        /// <summary>
        /// Set by CatalogsCommand from the selected catalog's auto part-number flag; OkCmd also
        /// requires it to keep ShouldGeneratePartNumbers.
        /// </summary>
        public bool ShowPNGenerationSection
        {
            get => showPNGenerationSection;
            set
            {
                showPNGenerationSection = value;
                OnPropertyChanged(nameof(ShowPNGenerationSection));
            }
        }

        public List<string> SelectedItemNames { get; set; }
        public bool ShouldGeneratePartNumbers { get; set; }
        public bool ShouldPerformSaveForSelectedItems { get; set; }

        public string CurrentModelType { get; set; }
        public bool UseCategories { get; }
        public string PartNumber { get; }

        public string CatalogId { get; set; }
        public string CatalogName { get; set; }

        /// <summary>
        /// Writable catalogs left over after removing those in UpdateToCatalogs; built by
        /// AddToCatalogCommand.
        /// </summary>
        public List<NameValuePair<string>> AddToCatalogs
        {
            get => addToCatalogs;
            set
            {
                addToCatalogs = value;
                OnPropertyChanged(nameof(AddToCatalogs));
            }
        }
        public NameValuePair<string> SelectedAddToCatalog
        {
            get => selectedAddToCatalog;
            set
            {
                selectedAddToCatalog = value;
                OnPropertyChanged(nameof(SelectedAddToCatalog));
            }
        }
        public bool CanAddToCatalog
        {
            get => canAddToCatalog;
            set
            {
                canAddToCatalog = value;
                OnPropertyChanged(nameof(CanAddToCatalog));
            }
        }
        public List<NameValuePair<string>> UpdateToCatalogs
        {
            get => updateToCatalogs;
            set
            {
                updateToCatalogs = value;
                OnPropertyChanged(nameof(UpdateToCatalogs));
            }
        }
        public NameValuePair<string> SelectedUpdateToCatalog
        {
            get => selectedUpdateToCatalog;
            set
            {
                selectedUpdateToCatalog = value;
                OnPropertyChanged(nameof(SelectedUpdateToCatalog));
            }
        }
        /// <summary>
        /// Decides which selection OkCmd reads; it is set true only when some writable catalog
        /// already holds the part number.
        /// </summary>
        public bool CanUpdateToCatalog
        {
            get => canUpdateToCatalog;
            set
            {
                canUpdateToCatalog = value;
                OnPropertyChanged(nameof(CanUpdateToCatalog));
            }
        }
        /// <summary>
        /// Each read returns a new command.
        /// </summary>
        public ICommand AddToCatalogCommand
        {
            get => new Command(() =>
            {
                // A null result from GetCatalogs or a null UpdateToCatalogs becomes an empty list,
                // so the line yields an empty list rather than null.
                AddToCatalogs = GetCatalogs()?.Except(UpdateToCatalogs ?? new List<NameValuePair<string>>()).ToList() ?? new List<NameValuePair<string>>();
                // The default instance itself is selected, not the matching list element;
                // otherwise the first entry is used, or null on an empty list.
                if (AddToCatalogs.Any(c => c.Value == defaultSelsaRixCatalog.Value))
                {
                    SelectedAddToCatalog = defaultSelsaRixCatalog;
                }
                else
                {
                    SelectedAddToCatalog = AddToCatalogs.FirstOrDefault();
                }

                // Runs the part-number generation check for the catalog just selected.
                CatalogsCommand.Execute(SelectedAddToCatalog);
            });
        }
        /// <summary>
        /// Re-runs the generation check for the current update selection, for example after the
        /// user picks another one.
        /// </summary>
        public ICommand UpdateToCatalogCommand => new Command(() =>
        {
            CatalogsCommand.Execute(SelectedUpdateToCatalog);
        });
        public ICommand OkCmd => new RelayCommand<Window>(w =>
        {
            // Update mode wins: with CanUpdateToCatalog true, the add selection is ignored.
            CatalogId = CanUpdateToCatalog ? SelectedUpdateToCatalog.Value : SelectedAddToCatalog.Value;
            CatalogName = CanUpdateToCatalog ? SelectedUpdateToCatalog.Name : SelectedAddToCatalog.Name;
            // Keeps the user's choice only if there is an id and the section is shown. For
            // example, a user ticks generation but the catalog has AutoPartNumbers false, so the
            // result becomes false.
            ShouldGeneratePartNumbers = ShouldGeneratePartNumbers && !string.IsNullOrEmpty(CatalogId) && ShowPNGenerationSection;

            w.DialogResult = true;
        },
        w =>
        {
            // OK is enabled only when the selection for the active mode has a non-empty Value.
            if(CanUpdateToCatalog)
            {
                return !string.IsNullOrEmpty(SelectedUpdateToCatalog.Value);
            } 

            return !string.IsNullOrEmpty(SelectedAddToCatalog.Value);
        });
        /// <summary>
        /// Setting DialogResult to false closes the dialog with a negative result.
        /// </summary>
        public ICommand CancelCmd => new RelayCommand<Window>(w => w.DialogResult = false);
        public ICommand CatalogsCommand => new RelayCommand<NameValuePair<string>>(async selectedCatalog =>
        {
            // Another selection made while a check is still awaited is dropped, not queued, so the
            // section reflects the earlier catalog.
            if (isLoadingCatalogs) { return; }

            try
            {
                isLoadingCatalogs = true;
                // The await lets the network call run off the UI thread; the code after it updates
                // bound properties.
                ShowPNGenerationSection = await CatalogHasPNGenerationTurnedOn(selectedCatalog.Value);
                if (ShowPNGenerationSection)
                {
                    PNGenerationVM.SelectedCatalog = selectedCatalog;
                }
            }
            finally
            {
                // Resets the guard even if the check throws, so later selections are not blocked.
                isLoadingCatalogs = false;
            }
        });

        private PNGeneratorViewModel pnGenerationVM;
        private bool showPNGenerationSection;
        private List<NameValuePair<string>> addToCatalogs;
        private NameValuePair<string> selectedAddToCatalog;
        private bool canAddToCatalog;
        private List<NameValuePair<string>> updateToCatalogs;
        private NameValuePair<string> selectedUpdateToCatalog;
        private bool canUpdateToCatalog;
        private bool isLoadingCatalogs;

        /// <summary>
        /// Catalog lookups are deferred to ContentRendered, so they run only after the window's
        /// content has first been drawn.
        /// </summary>
        public CatalogSelectionDialog(SelsaRixWebService api, NameValuePair<string> defaultSelsaRixCatalog, string partNumber, bool useCategories, string currentModelType, List<string> selectedItems)
        {
            this.api = api;
            this.defaultSelsaRixCatalog = defaultSelsaRixCatalog;

            PartNumber = partNumber;
            UseCategories = useCategories;
            CurrentModelType = currentModelType;
            SelectedItemNames = selectedItems;

            ContentRendered += CatalogSelectionDialogContentRendered;

            InitializeComponent();
        }

        private void CatalogSelectionDialogContentRendered(object sender, EventArgs e)
        {
            // Add mode stays available in every case; update mode is switched on only when matches
            // exist.
            CanAddToCatalog = true;
            UpdateToCatalogs = GetCatalogsByPartNumber(PartNumber);
            if (UpdateToCatalogs == null || UpdateToCatalogs.Count == 0)
            {
                // No writable catalog holds the part number, so the dialog fills and selects from
                // the add list instead.
                AddToCatalogCommand.Execute(null);
            }
            else
            {
                SelectedUpdateToCatalog = UpdateToCatalogs.FirstOrDefault();
                CanUpdateToCatalog = true;
            }
        }
        /// <summary>
        /// Returns null when there is no api or no catalogs. Otherwise it keeps only entries whose
        /// Permission equals 7, uses Id as Value and sorts by name.
        /// </summary>
        private List<NameValuePair<string>> GetCatalogs()
        {
            var catalogs = api?.GetCatalogList(false);
            if (catalogs == null || catalogs.Count == 0)
            {
                return null;
            }

            return catalogs
                .Where(c => c.Permission == 7)
                .Select(c => new NameValuePair<string>(c.Name, c.Id))
                .OrderBy(c => c.Name)
                .ToList();
        }
        /// <summary>
        /// Same filtering and sorting as GetCatalogs, but Value comes from ItemsId rather than Id.
        /// </summary>
        private List<NameValuePair<string>> GetCatalogsByPartNumber(string partNumber)
        {
            var catalogs = api?.GetCatalogListByPartNumber(partNumber);
            if (catalogs == null || catalogs.Count == 0)
            {
                return null;
            }

            return catalogs
                  .Where(c => c.Permission == 7)
                  .Select(c => new NameValuePair<string>(c.Name, c.ItemsId))
                  .OrderBy(c => c.Name)
                  .ToList();
        }
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var pos = e.GetPosition(this);

            // Dragging starts only from the top 50 units of the window, measured from its
            // upper-left corner.
            if (pos.Y < 50)
            {
                DragMove();
            }
        }
        /// <summary>
        /// CallerMemberName fills in the name when it is omitted, though every setter here passes
        /// nameof explicitly.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        private Task<bool> CatalogHasPNGenerationTurnedOn(string catalogId)
        {
            // Runs on the thread pool. Any exception, including one from a null api or a null
            // document, yields false, which hides the generation section.
            return Task.Run(() =>
            {
                try
                {
                    var catalog = api.GetInventoryDocument(catalogId, false);
                    return catalog.AutoPartNumbers;
                }
                catch (Exception)
                {
                    return false;
                }
            });
        }
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            // Caps the height at 60% of the work area: a work-area height of 1000 gives a
            // MaxHeight of 600.
            this.MaxHeight = SystemParameters.WorkArea.Height * 0.6;
            // Centers on the native owner handle, which is zero when no owner is set.
            CenterOnOwnerHwnd(new System.Windows.Interop.WindowInteropHelper(this).Owner);
        }

        // Centers this window on the center of the specified HWND.
        private void CenterOnOwnerHwnd(IntPtr parentWindow /* this param can't be named "owner", because there is already window property "Owner"! */)
        {
            // Leaves the position unchanged when there is no owner or its bounds cannot be read.
            if (parentWindow == IntPtr.Zero) { return; }
            if (!GetWindowRect(parentWindow, out RECT parentRect)) { return; }

            // These are half the owner's width and height, so they are offsets from its corner,
            // not absolute centers.
            double windowCenterX = (parentRect.Right - parentRect.Left) / 2.0;
            double windowCenterY = (parentRect.Bottom - parentRect.Top) / 2.0;

            // Example: owner Left 100 and Right 900 give an offset of 400; a window ActualWidth of
            // 300 gives Left = 100 + 400 − 150 = 350.
            Left = parentRect.Left + (windowCenterX - this.ActualWidth / 2);
            Top = parentRect.Top + (windowCenterY - this.ActualHeight / 2);
        }
    }
}
