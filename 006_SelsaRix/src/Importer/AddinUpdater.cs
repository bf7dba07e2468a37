using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using SelsaRix.GarmeTia;
using SelsaRix.GarmeTia.Models;
using SelsaRix.Importer.Model;
using SelsaRix.InternalLogger;

namespace SelsaRix.Importer
{
    /// <summary>
    /// Keeps an add-in up to date: asks SelsaRix for the newest build of a product, downloads its
    /// package next to the add-in's settings and starts the installer. Plugin info needs no sign-in.
    /// </summary>
    public class AddinUpdater
    {
        private static readonly TimeSpan PollingPeriod = TimeSpan.FromHours(4);

        private readonly string _apiUrl;
        private readonly string _productName;
        private readonly Action _closeHostApplication;
        private readonly string _packageFileName;
        private readonly string _installerArguments;
        private readonly bool _quietInstall;
        private readonly Timer _pollingTimer;
        private PluginInfo _pluginInfo;
        private IntPtr _parentWindow;

        /// <summary>
        /// Raised when a download ends: whether the package was saved, and where.
        /// </summary>
        public event Action<bool, string> OnDownloadComplete;

        public AddinUpdateStateType State { get; private set; } = AddinUpdateStateType.NoUpdates;

        public string DownloadedFilePath { get; private set; }

        /// <param name="apiUrl">The SelsaRix API the plugin info is asked from.</param>
        /// <param name="productName">The product the plugin info is kept under, e.g. "Siemens_NX".</param>
        /// <param name="closeHostApplication">Called once the installer has started, so the host releases the add-in files.</param>
        /// <param name="packageFileName">Appended to the product name given to DownloadNewVersion to name the downloaded file.</param>
        /// <param name="installerArguments">Extra arguments for the installer.</param>
        /// <param name="pollUpdates">Checks again every few hours against the running extractor version; State tells the result.</param>
        /// <param name="quietInstall">Runs an .msi installer without questions, showing only its progress.</param>
        public AddinUpdater(string apiUrl, string productName, Action closeHostApplication, string packageFileName, string installerArguments = null, bool pollUpdates = false, bool quietInstall = false)
        {
            _apiUrl = apiUrl;
            _productName = productName;
            _closeHostApplication = closeHostApplication;
            _packageFileName = packageFileName;
            _installerArguments = installerArguments;
            _quietInstall = quietInstall;

            if (pollUpdates)
            {
                _pollingTimer = new Timer(_ => PollUpdates(), null, TimeSpan.Zero, PollingPeriod);
            }
        }

        /// <summary>
        /// True when SelsaRix offers a version above the given one with a link to download it. Any
        /// failure counts as no update.
        /// </summary>
        public bool AddinHasUpdates(Version currentVersion)
        {
            try
            {
                _pluginInfo = new SelsaRixWebService(string.Empty, string.Empty, _apiUrl).GetPluginInfo(_productName);
                var hasUpdates = currentVersion != null
                                 && Version.TryParse(_pluginInfo?.Version, out var latestVersion)
                                 && latestVersion > currentVersion
                                 && !string.IsNullOrEmpty(_pluginInfo.DownloadLink);

                Log.Info("AddinUpdater.AddinHasUpdates(). product:'{0}'. current:'{1}'. latest:'{2}'. updates:'{3}'", _productName, currentVersion, _pluginInfo?.Version, hasUpdates);
                State = hasUpdates ? AddinUpdateStateType.HasUpdates : AddinUpdateStateType.NoUpdates;
                return hasUpdates;
            }
            catch (Exception ex)
            {
                Log.Warn("AddinUpdater.AddinHasUpdates(). Failed to retrieve update info for '{0}', message: '{1}'", _productName, ex.Message);
            }
            State = AddinUpdateStateType.NoUpdates;
            return false;
        }

        /// <summary>
        /// Downloads the newest package into the folder as productName + package file name. An
        /// installer is started at once; an archive is left to the OnDownloadComplete handler.
        /// </summary>
        /// <param name="parentWindow">The host window that owns the installer's error dialogs; 0 for none.</param>
        public bool DownloadNewVersion(string folder, string productName, int parentWindow = 0)
        {
            State = AddinUpdateStateType.InProgress;
            _parentWindow = new IntPtr(parentWindow);
            string filePath = null;
            try
            {
                var pluginInfo = _pluginInfo ?? new SelsaRixWebService(string.Empty, string.Empty, _apiUrl).GetPluginInfo(_productName);
                if (string.IsNullOrEmpty(pluginInfo?.DownloadLink))
                    throw new InvalidOperationException("SelsaRix offers no package to download.");
                // The link may be given relative to the API address.
                var link = new Uri(new Uri(_apiUrl), pluginInfo.DownloadLink);

                Directory.CreateDirectory(folder);
                filePath = Path.Combine(folder, productName + _packageFileName);
                using (var client = new WebClient())
                {
                    client.DownloadFile(link, filePath);
                }
                DownloadedFilePath = filePath;
                Log.Info("AddinUpdater.DownloadNewVersion(). Version '{0}' downloaded from '{1}' to '{2}'", pluginInfo.Version, link, filePath);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "AddinUpdater.DownloadNewVersion(). Failed to download the update of '{0}'", _productName);
                State = AddinUpdateStateType.Failed;
                filePath = null;
            }

            if (filePath != null && !string.Equals(Path.GetExtension(filePath), ".zip", StringComparison.OrdinalIgnoreCase))
            {
                LaunchUpdater();
            }
            else if (filePath != null)
            {
                State = AddinUpdateStateType.Success;
            }

            OnDownloadComplete?.Invoke(filePath != null, filePath);
            return filePath != null;
        }

        /// <summary>
        /// Starts the downloaded installer (an .msi through msiexec), then asks the host to close.
        /// </summary>
        public bool LaunchUpdater()
        {
            if (string.IsNullOrEmpty(DownloadedFilePath) || !File.Exists(DownloadedFilePath))
            {
                Log.Warn("AddinUpdater.LaunchUpdater(). Nothing downloaded to launch.");
                return false;
            }

            try
            {
                var isMsi = string.Equals(Path.GetExtension(DownloadedFilePath), ".msi", StringComparison.OrdinalIgnoreCase);
                var startInfo = isMsi
                    ? new ProcessStartInfo("msiexec.exe", $"/i \"{DownloadedFilePath}\"{(_quietInstall ? " /passive" : string.Empty)} {_installerArguments}".TrimEnd())
                    : new ProcessStartInfo(DownloadedFilePath, _installerArguments ?? string.Empty);
                startInfo.UseShellExecute = true;
                startInfo.Verb = "runas";
                startInfo.ErrorDialog = _parentWindow != IntPtr.Zero;
                startInfo.ErrorDialogParentHandle = _parentWindow;

                Process.Start(startInfo);
                State = AddinUpdateStateType.Success;
                Log.Info("AddinUpdater.LaunchUpdater(). Installer '{0}' started.", DownloadedFilePath);

                _closeHostApplication?.Invoke();
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "AddinUpdater.LaunchUpdater(). Failed to start installer '{0}'", DownloadedFilePath);
                State = AddinUpdateStateType.Failed;
            }
            return false;
        }

        private void PollUpdates()
        {
            if (State == AddinUpdateStateType.InProgress)
            {
                return;
            }
            AddinHasUpdates(new Version(GarmeTia.Utils.GetExtractorVersion()));
        }
    }
}
