using SelsaRix.ConfigurationStore.Models;

namespace SelsaRix.UI.WPF.SettingsWindow.SettignsViewModels
{
    /// <summary>
    /// Solid Edge only: whether the display configurations of the model are read as well.
    /// </summary>
    public class IncludeConfigPropertyView : ViewModelBase
    {
        private readonly MainWindowViewModel vm;

        public bool ExtractDisplayConfigurations { get; set; }

        public IncludeConfigPropertyView(MainWindowViewModel vm)
        {
            this.vm = vm;
        }

        public override void Activate(ViewModelData viewModelData)
        {
            ExtractDisplayConfigurations = (vm.Configuration as ConfigurationModelSolidEdge)?.ExtractDisplayConfigurations ?? false;
            OnPropertyChanged(nameof(ExtractDisplayConfigurations));
        }

        public override bool SaveViewModelData()
        {
            if (vm.Configuration is ConfigurationModelSolidEdge solidEdgeConfiguration)
            {
                solidEdgeConfiguration.ExtractDisplayConfigurations = ExtractDisplayConfigurations;
            }
            return true;
        }

        public override bool IsModified()
        {
            return vm.Configuration is ConfigurationModelSolidEdge solidEdgeConfiguration
                && solidEdgeConfiguration.ExtractDisplayConfigurations != ExtractDisplayConfigurations;
        }
    }
}
