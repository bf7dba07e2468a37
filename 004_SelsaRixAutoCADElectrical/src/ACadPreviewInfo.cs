/*
 * Supplies the summary shown before a BOM export: tool name, version, and a label-to-value
 * dictionary built from the AutoCAD Electrical configuration. Configuration and part number are
 * read through the delegates at each call, while the Create/Update choice is fixed in the
 * constructor.
 */
using SelsaRix.AutoCADElectrical.Models;
using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.GarmeTia;
using SelsaRix.UI.Previews;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelsaRix.AutoCADElectrical
{

    class ACadPreviewInfo : IPreviewInfo
    {
        private readonly Func<ConfigurationModel> configProvider;
        private readonly Func<string> partNumberProvider;
        private readonly bool bomExist;
        public ACadPreviewInfo(Func<ConfigurationModel> configProvider, Func<string> partNumberProvider, int documentCount)
        {
            this.configProvider = configProvider;
            this.partNumberProvider = partNumberProvider;
            // A count above zero means a BOM already exists, so the preview reports "Update". Zero
            // or a negative count gives "Create".
            this.bomExist = documentCount > 0;
        }

        public string GetCadToolName()
        {
            var model = configProvider();
            return model.GetCadSystemDisplayName();
        }

        public string GetCadToolVersion()
        {

            // Parsing through Version normalizes the text and throws on a string that is not a
            // dotted numeric version.
            var plugInVersion = new Version(Utils.GetExtractorVersion());

            return plugInVersion.ToString();
        }

        public IDictionary<string, object> GetPreviewAsDictionary()
        {
            var model = configProvider() as ConfigurationModelAutoCADElectrical;

            var result = new Dictionary<string, object>
            {
                {"Action", bomExist ? "Update": "Create"},
                {"Part Number property",  model.PartNumberProperty},
                {"Part Number",  partNumberProvider()},                
                { "User Name", model.UserLogin},
                {"Default catalog", model.GetSelectedCatalogName()},
                {"BOM Template",  string.IsNullOrEmpty(model.SelsaRixTemplate.Name)? "None" : model.SelsaRixTemplate.Name },
                {"BOM Type", model.BOMtype.GetDisplayName()},
                { "Use default category mapping", model.UseDefaultCatalogMapping },
                { "Use categories", model.UseCategories },
                { "Category property", model.CategoryProperty },
                { "Advanced category settings", model.ShowCategoryAdvancedFeatures },

            };

            // A missing mapping is replaced on the model itself with an empty list, which makes
            // the Categories entry an empty string.
            if (model.PropertyCatalogMapping == null)
            {
                model.PropertyCatalogMapping = new List<List<string>>();
            }

            // Each mapping row adds its first item, numbered in order. For example, rows starting
            // "Motors" and "Cables" give "1. Motors.\n2. Cables.".
            int counter = 1;
            var names = string.Join("\n", model.PropertyCatalogMapping.Select(c => $"{counter++}. {c.First()}.").ToList());
            result.Add("Categories", names);

            var cloudType = model.CloudType.GetDisplayName();
            var upload = model.CloudType;

            return result;
        }
    }
}
