using SelsaRix.ConfigurationStore.Enums;
using System.Windows;
using System.Windows.Forms;

namespace SelsaRix.Monitor.DataModel.WPF.MonitorMode
{
    public partial class MonitorForm : Window
    {
        public Window WpfForm
        {
            get { return this; }
        }

        private readonly MonitorFormModel monitorModel = null;

        public MonitorForm()
        {
            this.InitializeComponent();

            // The model takes this window, so it is built after InitializeComponent.
            this.monitorModel = new MonitorFormModel(this);

            // Binding
            this.DataContext = this.monitorModel;
        }

        public void SetTabIndex(int newIndex)
        {
            this.monitorModel.SetTabIndex(newIndex);
        }

        public void ShowBalloonTip(string tipText, string url)
        {
            this.monitorModel.ShowBalloonTip(tipText, url, "[SelsaRix]", ToolTipIcon.Info);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Setting and clearing Topmost brings the window to the front without keeping it above
            // other windows.
            this.Topmost = true;

            this.Topmost = false;
            this.Activate();
        }
    }
}
