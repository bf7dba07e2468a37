/*
 * Settings-page view model that moves two configuration values between the main window's
 * configuration and bindable properties. Activate loads the thumbnail flag (inverted into
 * SendImages), whether the BOM type selector is enabled, and the BOM type. SaveViewModelData
 * writes the flag and BOM type back. If Save runs before Activate, the unloaded defaults are
 * written.
 */
using System.Collections.Generic;
using SelsaRix.ConfigurationStore;
using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.ConfigurationStore.Models;
using ViewModelBase = SelsaRix.UI.WPF.ViewModelBase;

namespace SelsaRix.UI.WPF.SettingsWindow.SettignsViewModels
{
    public class BomSettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// Activate, Save and IsModified read and write vm.Configuration directly, not the Config
        /// property.
        /// </summary>
        private readonly MainWindowViewModel vm;
        private bool                         sendImages;
        private EBOMType                     selectedBomType;
        private bool                         bomTypeEnabled;

        public ConfigurationModel Config { get; set; }

        public BomSettingsViewModel(MainWindowViewModel vm)
        {
            this.vm = vm;
            Config  = vm.Configuration;
        }

        public bool SendImages
        {
            get => sendImages;
            set
            {
                sendImages = value;
                OnPropertyChanged(nameof(SendImages));
            }
        }

        public EBOMType SelectedBOMType
        {
            get => selectedBomType;
            set
            {
                selectedBomType = value;
                OnPropertyChanged(nameof(SelectedBOMType));
            }
        }

        public bool BOMTypeEnabled
        {
            get => bomTypeEnabled;
            set
            {
                bomTypeEnabled = value;
                OnPropertyChanged(nameof(BOMTypeEnabled));
            }
        }

        /// <summary>
        /// Builds a new three-entry list on every read, in this fixed order.
        /// </summary>
        public List<EBOMType> Items => new List<EBOMType>
                                       {
                                               EBOMType.Assemblies,
                                               EBOMType.SimpleComponents,
                                               EBOMType.DetailedComponents
                                       };

        public override bool SaveViewModelData()
        {
            // The setting is stored inverted, matching Activate: SendImages true writes
            // SendThumbnails false.
            vm.Configuration.SendThumbnails = !SendImages;
            vm.Configuration.BOMtype        = SelectedBOMType;

            return true;
        }

        public override void Activate(ViewModelData viewModelData)
        {
            SendImages = !vm.Configuration.SendThumbnails;
            try
            {
                // Try to find the specific setting for BOM Type.
                // Otherwise leave it enabled (e.g. for Inventor and the other Add-ins, we leave it returning true
                BOMTypeEnabled = UIHelper.GetControlVisibility(vm.Configuration, ConfigurationControls.BOMtype);
            }
            catch
            {
                // Any exception from the visibility lookup leaves the BOM type selector enabled.
                BOMTypeEnabled = true;
            }

            // If we only want to support UP to Assemblies BOM Type, E.G. SelsaRix BOM Monitor in Altium.
            if (vm.Configuration is ConfigurationModelAltium)
            {
                // Altium configurations always show Assemblies, whatever BOMtype holds, so saving
                // writes Assemblies back.
                SelectedBOMType = EBOMType.Assemblies;
            }
            else
            {
                SelectedBOMType = vm.Configuration.BOMtype;
            }
        }

        /// <summary>
        /// Checks if the viewmodel data has been modified
        /// </summary>
        public override bool IsModified()
        {
            // Only the thumbnail flag is compared, so a changed BOM type alone is not reported.
            // Example: SendThumbnails true and SendImages false gives true == true, so this
            // returns false.
            return !(vm.Configuration.SendThumbnails == !SendImages);
        }
    }
}
