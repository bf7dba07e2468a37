using SelsaRix.ConfigurationStore.Models;
using SelsaRix.UI.Commands;
using SelsaRix.UI.Views;
using SelsaRix.UI.WPF.UIHelpers;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace SelsaRix.UI.ViewModels
{
    /// <summary>
    /// The settings export window: every exportable setting gets a checkbox, and the checked ones
    /// are written to the XML file.
    /// </summary>
    public class ExportWindowViewModel
    {
        private readonly Window window;
        private readonly ConfigurationModel configuration;

        public List<PropertyInfo> Properties { get; }

        public List<FieldInfo> Fields { get; }

        public ICommand OkCommand => new RelayCommand<Window>(w => w.DialogResult = true);

        public ExportWindowViewModel(Window window, ConfigurationModel configuration)
        {
            this.window = window;
            this.configuration = configuration;
            var exporter = new SettingsExporter(configuration);
            Properties = exporter.Properties;
            Fields = exporter.Fields;
        }

        /// <summary>
        /// Writes the checked settings to path.
        /// </summary>
        public void ExportSettings(string path)
        {
            var view = (ExportSettingsView)window;
            ConfigurationHelper.SerializeSettings(path, configuration, view.GetDataToExport(Properties), view.GetDataToExport(Fields));
        }
    }
}
