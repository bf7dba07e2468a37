/*
 * Decides, once per instance, whether the user's web-service profile lists a given license type,
 * and caches that answer. IsDriveAvailable marks the state as resolved before any lookup, so an
 * empty login or a failed lookup fixes the result at false for the life of the instance. When the
 * first profile fetch returns null, it re-authenticates through the connection check and fetches
 * once more. A separate private path reads a port value from the current user's registry to tell
 * whether the drive is installed.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.GarmeTia;
using SelsaRix.InternalLogger;
using SelsaRix.Importer.Helpers;

namespace SelsaRix.Importer
{
    public class AddInDriveInitializer
    {
        private readonly ConfigurationModel configuration;
        private readonly string licenseType;
        private bool isDriveAvailable;
        /// <summary>
        /// Set on the first call. Later calls only log and return the cached isDriveAvailable.
        /// </summary>
        private bool stateResolved = false;

        public AddInDriveInitializer(ConfigurationModel configuration, string licenseType)
        {
            this.configuration = configuration;
            this.licenseType = licenseType;
        }

        public bool IsDriveAvailable()
        {
            if (stateResolved)
            {
                Log.Info("AddInDriveInitializer.IsDriveAvailable(). Drive availability state '{0}'", isDriveAvailable);
                return isDriveAvailable;
            }
            
            // Set before the lookup, so a missing login or an exception still counts as resolved,
            // and later calls return false without contacting the service.
            stateResolved = true;
            if (string.IsNullOrEmpty(configuration.UserLogin))
            {
                return isDriveAvailable;
            }

            try
            {
                var apiClient = new SelsaRixWebService(configuration);
                var userProfile = apiClient.GetUserProfileInfo();
                if (userProfile == null)
                {
                    Log.Warn("AddInDriveInitializer.IsDriveAvailable(). Failed to retireve profile info. Re-attemtiong...");
                    if (GarmeTia.Utils.CheckConnectionByAuth(apiClient, configuration, Helpers.Utils.AuthFlowCallback))
                    {
                        Log.Warn("AddInDriveInitializer.IsDriveAvailable(). Successfully resolved profile info.");
                        userProfile = apiClient.GetUserProfileInfo();
                    }
                }

                // A case-insensitive match: licenses ["PRO", "Basic"] with licenseType "pro" gives
                // true.
                isDriveAvailable = userProfile.Licenses.FirstOrDefault(l => l.Equals(licenseType, StringComparison.InvariantCultureIgnoreCase)) != null;
                return isDriveAvailable;
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, and isDriveAvailable keeps its false
                // default.
                Log.Warn("AddInDriveInitializer.IsDriveAvailable(). Failed to get profile infi '{0}'", e.Message);
            }

            return isDriveAvailable;
        }

        private bool IsDriveInstalled()
        {
            // True only when the registry lookup returns a non-empty port.
            return !string.IsNullOrEmpty(GetDrivePort());
        }

        private string GetDrivePort()
        {
            try
            {
                using (var drive = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Jallavex\Jallavex Drive"))
                {
                    var port = drive.GetValue("Port") as string;
                    // An empty port is thrown so that the catch below logs it and the method
                    // returns null, as for any other registry failure.
                    if (string.IsNullOrEmpty(port))
                        throw new ArgumentException("Failed to retrieve Sync Port from drive");

                    Log.Info("SelsaRix drive info successfully retrieved from registry, port " + port);
                    return port;
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to get SelsaRix drive data from registry " + e.Message);
            }

            return null;
        }
    }
}
