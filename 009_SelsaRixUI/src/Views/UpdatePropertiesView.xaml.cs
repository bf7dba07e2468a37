using SelsaRix.ConfigurationStore.Models;
using SelsaRix.GarmeTia;
using SelsaRix.GarmeTia.Models.SelsaRixDocument;
using SelsaRix.UI.ViewModels;
using System.Windows;

namespace SelsaRix.UI.Views
{
    public partial class UpdatePropertiesView : Window
    {
        public SelsaRixDocument SelsaRixDocument { get; set; }

        public UpdatePropertiesView(string partNumber, string fileName, SelsaRixWebService api, ConfigurationModel configuration)
        {
            InitializeComponent();
            // The view model gets the window itself, and SelsaRixDocument is never set here.
            this.DataContext = new UpdatePropertiesViewModel(this, api, configuration, partNumber, fileName);
        }
    }
}
