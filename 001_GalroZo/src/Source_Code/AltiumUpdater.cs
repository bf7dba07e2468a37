/*
 * Checks for newer versions of the Altium add-in and installs them through an AddinUpdater built
 * from the configuration store. LaunchUpdater compares the running extractor version with the
 * available one and starts a download, which ends in DownloadComplete through the
 * OnDownloadComplete event. A zip download is opened, its .msi installer is extracted beside it
 * and started elevated with msiexec, and then processes named by the constant in
 * KillAltiumSessions are terminated. AddInHasUpdates runs the same version check without
 * downloading.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using SelsaRix.ConfigurationStore;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.Importer;
using SelsaRix.InternalLogger;
using SelsaRix.GarmeTia;
using SelsaRix.UI;

namespace GalroZo.Source_Code
{
    internal class AltiumUpdater
    {
        public AltiumUpdater(ConfigurationStore<ConfigurationModelAltium> configurationStore)
        {
            // The downloaded package is placed in the folder that holds the configuration file.
            this.productName = configurationStore.GetConfiguration().GetCadSystemName();
            this.updaterPath = Path.GetDirectoryName(configurationStore.ConfigurationFullFilePath);
            this.addinUpdater = new AddinUpdater(configurationStore.ApiUrl, this.productName, () => { }, "SelsaRixExtractor_AddIn.zip", null, false, false);
            // Because of this subscription, every download started by LaunchUpdater ends in
            // DownloadComplete.
            this.addinUpdater.OnDownloadComplete += DownloadComplete;
        }

        private void DownloadComplete(bool result, string path)
        {
            // A false result is logged as a user cancellation, and nothing is installed.
            if (!result)
            {
                Log.Info("AltiumUpdater.DownloadComplete(). User canceled update");
            }
            else
            {
                // A package that is not a .zip (compared case-insensitively) is not unpacked here;
                // only the running sessions are terminated.
                if (!string.Equals(Path.GetExtension(path), ZIP_ARCHIVE_EXTENSION, StringComparison.OrdinalIgnoreCase))
                {
                    Log.Info("AltiumUpdater.DownloadComplete(). Download completed with non zip update");
                    if (result)
                    {
                        KillAltiumSessions();
                    }

                    return;
                }

                string msiInstallerName = @"Altium_SelsaRixExtractor_AddIn.msi";

                try
                {
                    using (ZipArchive zip = ZipFile.OpenRead(path))
                    {
                        // The installer is matched by file name alone, so it is found at any
                        // folder depth inside the archive.
                        var installer = zip.Entries.FirstOrDefault(e => string.Equals(Path.GetFileName(e.FullName), msiInstallerName, StringComparison.OrdinalIgnoreCase));
                        if (installer == null)
                        {
                            SelsaRix.UI.UIHelper.ShowMessage((SelsaRix.UI.WindowWrapper)(long)DataManager.GetMainWindowHandle(), $"Failed to find {msiInstallerName} file in update package", UPDATE_WINDOW_TITLE, EMessageBoxIcon.Warning);
                            Log.Warn("AltiumUpdater.DownloadComplete(). Failed to find .msi file in zip archive");
                            return;
                        }

                        // The installer is extracted beside the downloaded zip and overwrites an
                        // earlier copy with the same name.
                        var msiPath = Path.Combine(Path.GetDirectoryName(path), msiInstallerName);
                        installer.ExtractToFile(msiPath, true);
                        // The runas verb requests elevation and needs UseShellExecute set to true.
                        // If the user declines the prompt, Process.Start throws, the catch below
                        // logs it, and the sessions are left running.
                        var processStartInfo = new ProcessStartInfo
                        {
                            FileName = "msiexec.exe",
                            Arguments = $"/i \"{msiPath}\"",
                            UseShellExecute = true,
                            Verb = "runas"
                        };

                        Process.Start(processStartInfo);
                        KillAltiumSessions();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "AltiumUpdater.DownloadComplete(). Error happened on attempt to start update");
                }
            }
        }

        public void LaunchUpdater()
        {
            try
            {
                // An unparseable extractor version makes the Version constructor throw; this is
                // logged, and no download starts.
                if (this.addinUpdater.AddinHasUpdates(new Version(SelsaRix.GarmeTia.Utils.GetExtractorVersion())))
                {
                    this.addinUpdater.DownloadNewVersion(updaterPath, productName, (int)DataManager.GetMainWindowHandle());
                }
            }
            catch (Exception ex)
            {
                Log.Info("AltiumUpdater.LaunchUpdater(). Error happened on attempt to launch updater " + ex.Message);
            }
        }

        public bool AddInHasUpdates()
        {
            try
            {
                var extractorVersion = SelsaRix.GarmeTia.Utils.GetExtractorVersion();
                var version = new Version(extractorVersion);

                return this.addinUpdater.AddinHasUpdates(version);
            }
            catch (Exception ex)
            {
                Log.Error($"Extractor.AddInHasUpdates(). Failed to retrieve update info, {ex.Message}");
            }

            // Reached only when the check threw, so any failure reads as no update available.
            return false;
        }

        private bool KillAltiumSessions()
        {
            var result = true;
            try
            {
                const string ALTIUM_PROCESS_MANE = "x2";
                // When no process has this name, the loop does nothing and the result stays true.
                // If one Kill throws, the remaining processes are skipped and false is returned.
                var processes = Process.GetProcessesByName(ALTIUM_PROCESS_MANE);
                foreach (var process in processes)
                {
                    process.Kill();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"AltiumUpdater.KillAltiumSessions(). Failed to kill Altium process.");
                result = false;
            }

            return result;
        }

        private readonly AddinUpdater addinUpdater;
        private readonly string updaterPath;
        private readonly string productName;

        private const string ZIP_ARCHIVE_EXTENSION = ".zip";
        private const string UPDATE_WINDOW_TITLE = "Unable to update";
    }
}
