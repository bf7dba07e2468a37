using SelsaRix.ConfigurationStore.Models;
using SelsaRix.UI.Forms;
using SelsaRix.UI.WPF.Commands;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace SelsaRix.UI.WPF.SettingsWindow.SettignsViewModels
{
    /// <summary>
    /// Structure and part number options: configurations, weldments, categories, BOM order, cross
    /// highlighting and the CAD property that holds the part number.
    /// </summary>
    public class OtherSettingsViewModel : ViewModelBase
    {
        private readonly MainWindowViewModel vm;

        public bool GroupConfigurationWithSamePartNumbers { get; set; }
        public bool IncludeWeldmentCutListsAsSubAssemblies { get; set; }
        public bool IncludeWeldmentSegments { get; set; }
        public bool UseCategories { get; set; }
        public bool OrderBOM { get; set; }
        public bool EnableCrossHighlighting { get; set; }

        /// <summary>
        /// The CAD property read as the part number.
        /// </summary>
        public string SelectedPartNumber { get; set; }

        /// <summary>
        /// The property names of the open CAD model, offered for SelectedPartNumber.
        /// </summary>
        public List<string> Properties { get; set; }

        /// <summary>
        /// Opens the category chooser on the CAD properties; it edits the category settings of the
        /// configuration itself.
        /// </summary>
        public ICommand CategoryChooserCommand => new Command(OnChooseCategories);

        /// <summary>
        /// Weldment segments are only read inside cut lists, so clearing cut lists clears segments.
        /// </summary>
        public ICommand IncludeWeldmentCommand => new Command(() =>
        {
            if (!IncludeWeldmentCutListsAsSubAssemblies)
            {
                IncludeWeldmentSegments = false;
                OnPropertyChanged(nameof(IncludeWeldmentSegments));
            }
        });

        public OtherSettingsViewModel(MainWindowViewModel vm)
        {
            this.vm = vm;
        }

        public override void Activate(ViewModelData viewModelData)
        {
            var configuration = vm.Configuration;
            GroupConfigurationWithSamePartNumbers = configuration.GroupAllConfigurations;
            IncludeWeldmentCutListsAsSubAssemblies = configuration.IncludeWeldment;
            IncludeWeldmentSegments = (configuration as ConfigurationModelSolidWorksAddIn)?.ReturnWeldmentSegmentLenght ?? false;
            UseCategories = configuration.UseCategories;
            OrderBOM = configuration.EnableBomOrdering;
            EnableCrossHighlighting = configuration.AllowBrowserSelection;
            SelectedPartNumber = configuration.PartNumberProperty;

            var properties = new List<string>();
            vm.PropertiesExtractor?.Invoke(properties);
            // The stored property stays selectable even when the open model lacks it.
            if (!string.IsNullOrEmpty(SelectedPartNumber) && !properties.Contains(SelectedPartNumber))
            {
                properties.Add(SelectedPartNumber);
            }
            Properties = properties.Distinct().OrderBy(p => p).ToList();

            OnPropertyChanged(string.Empty);
        }

        public override bool SaveViewModelData()
        {
            var configuration = vm.Configuration;
            configuration.GroupAllConfigurations = GroupConfigurationWithSamePartNumbers;
            configuration.IncludeWeldment = IncludeWeldmentCutListsAsSubAssemblies;
            if (configuration is ConfigurationModelSolidWorksAddIn swConfiguration)
            {
                swConfiguration.ReturnWeldmentSegmentLenght = IncludeWeldmentSegments;
            }
            configuration.UseCategories = UseCategories;
            configuration.EnableBomOrdering = OrderBOM;
            configuration.AllowBrowserSelection = EnableCrossHighlighting;
            if (!string.IsNullOrEmpty(SelectedPartNumber))
            {
                configuration.PartNumberProperty = SelectedPartNumber;
            }
            return true;
        }

        public override bool IsModified()
        {
            var configuration = vm.Configuration;
            return configuration.GroupAllConfigurations != GroupConfigurationWithSamePartNumbers
                || configuration.IncludeWeldment != IncludeWeldmentCutListsAsSubAssemblies
                || configuration.UseCategories != UseCategories
                || configuration.EnableBomOrdering != OrderBOM
                || configuration.AllowBrowserSelection != EnableCrossHighlighting
                || !string.Equals(configuration.PartNumberProperty, SelectedPartNumber);
        }

        private void OnChooseCategories()
        {
            using (var form = new CategorySelectorForm(vm.Configuration, vm.Api, Properties))
            {
                form.ShowDialog(new WindowWrapper(vm.GetContainerWindowHandle()));
            }
            UseCategories = vm.Configuration.UseCategories;
            OnPropertyChanged(nameof(UseCategories));
        }
    }
}
