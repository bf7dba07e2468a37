using System.Collections.Generic;
using System.Windows;
using SelsaRix.ConfigurationStore;
using SelsaRix.ConfigurationStore.Models;

namespace GalroZo.UI.ViewModels
{
	/// <summary>
	/// View model of the BOM export message window: the message shown for the exported BOM, with
	/// the configuration and property names it was exported with.
	/// </summary>
	public class MainWindowViewModel
	{
		private readonly Window window;
		private readonly ConfigurationStore<ConfigurationModelAltium> configurationStore;

		public ConfigurationModelAltium Configuration { get; }

		public IEnumerable<string> Properties { get; }

		public string Message { get; }

		public string BomPartNumber { get; }

		public MainWindowViewModel(Window window, ConfigurationStore<ConfigurationModelAltium> configurationStore, ConfigurationModelAltium configuration, IEnumerable<string> properties, string message, string bomPartNumber)
		{
			this.window = window;
			this.configurationStore = configurationStore;
			Configuration = configuration;
			Properties = properties;
			Message = message;
			BomPartNumber = bomPartNumber;
		}
	}
}
