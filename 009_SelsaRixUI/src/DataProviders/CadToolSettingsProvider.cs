/*
 * Holds one static delegate that maps a string to an ExportState. Each SetSettingsProvider call
 * replaces it, and GetSettingsProvider returns null until the first call.
 */
using System;

namespace SelsaRix.UI.DataProviders
{
    public static class CadToolSettingsProvider
    {
        private static Func<string, ExportState> settingsProvider;

        public static void SetSettingsProvider(Func<string, ExportState> settingsProvider)
        {
            CadToolSettingsProvider.settingsProvider = settingsProvider;
        }

        public static Func<string, ExportState> GetSettingsProvider() => settingsProvider;
    }
}
