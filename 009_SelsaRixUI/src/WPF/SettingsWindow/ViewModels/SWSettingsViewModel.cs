/*
 * Drives the main settings page, which is used both for ordinary configuration and as a preview
 * step before a BOM is saved. The constructor builds child view models for filters, catalogs,
 * cloud, BOM and system settings, plus an OtherSettingsViewModel and a part-number format model,
 * all working on the parent's Configuration. Many properties here simply forward to
 * OtherSettingsViewModel. Activate loads state from the configuration and, when the parent has
 * preview info, also starts background fetches and exposes the preview-only options.
 * SaveViewModelData writes everything back, and IsModified and AllowExit combine this page's
 * checks with those of its children.
 */
using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.UI.WPF.Commands;
using SelsaRix.UI.WPF.SettingsWindow.SettignsViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace SelsaRix.UI.WPF.SettingsWindow.ViewModels
{
    public class SWSettingsViewModel : SettingsViewModel
    {
        /// <summary>
        /// One bit per collapsible section. All (255) is the OR of the eight bits, and the combined
        /// value is stored in the configuration as an int.
        /// </summary>
        [Flags]
        public enum ExpanderState
        {
            None = 0,
            Expander1 =1,
            Expander2 =2,
            Expander3 =4,
            Expander4 =8,
            Expander5 =16,
            Expander6 =32,
            Expander7 = 64,
            Expander8 =128,
            All =255
        }
        /// <summary>
        /// Holds most general options. Several properties and commands below forward to it, and
        /// this class activates it, saves it and checks it for changes directly.
        /// </summary>
        private readonly OtherSettingsViewModel otherSettingsViewModel;
        private bool keepExistingPartNumbers;
        private bool generateNewPartNumbers;
        private bool hasError;
        private bool dialogOverlayVisibility;
        /// <summary>
        /// Lists every PartNumberStorage value except Automatic, so Automatic cannot be picked. A
        /// new array is built on each read.
        /// </summary>
        public Array PNStorages { 
            get =>Enum.GetValues(typeof(PartNumberStorage)).Cast<PartNumberStorage>().Where(i=>i != PartNumberStorage.Automatic).ToArray();
        }
        public PartNumberStorage SelectedPartNumberStorage { get; set; }
        public bool InPreviewContext { get; set; }
        /// <summary>
        /// Preview values are recomputed from the parent's preview info on every read and fall back
        /// to an empty string when there is no preview.
        /// </summary>
        public string PreviewAssemblyName => vm.GetPreviewInfo()?.GetAssemblyName() ?? string.Empty;
        public string PreviewPartNumber => vm.GetPreviewInfo()?.GetPartNumber(otherSettingsViewModel.SelectedPartNumber) ?? string.Empty;
        public string PreviewPartNumberURL { get; set; }
        public string PreviewSaveButton
        {
            get
            {
                // The label follows the preview's BOM state: false gives "Create BOM", true gives
                // "Update BOM", and a null result (no preview info) gives "Save".
                var exists = vm.GetPreviewInfo()?.GetBOMExists();
                if (exists != null)
                {
                    return exists.Value == false ? "Create BOM" : "Update BOM";
                }
                else return "Save";
            }
        }
        public bool KeepExistingPartNumbers
        {
            get => keepExistingPartNumbers;
            set
            {
                keepExistingPartNumbers = value;
                OnPropertyChanged(nameof(KeepExistingPartNumbers));
            }
        }
        public bool GenerateNewPartNumbers
        {
            get => generateNewPartNumbers;
            set
            {
                generateNewPartNumbers = value;
                OnPropertyChanged(nameof(GenerateNewPartNumbers));
            }
        }
        /// <summary>
        /// Zero when there is no preview, which also turns DisplayLightweightComponentsInfo off.
        /// </summary>
        public int LigthweightComponentsCount => vm.GetPreviewInfo()?.GetLightweightComponentsCount() ?? 0;
        public bool DisplayLightweightComponentsInfo => LigthweightComponentsCount > 0;
        public bool ResolveLightweightComponents { get; set; }
        public bool GroupConfigurationWithSamePartNumbers
        {
            get => otherSettingsViewModel.GroupConfigurationWithSamePartNumbers;
            set => otherSettingsViewModel.GroupConfigurationWithSamePartNumbers = value;
        }
        public bool IncludeWeldmentCutListsAsSubAssemblies
        {
            get => otherSettingsViewModel.IncludeWeldmentCutListsAsSubAssemblies;
            set => otherSettingsViewModel.IncludeWeldmentCutListsAsSubAssemblies = value;
        }
        public bool IncludeWeldmentSegments
        {
            get => otherSettingsViewModel.IncludeWeldmentSegments;
            set => otherSettingsViewModel.IncludeWeldmentSegments = value;
        }
        public bool UseCategories
        {
            get => otherSettingsViewModel.UseCategories;
            set => otherSettingsViewModel.UseCategories = value;
        }
        public bool OrderBOM
        {
            get => otherSettingsViewModel.OrderBOM;
            set => otherSettingsViewModel.OrderBOM = value;
        }
        public bool EnableCrossHighlighting
        {
            get => otherSettingsViewModel.EnableCrossHighlighting;
            set => otherSettingsViewModel.EnableCrossHighlighting = value;
        }
        public string SelectedPartNumber
        {
            get => otherSettingsViewModel.SelectedPartNumber;
            set
            {
                otherSettingsViewModel.SelectedPartNumber = value;
                // PreviewPartNumber is computed from the selected part number, so it is announced
                // as well to refresh the preview.
                OnPropertyChanged(nameof(PreviewPartNumber));
            }
        }
        public List<string> Properties
        {
            get => otherSettingsViewModel.Properties;
            set => otherSettingsViewModel.Properties = value;
        }
        public bool HasError
        {
            get
            {
                return hasError;
            }
            set
            {
                // Change notification fires only when the value actually changes.
                if (hasError != value)
                {
                    hasError = value;
                    OnPropertyChanged(nameof(HasError));
                }
            }
        }

        #region CustomTypeProperty Types

        public List<string> TypeValidProperties { get; set; }
        public string SelectedPropertyForCustomTypeValue { get; set; }
        public bool SelectedPropertyForCustomTypeValueVisibility { get; set; }
        public bool CustomTypeComboBoxIsEnabled { get; set; }
        #endregion

        #region vers 1.0.100.10 properties / commands
        public ICommand CategoryChooserCommand
        {
            get => otherSettingsViewModel.CategoryChooserCommand;
        }
        public ICommand IncludeWeldmentCommand
        {
            get => otherSettingsViewModel.IncludeWeldmentCommand;
        }
        public bool DialogOverlayVisibility
        {
            get => dialogOverlayVisibility;
            set
            {
                dialogOverlayVisibility = value;
                OnPropertyChanged(nameof(DialogOverlayVisibility));
            }
        }

        public ICommand SwitchAppViewSWCommand
        {
            get
            {
                // The view switches immediately unless IsAdvanced is true and IsModified reports
                // changes. In that case only the confirmation overlay is shown; StartModeSwitchCmd
                // then performs the switch, and HideOverlay cancels.
                return new Command(() =>
                {
                    if (IsAdvanced == false)
                    {
                        this.SwitchAppViewCommand?.Execute(null);
                    }
                    else if (IsModified())
                    {
                        DialogOverlayVisibility = true;
                    }
                    else
                    {
                        this.SwitchAppViewCommand?.Execute(null);
                    }
                });
            }
        }
        public ICommand HideOverlay
        {
            get
            {
                return new Command(() =>
                {
                    DialogOverlayVisibility = false;
                });
            }
        }
        public ICommand StartModeSwitchCmd
        {
            get
            {
                return new Command(() =>
                {
                    DialogOverlayVisibility = false;
                    this.SwitchAppViewCommand?.Execute(null);
                });
            }
        }
        public ICommand SelsaRixUrlCmd
        {
            get
            {
                return new Command(() =>
                {
                    // An empty URL makes the command do nothing, for example before TryGetUrlAsync
                    // has finished or when it found no URL. Otherwise the shell opens the URL.
                    if (!string.IsNullOrEmpty(PreviewPartNumberURL))
                    {
                        using (var process = new Process())
                        {
                            process.StartInfo.UseShellExecute = true;
                            process.StartInfo.FileName = PreviewPartNumberURL;
                            process.Start();
                        }
                    }
                });
            }
        }
        public PartNumberFormatViewModel PNFormatViewModel { get; }

        /// <summary>
        /// Each section flag maps to one bit of Expanders: true ORs the bit in, and false clears it
        /// with AND NOT. For example, with Expanders = 5 (Expander1 and Expander3), clearing
        /// Expander1 leaves 4.
        /// </summary>
        public bool BOMConfigurationSettingsExpanded
        {
            get => Expanders.HasFlag(ExpanderState.Expander1);
            set
            {
                if (value)
                {
                    Expanders |= ExpanderState.Expander1;
                }
                else
                {
                    Expanders &= ~ExpanderState.Expander1;
                }
            }
        }
        public bool AdvancedPropertySettingsExpanded
        {
            get => Expanders.HasFlag(ExpanderState.Expander2);
            set
            {
                if (value)
                {
                    Expanders |= ExpanderState.Expander2;
                }
                else
                {
                    Expanders &= ~ExpanderState.Expander2;
                }
            }
        }
        public bool PartNumberSettingsExpanded
        {
            get => Expanders.HasFlag(ExpanderState.Expander3);
            set
            {
                if (value)
                {
                    Expanders |= ExpanderState.Expander3;
                }
                else
                {
                    Expanders &= ~ExpanderState.Expander3;
                }
            }
        }
        public bool ComponentHandlingSettingsExpanded
        {
            get => Expanders.HasFlag(ExpanderState.Expander4);
            set
            {
                if (value)
                {
                    Expanders |= ExpanderState.Expander4;
                }
                else
                {
                    Expanders &= ~ExpanderState.Expander4;
                }
            }
        }
        public bool StructureSettingsExpanded
        {
            get => Expanders.HasFlag(ExpanderState.Expander5);
            set
            {
                if (value)
                {
                    Expanders |= ExpanderState.Expander5;
                }
                else
                {
                    Expanders &= ~ExpanderState.Expander5;
                }
            }
        }
        public bool FileAndFileOptionsSettingsExpanded
        {
            get => Expanders.HasFlag(ExpanderState.Expander6);
            set
            {
                if (value)
                {
                    Expanders |= ExpanderState.Expander6;
                }
                else
                {
                    Expanders &= ~ExpanderState.Expander6;
                }
            }
        }
        public bool FileManagerSettingsExpander
        {
            get => Expanders.HasFlag(ExpanderState.Expander7);
            set
            {
                if (value)
                {
                    Expanders |= ExpanderState.Expander7;
                }
                else
                {
                    Expanders &= ~ExpanderState.Expander7;
                }
            }
        }

        public bool AdvancedOptionsSettingsExpanded
        {
            get => Expanders.HasFlag(ExpanderState.Expander8);
            set
            {
                if (value)
                {
                    Expanders |= ExpanderState.Expander8;
                }
                else
                {
                    Expanders &= ~ExpanderState.Expander8;
                }
            }
        }
        private ExpanderState _expanders;
        /// <summary>
        /// Persisted as an int by SaveViewModelData and restored by Activate.
        /// </summary>
        public ExpanderState Expanders
        {
            get => _expanders;
            set
            {
                _expanders = value;
                OnPropertyChanged(nameof(Expanders));
            }
        }
        #endregion
        public SWSettingsViewModel(MainWindowViewModel vm) : base()
        {
            // vm is set before any child view model is constructed, because each child is given
            // this.vm.
            this.vm = vm;
            this.otherSettingsViewModel = new OtherSettingsViewModel(this.vm);
            PropertyFilterViewModel = new PropertiesFilterViewModel(this.vm);
            CatSettingsViewModel = new CatalogSettingsViewModel(this.vm);
            CloudSettings = new CloudSettingsViewModel(this.vm);
            BomSettingsViewModel = new BomSettingsViewModel(this.vm);
            SystemSettingsViewModel = new SystemSettingsViewModel(this.vm);
            PNFormatViewModel = new PartNumberFormatViewModel(this.vm);
            // Catalog changes update the part-number format in preview mode. Filter changes on the
            // parent show or hide the custom type property selector.
            CatSettingsViewModel.PropertyChanged += SelectedCatalogChanged;
            this.vm.OnFilterChanged += PropertyFilterChanges;
            // Registers the children in the base class's viewModels list. otherSettingsViewModel
            // and PNFormatViewModel are not in this list.
            viewModels = new List<ViewModelBase> { BomSettingsViewModel, PropertyFilterViewModel, CatSettingsViewModel, CloudSettings, SystemSettingsViewModel };
        }
        public override void Activate(ViewModelData viewModelData)
        {
            // Preview mode is decided on each activation by whether the parent currently returns
            // preview info.
            InPreviewContext=vm.GetPreviewInfo()!=null;
            if (InPreviewContext)
            {
                // Started without awaiting. The URL arrives later through a PropertyChanged
                // notification.
                TryGetUrlAsync();
            }
            Expanders =(ExpanderState)vm.Configuration.ExpandersState;
            // Until this page has been saved once, all eight sections open. SaveViewModelData sets
            // ExpandersInitialized, after which the stored bits are used.
            if (!vm.Configuration.ExpandersInitialized)
            {
                Expanders = ExpanderState.All;
            }
            if (InPreviewContext)
            {
                KeepExistingPartNumbers = vm.Configuration.KeepExistingPartNumbers;
                // The two radio options are set as complements of the single stored flag.
                GenerateNewPartNumbers = !vm.Configuration.KeepExistingPartNumbers;
                // Maps the stored display string back to the enum, falling back to BOMView.
                SelectedPartNumberStorage = UIHelper.DisplayAttributeStringToEnum<PartNumberStorage>(vm.Configuration.PartNumberStorage, PartNumberStorage.BOMView);
            }
            base.Activate(viewModelData);
            otherSettingsViewModel.Activate(viewModelData);

            if (vm.Configuration is ConfigurationModelSolidWorksAddIn ConfModel)
            {
                // Custom type property names are fetched in the background only when the
                // configuration is the add-in model type.
                GetSelsaRixPropertiesAsync();
            }

            SelectedPropertyForCustomTypeValue = vm.Configuration.SelectedPropertyForCustomTypeValue;
            // An empty stored selection defaults to "Type".
            if (string.IsNullOrEmpty(SelectedPropertyForCustomTypeValue))
            {
                SelectedPropertyForCustomTypeValue = "Type";
                OnPropertyChanged(nameof(SelectedPropertyForCustomTypeValue));
            }

            if (InPreviewContext)
            {
                // In preview mode the controls for switching views are hidden.
                ShouldDisplaySwitchAppViewControls = false;
                OnPropertyChanged(nameof(ShouldDisplaySwitchAppViewControls));
            }
            // An empty property name tells WPF bindings that every property changed. This lets
            // values set above without their own notification, such as the preview flags and
            // storage selection, reach the view.
            OnPropertyChanged(string.Empty);
        }
        public override bool SaveViewModelData()
        {
            // Marks the expanders as saved, so the next Activate stops forcing all sections open.
            vm.Configuration.ExpandersInitialized = true;
            vm.Configuration.ExpandersState = (int)Expanders;
            vm.Configuration.SelectedPropertyForCustomTypeValue = SelectedPropertyForCustomTypeValue;
            // If no property is selected or HasError is set, "Type" is stored instead of the
            // selection.
            if (string.IsNullOrEmpty(SelectedPropertyForCustomTypeValue) || HasError)
            {
                vm.Configuration.SelectedPropertyForCustomTypeValue = "Type";
            }
            if (InPreviewContext)
            {
                // Preview results are handed to the parent. The storage choice and the keep flag
                // are also persisted in the configuration.
                vm.PreviewContextResult = true;
                vm.GeneratePartNumbers = GenerateNewPartNumbers;
                vm.ResolveLightweightComponents = ResolveLightweightComponents;
                vm.PNPattern = PNFormatViewModel.Pattern;
                vm.Configuration.PartNumberStorage = SelectedPartNumberStorage.GetDisplayName();
                vm.Configuration.KeepExistingPartNumbers = KeepExistingPartNumbers;
            }
            // otherSettingsViewModel saves first, and the && skips the base save if it returns
            // false.
            return otherSettingsViewModel.SaveViewModelData() && base.SaveViewModelData();
        }
        /// <summary>
        /// used by the configure button to know if any changes were made while settings window was open
        /// </summary>
        /// <returns></returns>
        public override bool IsModified()
        {
            // This page's own fields are compared first, then each child in order; || stops at the
            // first one reporting a change. Storage is compared only in preview mode, as the
            // display name against the stored string.
            var ConfModel = vm.Configuration as ConfigurationModelSolidWorksAddIn;
            if (ConfModel.SelectedPropertyForCustomTypeValue != SelectedPropertyForCustomTypeValue)
            {
                return true;
            }
            if (InPreviewContext && !string.Equals(vm.Configuration.PartNumberStorage,SelectedPartNumberStorage.GetDisplayName()))
            {
                return true;
            }
            return PropertyFilterViewModel.IsModified()
                || CatSettingsViewModel.IsModified()
                || CloudSettings.IsModified()
                || BomSettingsViewModel.IsModified()
                || SystemSettingsViewModel.IsModified()
                || otherSettingsViewModel.IsModified()
                || base.IsModified();
        }
        /// <summary>
        /// used by the Save button to know if something is wrong
        /// </summary>
        /// <returns></returns>
        public override bool AllowExit()
        {
            var ConfModel = vm.Configuration as ConfigurationModelSolidWorksAddIn;
            // Exit is refused only when the configuration is the add-in type, HasError is true and
            // the custom type selector is visible. For example, HasError true with the selector
            // hidden still allows exit.
            return ConfModel == null || ConfModel == null || (!HasError || !SelectedPropertyForCustomTypeValueVisibility);
        }
        protected override bool OnAllowSave()
        {
            // In preview mode the part-number pattern must pass its own check before AllowExit and
            // the base check are consulted.
            if (this.InPreviewContext && this.PNFormatViewModel.AllowExit()==false)
            {
                return false;
            }
            return AllowExit() && base.OnAllowSave();
        }
        #region Helper methods
        private async void GetSelsaRixPropertiesAsync()
        {
            var ConfModel = vm.Configuration as ConfigurationModelSolidWorksAddIn;
            if (ConfModel != null)
            {
                // The fetch runs on a worker thread. After the await, the combo box is enabled and
                // both properties are announced.
                TypeValidProperties = await Task.Run(() => GetSelsaRixProperties());
                CustomTypeComboBoxIsEnabled = true;
                OnPropertyChanged(nameof(TypeValidProperties));
                OnPropertyChanged(nameof(CustomTypeComboBoxIsEnabled));
            }
        }
        private void SelectedCatalogChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only in preview mode, and only for SelectedCatalog changes, is the new catalog
            // passed to the part-number format model.
            if (InPreviewContext)
            {
                if (string.Equals(e.PropertyName, nameof(CatalogSettingsViewModel.SelectedCatalog)))
                {
                    if(sender is CatalogSettingsViewModel catalogViewModel)
                    {
                        PNFormatViewModel.UpdateCatalogInfo(catalogViewModel.SelectedCatalog);
                    }
                }
            }
        }
        private void PropertiesPulledFromSelsaRix(object sender, EventArgs e)
        {
            CustomTypeComboBoxIsEnabled = true;
            OnPropertyChanged(nameof(TypeValidProperties));
            OnPropertyChanged(nameof(CustomTypeComboBoxIsEnabled));
        }
        private void PropertyFilterChanges(object sender, BOMTemplate e)
        {
            // The selector is shown only if the template from the parent contains a "Type"
            // property. A null template hides it.
            SelectedPropertyForCustomTypeValueVisibility = e?.ContainsProperty("Type") ?? false;
            OnPropertyChanged(nameof(SelectedPropertyForCustomTypeValueVisibility));
        }
        private List<string> GetSelsaRixProperties()
        {
            try
            {
                // Keeps only properties whose DataType is exactly "T" and returns their names. Any
                // exception from the API yields a list holding only "Type", so the selector still
                // offers its default.
                return vm.Api.GetOpenProperties().Where(p => string.Equals(p.DataType, "T")).Select(p => p.Name).ToList();
            }
            catch
            {
                return new List<string>() { "Type" };
            }
        }

        private async void TryGetUrlAsync()
        {
            if (InPreviewContext)
            {
                // GetPreviewInfo is called again on the worker thread. A null or empty URL leaves
                // PreviewPartNumberURL unchanged.
                var url = await Task.Run(() => vm.GetPreviewInfo()?.GetBOMUrl());
                if (!string.IsNullOrEmpty(url))
                {
                    PreviewPartNumberURL = url;
                    OnPropertyChanged(nameof(PreviewPartNumberURL));
                }
            }
        }
        #endregion
    }
}
