/*
 * Static entry points for add-in updates. One is a check for available updates that is computed
 * once and cached for the process. Another launches the updater with the extractor's configuration
 * store. The last creates an AddinUpdater once and keeps it in a static field.
 */
using SelsaRix.Importer;
using SelsaRix.ConfigurationStore;
using SelsaRix.ConfigurationStore.Models;


namespace GalroZo.Source_Code
{
    public static class UpdateAddInService
    {
        /// <summary>
        /// Null means not yet checked; the three states let a false result be cached too.
        /// </summary>
        private static bool? addInHasUpdate;
        private static AddinUpdater updater;

        private static object locker = new object();

        public static bool AddInHasUpdates()
        {
            // The lock makes concurrent first callers run the check only once and see the same
            // stored answer.
            lock (locker)
            {
                if (!addInHasUpdate.HasValue)
                {
                    // Checking if update exists first time and storing result
                    // All the following calls will return stored result
                    var updater = new AltiumUpdater(new ConfigurationStore<ConfigurationModelAltium>());
                    addInHasUpdate = updater.AddInHasUpdates();
                }

                return addInHasUpdate.Value;
            }
        }

        public static void StartExtractorUpdate()
        {
            // This local variable hides the static field, so launching never touches the updater
            // kept by StartPollingUpdates.
            var updater = new AltiumUpdater(Extractor.GetConfigStore());
            updater.LaunchUpdater();
        }

        public static void StartPollingUpdates()
        {
            // Created only while the field is null, so repeated calls keep the first updater.
            if (updater == null)
            {
                var configStore = new ConfigurationStore<ConfigurationModelAltium>();
                updater = new AddinUpdater(
                    configStore.ApiUrl,
                    ConfigurationHelper.GetCadSystemName(configStore.GetConfiguration()),
                    null,
                    "_SelsaRixExtractor_AddIn.msi",
                    null,
                    true,
                    false);
            }
        }
    }
}
