/*
 * Shows the not-supported page bound to its own NotSupportedViewModel; SetStackTraceInfo pushes an
 * error text into that model for display.
 */
using SelsaRix.UI.ViewModels;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace SelsaRix.UI.Views
{
    public partial class EmbeddedBrowserNotSupportedView : UserControl
    {
        private readonly NotSupportedViewModel notSupportedViewModel;

        public EmbeddedBrowserNotSupportedView()
        {
            InitializeComponent();
            notSupportedViewModel = new NotSupportedViewModel();
            this.DataContext = notSupportedViewModel;
        }

        public void SetStackTraceInfo(string stackTrace)
        {
            notSupportedViewModel.StackTrace = stackTrace;
        }

        /// <summary>
        /// Starts the link's URI as a process, so the system's default handler for that URI opens
        /// it.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.ToString());
        }
    }
}
