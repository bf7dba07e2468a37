using System.Windows.Interop;
using SelsaRix.AutoCADElectrical.Models;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.UI;
using SelsaRix.UI.WPF.SettingsWindow;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace SelsaRix.AutoCADElectrical
{
    partial class ACadExtractor
    {
        /// <summary>
        /// Shows the settings window on its login page when nobody is signed in. Returns true
        /// only when the window was closed with saved settings; the callers then reload the
        /// configuration from the store.
        /// </summary>
        private bool OnShowLoginWindow()
        {
            UIHelper.SetMouseWaitCursor();
            try
            {
                UIHelper.SetParentWindow(Application.MainWindow.Handle);
                SettingsWindow form = new SettingsWindow(cfgStore.Configuration, c => cfgStore.SaveConfiguration(c as ConfigurationModelAutoCADElectrical));
                new WindowInteropHelper(form)
                {
                    Owner = Application.MainWindow.Handle
                };
                form.Activated += (s, e) =>
                {
                    UIHelper.SetMouseDefaultCursor();
                };
                // A dialog closed without a true result counts as a failed login.
                return form.ShowDialog() == true;
            }
            finally
            {
                UIHelper.SetMouseDefaultCursor();
            }
        }
    }
}
