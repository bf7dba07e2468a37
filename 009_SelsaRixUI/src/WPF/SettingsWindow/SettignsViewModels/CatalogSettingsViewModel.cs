using SelsaRix.ConfigurationStore.Models;
using System.Collections.Generic;
using System.Linq;

namespace SelsaRix.UI.WPF.SettingsWindow.SettignsViewModels
{
    /// <summary>
    /// The default SelsaRix catalog items are saved to, chosen among the catalogs the user may
    /// write to.
    /// </summary>
    public class CatalogSettingsViewModel : ViewModelBase
    {
        private readonly MainWindowViewModel vm;
        private NameValuePair<string> selectedCatalog;

        public List<NameValuePair<string>> Catalogs { get; private set; }

        public NameValuePair<string> SelectedCatalog
        {
            get => selectedCatalog;
            set
            {
                selectedCatalog = value;
                OnPropertyChanged(nameof(SelectedCatalog));
            }
        }

        public CatalogSettingsViewModel(MainWindowViewModel vm)
        {
            this.vm = vm;
        }

        public override void Activate(ViewModelData viewModelData)
        {
            Catalogs = vm.CatalogsService.GetCatalogs() ?? new List<NameValuePair<string>>();
            OnPropertyChanged(nameof(Catalogs));
            var stored = vm.Configuration.SelsaRixCatalog;
            // Matched by id; a stored catalog the user can no longer see leaves no selection.
            SelectedCatalog = Catalogs.FirstOrDefault(c => !string.IsNullOrEmpty(c.Value) && c.Value == stored.Value);
        }

        public override bool SaveViewModelData()
        {
            if (!string.IsNullOrEmpty(SelectedCatalog.Value))
            {
                vm.Configuration.SelsaRixCatalog = SelectedCatalog;
            }
            return true;
        }

        public override bool IsModified()
        {
            return !string.IsNullOrEmpty(SelectedCatalog.Value) && SelectedCatalog.Value != vm.Configuration.SelsaRixCatalog.Value;
        }
    }
}
