using SelsaRix.ConfigurationStore.Models;
using SelsaRix.GarmeTia.Models;
using SelsaRix.UI.WPF.Services;
using System.Collections.Generic;
using System.Linq;

namespace SelsaRix.UI.WPF.SettingsWindow.SettignsViewModels
{
    /// <summary>
    /// Which properties go into the BOM: the local property filter (a BOM template of the
    /// configuration) and the SelsaRix BOM template the new BOM is created from.
    /// </summary>
    public class PropertiesFilterViewModel : ViewModelBase
    {
        private readonly MainWindowViewModel vm;
        private readonly BomTemplatesService bomTemplatesService;
        private BOMTemplate selectedFilter;

        /// <summary>
        /// The default template (every property) first, then the configuration's templates.
        /// </summary>
        public List<BOMTemplate> Filters { get; private set; }

        public BOMTemplate SelectedFilter
        {
            get => selectedFilter;
            set
            {
                selectedFilter = value;
                OnPropertyChanged(nameof(SelectedFilter));
                vm.FilterChanged(value);
            }
        }

        public List<SelsaRixTemplate> BomTemplates { get; private set; }

        public SelsaRixTemplate SelectedBomTemplate { get; set; }

        public PropertiesFilterViewModel(MainWindowViewModel vm)
        {
            this.vm = vm;
            bomTemplatesService = new BomTemplatesService(vm);
        }

        public override void Activate(ViewModelData viewModelData)
        {
            Filters = new List<BOMTemplate> { BOMTemplate.Default };
            Filters.AddRange(vm.Configuration.Templates ?? new List<BOMTemplate>());
            OnPropertyChanged(nameof(Filters));
            SelectedFilter = vm.Configuration.GetBoMTemplate();

            BomTemplates = bomTemplatesService.GetBomTemplates();
            SelectedBomTemplate = BomTemplates.FirstOrDefault(t => t.Id == (vm.Configuration.SelsaRixTemplate.Value ?? string.Empty));
            OnPropertyChanged(nameof(BomTemplates));
            OnPropertyChanged(nameof(SelectedBomTemplate));
        }

        public override bool SaveViewModelData()
        {
            // The default template is stored as no template.
            vm.Configuration.BomTemplate = SelectedFilter == null || SelectedFilter == BOMTemplate.Default ? null : SelectedFilter.Name;
            vm.Configuration.SelsaRixTemplate = SelectedBomTemplate == null
                ? new NameValuePair<string>()
                : new NameValuePair<string>(SelectedBomTemplate.Name, SelectedBomTemplate.Id);
            return true;
        }

        public override bool IsModified()
        {
            return vm.Configuration.GetBoMTemplate() != (SelectedFilter ?? BOMTemplate.Default)
                || (vm.Configuration.SelsaRixTemplate.Value ?? string.Empty) != (SelectedBomTemplate?.Id ?? string.Empty);
        }
    }
}
