/*
 * Builds the name-to-value pairs that the Preview screen shows for an Altium BOM export. The
 * Altium configuration and the part number are read fresh on every call through provider
 * delegates. The constructor captures only the inputs that are not in the configuration: whether a
 * BOM already exists, the variant name and, optionally, the selected database tables.
 * GetCadToolName reports the CAD system name from the configuration, and GetCadToolVersion reports
 * the extractor version normalized through System.Version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.GarmeTia;
using SelsaRix.UI.Previews;

namespace GalroZo.Source_Code
{
    /// <summary>
    /// Defines a version of the IPreviewInfo interface to show settings of Altium BOM on the Preview screen.
    /// </summary>
    internal sealed class AltiumPreviewInfo : IPreviewInfo
    {
        public AltiumPreviewInfo(Func<ConfigurationModel> configProvider, Func<string> partNumberProvider, int documentCount, string variantName, IEnumerable<string> tables = null, string databaseName = null)
        {
            this.configProvider = configProvider;
            this.partNumberProvider = partNumberProvider;
            // Any count above zero marks the BOM as existing, so the preview shows "Update"; a
            // count of zero or below shows "Create".
            _bomExist = documentCount > 0;
            _variantName = variantName;
            this.tables = tables;
            this.databaseName = databaseName;
        }

        public IDictionary<string, object> GetPreviewAsDictionary()
        {
            // The provider must return a ConfigurationModelAltium; for any other type the as-cast
            // yields null and the first member access below throws.
            var config = this.configProvider() as ConfigurationModelAltium;

            IDictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("Action", _bomExist ? "Update" : "Create");
            dict.Add("Part Number property", config.PartNumberProperty);
            dict.Add("Part Number", this.partNumberProvider());
            dict.Add("Variant Name", _variantName);

            // The database library and table entries appear only when a table list was supplied;
            // an empty list still adds them, with an empty table string.
            if (tables != null)
            {
                dict.Add("Selected DB Lib", databaseName);
                dict.Add("Selected Tables", String.Join(", ", tables));
            }

            dict.Add("User Name", config.UserLogin);
            dict.Add("Default catalog", config.GetSelectedCatalogName());
            dict.Add("BOM Template", String.IsNullOrEmpty(config.SelsaRixTemplate.Name)
                        ? "None"
                        : config.SelsaRixTemplate.Name);
            dict.Add("BOM Type", config.BOMtype.GetDisplayName());
            dict.Add("Send images", config.SendThumbnails);
            dict.Add("Use default category mapping", config.UseDefaultCatalogMapping);
            dict.Add("Include Library Reference as property", config.IncludeLibRef);
            dict.Add("Use Altium Bill Of Material settings", config.UseAltiumBillOfMeterialSettings);
            dict.Add("Use categories", config.UseCategories);
            dict.Add("Category property", config.CategoryProperty);
            dict.Add("Advanced category settings", config.ShowCategoryAdvancedFeatures);

            // A null mapping is replaced on the shared configuration object itself, not only for
            // this preview.
            if (config.PropertyCatalogMapping == null)
            {
                config.PropertyCatalogMapping = new List<List<string>>();
            }

            // The counter advances inside the lambda and ToList forces a single pass, so mappings
            // [["Res",...],["Cap",...]] become "1. Res." and "2. Cap." on separate lines. Each
            // inner list needs at least one item, or First throws.
            int counter = 1;
            var categories = String.Join("\n", config.PropertyCatalogMapping.Select(c => $"{counter++}. {c.First()}.").ToList());
            dict.Add("Categories", categories);

            return dict;
        }

        public string GetCadToolName()
        {
            var configuration = configProvider();
            return configuration.GetCadSystemDisplayName();
        }

        /// <summary>
        /// The Version round trip normalizes the string, so "01.02.3" becomes "1.2.3"; a malformed
        /// version makes the constructor throw.
        /// </summary>
        public string GetCadToolVersion()
        {
            var extractorVersion = SelsaRix.GarmeTia.Utils.GetExtractorVersion();
            var version = new Version(extractorVersion).ToString();

            return version;
        }

        private readonly Func<ConfigurationModel> configProvider;
        private readonly Func<string> partNumberProvider;
        private readonly bool _bomExist;
        private readonly string _variantName;
        private readonly IEnumerable<string> tables;
        private readonly string databaseName;
    }
}
