using System.Windows;
using SelsaRix.Monitor.DataModel.WPF.MonitorMode;

namespace SelsaRix.Monitor
{
    /// <summary>
    /// The Monitor's start: shows the monitor window. Closing the window only hides it, so the
    /// application ends when the Exit menu closes it for good.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            new MonitorForm().Show();
        }
    }
}
