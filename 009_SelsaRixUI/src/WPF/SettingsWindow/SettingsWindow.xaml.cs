using SelsaRix.ConfigurationStore.Models;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;

namespace SelsaRix.UI.WPF.SettingsWindow
{
    /// <summary>
    /// The add-ins' settings window: sign-in, validation (licence checks) and the settings pages,
    /// all driven by MainWindowViewModel. DialogResult is true once the settings were saved.
    /// </summary>
    public partial class SettingsWindow : Window
    {
        private readonly MainWindowViewModel vm;

        /// <summary>
        /// The settings window. previewInfo is set when it is opened from a BOM preview, otherwise
        /// null.
        /// </summary>
        public SettingsWindow(ConfigurationModel configuration, Action<ICollection<string>> propertiesExtractor,
            ISettingsPreviewInfo previewInfo, Action<ConfigurationModel> saveSettings)
            : this(configuration, propertiesExtractor, previewInfo, saveSettings, false)
        {
        }

        /// <summary>
        /// The sign-in window: it saves and closes as soon as sign-in succeeds.
        /// </summary>
        public SettingsWindow(ConfigurationModel configuration, Action<ConfigurationModel> saveSettings)
            : this(configuration, null, null, saveSettings, true)
        {
        }

        private SettingsWindow(ConfigurationModel configuration, Action<ICollection<string>> propertiesExtractor,
            ISettingsPreviewInfo previewInfo, Action<ConfigurationModel> saveSettings, bool closeOnLogin)
        {
            InitializeComponent();
            vm = new MainWindowViewModel(configuration, propertiesExtractor, previewInfo, saveSettings,
                () => new WindowInteropHelper(this).Handle, CloseWithResult, closeOnLogin);
            DataContext = vm;
            // Sign-in may show message boxes owned by this window, so it starts once the window is
            // on screen.
            ContentRendered += OnFirstContentRendered;
        }

        private void OnFirstContentRendered(object sender, EventArgs e)
        {
            ContentRendered -= OnFirstContentRendered;
            vm.Start();
        }

        private void CloseWithResult(bool? result)
        {
            // Setting DialogResult closes a window shown by ShowDialog.
            DialogResult = result;
        }
    }
}
