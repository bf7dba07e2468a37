using System;
using System.Collections.Generic;
using System.Linq;
using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.Importer.GeneratePartNumber;
using SelsaRix.Serializer.Model;
using Xunit;

namespace SelsaRix.Tests.Importer
{
    public class PartNumberTests
    {
        /// <summary>
        /// The add-in's side of part-number generation: writes the value into its model.
        /// </summary>
        private class Writer : IPropertyWriter
        {
            public readonly Dictionary<string, string> Written = new Dictionary<string, string>();

            public bool WriteProperty(ICADEntity entity, string propName, string propValue, PartNumberStorage storage)
            {
                Written[entity.Name] = propValue;
                ((List<CADProperty>)((Entity)entity).Properties).Single(p => p.Name == propName).Value = propValue;
                return true;
            }

            public bool PropertyExist(ICADEntity entity, string propName, string configName, out string propValue)
            {
                propValue = entity.Properties.FirstOrDefault(p => p.Name == propName)?.Value as string;
                return propValue != null;
            }

            public bool BoMPropertyExist(ICADEntity entity, out string propVal)
            {
                propVal = null;
                return false;
            }
        }

        [Fact]
        public void NextPartNumbersOfTheCatalogAreWrittenThroughThePropertyWriter()
        {
            // PnGenerator holds a WPF progress dialog, so the steps of its GeneratePartNumbers run
            // here on the classes that make them: every distinct entity not yet in a catalog gets
            // the catalog's next number, stored through the add-in's IPropertyWriter.
            var configuration = ImporterJobTests.Configuration(EBOMType.MultiLevelBOM);
            var api = ImporterJobTests.SignedIn(configuration);
            var prefix = "P" + Guid.NewGuid().ToString("N").Substring(0, 6);
            var catalog = api.CreateOrPatchCatalogWithPnSetup(new NameValuePair<string>(prefix + " Items", null), GarmeTia.Utils.GetPartNumberSetup(prefix, prefix + " Items"));
            var root = CadModel.TwoLevelAssembly(prefix);
            var context = new Context { Configuration = configuration };
            IPropertyWriter writer = new Writer();

            foreach (var entity in SelsaRix.Importer.Helpers.Utils.GetFlatHierarchy(root).Distinct(new CADEntityComparer()))
            {
                if (api.GetCatalogListByPartNumber(context.GetName(entity)).Count > 0)
                {
                    continue;
                }
                var partNumber = api.CreateAndGetNextPartNumber(catalog.Value).PartNumber;
                Assert.True(writer.WriteProperty(entity, configuration.PartNumberProperty, partNumber, PartNumberStorage.PartNumberConfigProperty));
            }

            var written = ((Writer)writer).Written;
            Assert.Equal(new[] { "Top", "Frame", "Bolt", "Plate" }.Select(n => prefix + n), written.Keys);
            Assert.Equal(new[] { "1000", "1001", "1002", "1003" }.Select(n => prefix + "-" + n), written.Values);
            Assert.Equal(prefix + "-1002", context.GetName(SelsaRix.Importer.Helpers.Utils.GetFlatHierarchy(root).First(e => e.Name == prefix + "Bolt")));
        }
    }
}
