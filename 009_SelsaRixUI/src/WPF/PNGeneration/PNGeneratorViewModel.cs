/*
 * View model for a part number generation dialog: the user picks a catalog of part-number
 * generators, a storage target and assembly options, and it keeps a confirmation message up to
 * date describing what will happen. The constructor fixes the inputs and the storage list, then
 * subscribes its own PropertyChanged event so that every other property change rebuilds
 * ConfirmationMessage. InitCmd loads the catalog list on a thread-pool thread and picks the
 * initial catalog. The isLoadingCatalogs flag is shared by the loaders, AllowExit and the message
 * handler, so OK stays disabled and the message stays stale until a catalog is chosen.
 */
using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.GarmeTia;
using SelsaRix.UI.Commands;
using SelsaRix.UI.WPF.Commands;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace SelsaRix.UI.WPF.PNGeneration
{
    /// <summary>
    /// Dialog view model bound to the PNGeneratorView resources.
    /// </summary>
    public class PNGeneratorViewModel: ViewModelBase
    {
        private readonly SelsaRixWebService api;
        private readonly ConfigurationModel configuration;
        public ConfigurationModel Config { get; }
        private readonly bool disableCatalogSelection;
        private readonly string defaultItem;
        private readonly string pnPropName;
        private readonly string activeDocName;
        /// <summary>
        /// Called with the selected storage when the message is built for a single document; a null
        /// or empty result adds nothing to the message.
        /// </summary>
        private readonly Func<PartNumberStorage, string> getPnOverwriteMessage;

        public bool IsAdvanced { get; }

        private bool getPNForAssyStructure;
        public bool GetPNForAssyStructure
        {
            get => getPNForAssyStructure;
            set
            {
                if(getPNForAssyStructure != value)
                {
                    getPNForAssyStructure = value;
                    OnPropertyChanged("GetPNForAssyStructure");
                }
                // Runs even when the value is unchanged, so recursion can never stay on while
                // assembly-structure generation is off.
                if (value == false)
                {
                    RecurseIntoAssyStructure = false;
                }
            }
        }

        private bool recurseIntoAssyStructure;
        public bool RecurseIntoAssyStructure
        {
            get => recurseIntoAssyStructure;
            set
            {
                if (recurseIntoAssyStructure != value)
                {
                    recurseIntoAssyStructure = value;
                    OnPropertyChanged("RecurseIntoAssyStructure");
                }
            }
        }

        private bool createNewItems;
        public bool CreateNewItems
        {
            get => createNewItems;
            set
            {
                if (createNewItems != value)
                {
                    createNewItems = value;
                    OnPropertyChanged("CreateNewItems");
                }
                // Creating new items and overwriting renamed files are exclusive. The notification
                // is raised here because OverwriteRenamedFiles is an auto-property that never
                // notifies by itself.
                if (value == true)
                {
                    OverwriteRenamedFiles = false;
                    OnPropertyChanged("OverwriteRenamedFiles");
                }
            }
        }

        public bool OverwriteRenamedFiles { get; set; }

        public bool UseCategories { get; set; }
        public bool IsAssemblyContext { get; set; }

        private List<NameValuePair<string>> catalogs;
        public List<NameValuePair<string>> Catalogs
        {
            get => catalogs;
            set { catalogs = value; OnPropertyChanged("Catalogs"); }
        }

        private NameValuePair<string> selectedCatalog;
        public NameValuePair<string> SelectedCatalog
        {
            get => selectedCatalog;
            set { selectedCatalog = value; OnPropertyChanged("SelectedCatalog"); }
        }

        private PartNumberStorage selectedStorage;
        public PartNumberStorage SelectedStorage
        {
            get => selectedStorage;
            set { selectedStorage = value; OnPropertyChanged("SelectedStorage"); }
        }

        public List<StorageWrapper> Storages { get; set; }


        /// <summary>
        /// Set to false only by InitializeCatalogs, when catalog selection is disabled and a
        /// catalog was found.
        /// </summary>
        public bool IsCatalogSelectorEnabled { get; set; } = true;

        public ICommand CatalogsCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // Ignores clicks while a load is running, so two loads cannot overlap and
                    // reset the flag early.
                    if (isLoadingCatalogs)
                    {
                        return;
                    }
                    try
                    {
                        isLoadingCatalogs = true;
                        Catalogs = await GetCatalogsWithPnGenerationAsync(true);
                        // Reselects by Value (the catalog Id) instead of by name, so the selection
                        // survives a refreshed list.
                        SelectedCatalog = Catalogs.FirstOrDefault(c => string.Equals(c.Value, SelectedCatalog.Value));
                    }
                    finally
                    {
                        isLoadingCatalogs = false;
                    }
                });
            }
        }

        public ICommand CancelCmd => new RelayCommand<Window>(w => { w.DialogResult = false; });

        /// <summary>
        /// OK is enabled only when no load is running and a catalog with a non-empty Value is
        /// selected.
        /// </summary>
        public ICommand OkCmd => new RelayCommand<Window>(w => { w.DialogResult = true; }, w => AllowExit());

        public ICommand InitCmd => new Command(async () =>
        {
            // InitializeCatalogs sets SelectedCatalog while isLoadingCatalogs is still true, so
            // the handler rejects that change through AllowExit. The explicit call below, made
            // after loading ends, builds the first message.
            await InitializeCatalogs(defaultItem);
            // Force update of confirmation message because propagation did not work in some cases
            this.PNGeneratorViewModelPropertyChanged(this, new PropertyChangedEventArgs(""));
            // Makes WPF re-query OkCmd's CanExecute now that loading has finished.
            CommandManager.InvalidateRequerySuggested();
        });

        private bool isLoadingCatalogs;

        public string ConfirmationMessage { get; set; }

        /// <summary>
        /// defaultItem is a catalog name that overrides the configured catalog.
        /// getPnOverwriteMessage supplies an extra warning per storage type.
        /// </summary>
        public PNGeneratorViewModel(ConfigurationModel config, SelsaRixWebService api, string defaultItem, List<PartNumberStorage> storages, bool isAssembly, string pnPropName, string activeDocName, Func<PartNumberStorage, string> getPnOverwriteMessage, bool disableCatalogSelection = false, bool isAdvanced = true)
        {
            this.configuration = config;
            this.Config = config;
            this.api = api;
            this.defaultItem = defaultItem;
            this.IsAssemblyContext = isAssembly;
            this.pnPropName = pnPropName;
            this.activeDocName = activeDocName;
            this.disableCatalogSelection = disableCatalogSelection;
            this.getPnOverwriteMessage = getPnOverwriteMessage;
            this.IsAdvanced = isAdvanced;
            this.UseCategories = config.UseCategories;
            InitializeStorage(storages, config.PartNumberStorage);

            // Subscribed last, so changes raised during construction do not try to build a message
            // before the handler is attached.
            PropertyChanged += PNGeneratorViewModelPropertyChanged;
        }

        public void PNGeneratorViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Builds nothing while loading or without a catalog, since the message needs
            // SelectedCatalog.Name.
            if (!AllowExit())
            {
                return;
            }
            // Stops the handler from re-entering itself: it raises a ConfirmationMessage change at
            // the end.
            if (string.Equals(e.PropertyName, nameof(ConfirmationMessage)))
            {
                return;
            }

            string storagePropName = EnumHelper.GetDisplayName(SelectedStorage);
            // Picks the wording for the target. With pnPropName "PN", ItemPartNumber gives "PN
            // property", ConfigurationPartNumber gives "PN configuration property", and any other
            // storage gives the active-configuration phrase.
            if (SelectedStorage == PartNumberStorage.ItemPartNumber)
            {
                storagePropName = $"{pnPropName} property";
            }
            else if (SelectedStorage == PartNumberStorage.ConfigurationPartNumber)
            {
                storagePropName = $"{pnPropName} configuration property";
            }
            else
            {
                storagePropName = $"user specified name of the active configuration";
            }

            // Assembly-structure mode describes the whole tree when recursing, otherwise only the
            // first level. Single-document mode names activeDocName and whether it is a part or an
            // assembly.
            if (GetPNForAssyStructure == true)
            {
                if(RecurseIntoAssyStructure == true)
                {
                    ConfirmationMessage = $"SelsaRix will assign Part Numbers from {SelectedCatalog.Name} catalog to {storagePropName} for the selected Assembly and all parts and assemblies.";
                }
                else
                {
                    ConfirmationMessage = $"SelsaRix will assign Part Numbers from {SelectedCatalog.Name} catalog to {storagePropName} for the selected Assembly and its first-level parts and assemblies.";
                }
            }
            else
            {
                string context = IsAssemblyContext ? "assembly" : "part";
                
                string overwriteConfirmation = getPnOverwriteMessage(SelectedStorage);

                ConfirmationMessage = $"SelsaRix will assign Part Number from {SelectedCatalog.Name} catalog to {storagePropName} for {activeDocName} {context}.";

                if (!string.IsNullOrEmpty(overwriteConfirmation))
                {
                    ConfirmationMessage += $"\n\n{overwriteConfirmation}";
                }
            }
            

            
            OnPropertyChanged(nameof(ConfirmationMessage));
        }
        

        private void InitializeStorage(List<PartNumberStorage> storages, string selectedStorage)
        {
            // Display labels replace "Part Number" with the configured property name, so "Part
            // Number" becomes "PN" when pnPropName is "PN".
            this.Storages = storages.Select(s => new StorageWrapper { Storage = s, DisplayValue = EnumHelper.GetDisplayName(s).Replace("Part Number", pnPropName) }).ToList();
            this.OnPropertyChanged(nameof(Storages));
            // The configured storage string is matched against display attributes, with
            // ItemPartNumber passed as the fallback.
            this.SelectedStorage = UIHelper.DisplayAttributeStringToEnum<PartNumberStorage>(selectedStorage, PartNumberStorage.ItemPartNumber);
            this.OnPropertyChanged(nameof(SelectedStorage));
        }

        /// <summary>
        /// Runs the blocking web call on the thread pool so the dialog stays responsive.
        /// generatePartNumbers is passed through to the API query.
        /// </summary>
        private Task<List<NameValuePair<string>>> GetCatalogsWithPnGenerationAsync(bool generatePartNumbers)
            => Task.Run(() =>
            {
                List<GarmeTia.Models.SelsaRixGraph.GraphNode> catalogs;
                try
                {
                    catalogs = api.GetCatalogListByParam(generatePartNumbers);
                }
                catch (APIException)
                {
                    catalogs = null;
                }
                // Each graph node becomes a Name/Id pair, sorted by name for display.
                return (catalogs == null || catalogs.Count == 0) ? new List<NameValuePair<string>>() :
                catalogs.Select(c => new NameValuePair<string>(c.Name, c.Id)).OrderBy(c => c.Name).ToList();
            });

        public override void Activate(ViewModelData viewModelData)
        {
            // ignore changes in viewModelData
        }

        public override bool SaveViewModelData()
        {
            return true;
        }

        public override bool AllowExit()
        {
            return (!isLoadingCatalogs && !string.IsNullOrEmpty(SelectedCatalog.Value));
        }

        private async Task InitializeCatalogs(string defaultItem)
        {
            try
            {
                isLoadingCatalogs = true;
                Catalogs = await GetCatalogsWithPnGenerationAsync(true);
                // First choice is an exact, case-sensitive name match with the configured catalog.
                NameValuePair<string> selectedCatalog = Catalogs.FirstOrDefault(c => string.Equals(c.Name, configuration.SelectedCatalog));
                if (!string.IsNullOrEmpty(defaultItem))
                {
                    // defaultItem is matched case-insensitively and wins only if the match has
                    // both a Name and a Value. A lookup with no match leaves the configured choice
                    // in place.
                    NameValuePair<string> storedSelectedCatalog = Catalogs.FirstOrDefault(c => string.Equals(c.Name, defaultItem, StringComparison.InvariantCultureIgnoreCase));
                    if (!string.IsNullOrEmpty(storedSelectedCatalog.Name) && !string.IsNullOrEmpty(storedSelectedCatalog.Value))
                    {
                        selectedCatalog = storedSelectedCatalog;
                    }
                }
                SelectedCatalog = selectedCatalog;

                // The selector is locked only when a catalog was actually selected, so the user
                // can still choose one if the lookup failed.
                if (disableCatalogSelection)
                {
                    if (!string.IsNullOrEmpty(SelectedCatalog.Name))
                    {
                        this.IsCatalogSelectorEnabled = false;
                        OnPropertyChanged(nameof(IsCatalogSelectorEnabled));
                    }
                }
            }
            finally
            {
                // Cleared even if loading throws, so OK and the message handler are not blocked
                // permanently.
                isLoadingCatalogs = false;
            }
        }
        /// <summary>
        /// Pairs a storage enum value with its label for binding to the storage selector.
        /// </summary>
        public class StorageWrapper
        {
            public PartNumberStorage Storage { get; set; }
            public string DisplayValue { get; set; }
        }
    }
}
