using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;

namespace SelsaRix.UI.WPF.Dialogs
{
	/// <summary>
	/// Interaction logic for WorkspaceManagerInstallation.xaml
	/// </summary>
	public partial class WorkspaceManagerInstallation : Window
	{
		private readonly BackgroundWorker worker;
		private readonly string downloadFullFileName;

		/// <summary>
		/// Initializes a new instance of the <see cref="WorkspaceManagerInstallation"/> class.
		/// </summary>
		/// <param name="downloadFolder">A download folder for Workspace Manager installer.</param>
		public WorkspaceManagerInstallation(string downloadFolder)
		{
			this.InitializeComponent();
			this.worker = new BackgroundWorker();
			// The installer name is fixed, so every download goes to the same path in the given
			// folder.
			this.downloadFullFileName = Path.Combine(downloadFolder, "SelsaRix_FileManager.msi");

			// Escape closes the window at every stage, including while a download runs.
			PreviewKeyDown += this.OnWorkspaceManagerInstallationPreviewKeyDown;
		}

		/// <summary>
		/// Handles the window preview key down event.
		/// </summary>
		private void OnWorkspaceManagerInstallationPreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				this.Close();
			}
		}


		/// <summary>
		/// Handles the learn SelsaRix Workspace Manager mode hyperlink click event.
		/// </summary>
		private void LearnModeHyperlinkClicked(object sender, RequestNavigateEventArgs e)
		{
			using (Process.Start(new ProcessStartInfo(e.Uri.ToString()) { UseShellExecute = true }))
			{
			}
		}

		/// <summary>
		/// Handles the download SelsaRix Workspace Manager installer hyperlink click event.
		/// </summary>
		private void DownloadInstallerHyperlinkClicked(object sender, RequestNavigateEventArgs e)
		{
			// The link is taken out of focus and the layout switches to the progress view before
			// the worker starts.
			this.downloadLink.Focusable = false;
			this.SetInstallationView();

			this.worker.DoWork += DownloadNewVersionAsync;

			var downloadUri = e.Uri.ToString();
			this.worker.RunWorkerAsync(argument: downloadUri);
		}

		/// <summary>
		/// Downloads new version of SelsaRix Workspace Manager 
		/// using async worker.
		/// </summary>
		private void DownloadNewVersionAsync(object sender, DoWorkEventArgs e)
		{
			var downloadUri = e.Argument as string;

			try
			{
				// SecurityProtocol is process-wide, so this also applies to every later connection
				// the process makes.
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

				// DownloadFileAsync returns once the transfer starts. Progress and the result
				// arrive through the events, and the catch sees only errors raised while starting,
				// such as a malformed URI.
				using (var webClient = new WebClient())
				{
					webClient.DownloadProgressChanged += this.DownloadProgressChanged;
					webClient.DownloadFileCompleted += this.DownloadFileCompleted;
					webClient.DownloadFileAsync(new Uri(downloadUri), this.downloadFullFileName);
				}
			}
			catch (Exception ex)
			{
                this.SetErrorView();
            }
		}

		/// <summary>
		/// Handles the download file progress changed event.
		/// </summary>
		private void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			// Download events can arrive off the UI thread, so the progress bar is updated through
			// the Dispatcher.
			this.Dispatcher.Invoke(() => { this.selsarixProgress.Value = e.ProgressPercentage; });
		}

		/// <summary>
		/// Handles the download file completed event.
		/// </summary>
		private void DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			// Cancellation and transfer errors both lead to the error view.
			if (e.Cancelled || e.Error != null)
			{
				this.SetErrorView();
				return;
			}

            // The installer must exist on disk before the finalization view offers to run it.
            if (!File.Exists(this.downloadFullFileName))
            {
				this.SetErrorView();
				return;
			}

            this.SetFinalizationView();
		}

		/// <summary>
		/// Handles the start installation button click event.
		/// </summary>
		private void StartInstallationButtonClicked(object sender, RoutedEventArgs e)
		{
			// Shell execute opens the .msi with its associated installer; the window closes right
			// after the launch.
			using (Process.Start(new ProcessStartInfo(this.downloadFullFileName) { UseShellExecute = true }))
            {
			}

			this.Close();
		}

		/// <summary>
		/// Handles the error Ok button click event.
		/// </summary>
		private void ErrorOkButtonClicked(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Sets installation layout.
		/// </summary>
		private void SetInstallationView()
		{
			// Views are switched through the Dispatcher because callers include download callbacks
			// off the UI thread.
			this.Dispatcher.Invoke(() =>
			{
				this.infoGrid.Visibility = Visibility.Collapsed;
				this.installationGrid.Visibility = Visibility.Visible;
			});
        }

        /// <summary>
        /// Sets finalization layout.
        /// </summary>
        private void SetFinalizationView()
        {
			this.Dispatcher.Invoke(() =>
			{
				this.installationGrid.Visibility = Visibility.Collapsed;
				this.finalizationGrid.Visibility = Visibility.Visible;
			});
        }

        /// <summary>
        /// Sets error layout.
        /// </summary>
        private void SetErrorView()
        {
			this.Dispatcher.Invoke(() =>
			{
				// Every other grid is hidden because the error can come from either the info or
				// the installation stage.
				this.infoGrid.Visibility = Visibility.Collapsed;
				this.installationGrid.Visibility = Visibility.Collapsed;
				this.finalizationGrid.Visibility = Visibility.Collapsed;
				this.errorGrid.Visibility = Visibility.Visible;
			});
        }
	}
}
