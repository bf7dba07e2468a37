using SelsaRix.ConfigurationStore.Models;
using SelsaRix.GarmeTia;
using SelsaRix.GarmeTia.Models.SelsaRixGraph;
using SelsaRix.UI.Commands;
using SelsaRix.UI.Views;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace SelsaRix.UI.ViewModels
{
    /// <summary>
    /// Update properties from SelsaRix: the user picks the catalog whose item with this part
    /// number supplies the values; OK loads that catalog into the view's SelsaRixDocument.
    /// </summary>
    public class UpdatePropertiesViewModel
    {
        private readonly Window window;
        private readonly SelsaRixWebService api;

        public string PartNumber { get; }

        public string FileName { get; }

        public string SourceProductName { get; }

        /// <summary>
        /// The catalogs holding the part number (name and catalog id), the user can write to.
        /// </summary>
        public List<NameValuePair<string>> Catalogs { get; }

        public NameValuePair<string> SelectedCatalog { get; set; }

        public ICommand OkCommand => new RelayCommand<Window>(OnOk, w => !string.IsNullOrEmpty(SelectedCatalog.Value));

        public ICommand CancelCommand => new RelayCommand<Window>(w => w.DialogResult = false);

        public UpdatePropertiesViewModel(Window window, SelsaRixWebService api, ConfigurationModel configuration, string partNumber, string fileName)
        {
            this.window = window;
            this.api = api;
            PartNumber = partNumber;
            FileName = fileName;
            SourceProductName = configuration.GetSourceProductName();
            List<GraphNode> catalogs = null;
            try
            {
                catalogs = api.GetCatalogListByPartNumber(partNumber);
            }
            catch (APIException)
            {
                // Like an empty result: no catalog to update from.
            }
            Catalogs = (catalogs ?? new List<GraphNode>())
                .Where(c => c.Permission == 7)
                .Select(c => new NameValuePair<string>(c.Name, c.ItemsId))
                .OrderBy(c => c.Name)
                .ToList();
            SelectedCatalog = Catalogs.FirstOrDefault();
        }

        private void OnOk(Window w)
        {
            ((UpdatePropertiesView)window).SelsaRixDocument = api.GetInventoryDocument(SelectedCatalog.Value);
            w.DialogResult = true;
        }
    }
}
