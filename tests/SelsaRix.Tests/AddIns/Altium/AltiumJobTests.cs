using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GalroZo.Source_Code;
using GalroZo.Source_Code.GeneratePartNumber;
using GalroZo.Source_Code.InfoReader;
using GalroZo.Source_Code.Models;
using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.Dashboard;
using SelsaRix.GarmeTia;
using SelsaRix.Importer.Model;
using SelsaRix.Serializer.Model;
using Xunit;
using ImportJob = SelsaRix.Importer.Importer;
using SelsaRix.Tests.Importer;

namespace SelsaRix.Tests.AddIns.Altium
{
    /// <summary>
    /// The Altium add-in's jobs behind its licence check and WPF windows (UIImporter and PnGenerator hold
    /// WPF dialogs, so they can't load under Mono): the entities its handlers build from the host design,
    /// exported through Importer to the API replacement, and its property writers.
    /// </summary>
    public class AltiumJobTests
    {
        private const string Product = "Altium Designer";

        /// <summary>Exports the entities as UIImporter does after the checks; returns the imported documents.</summary>
        private static List<GarmeTia.Models.SelsaRixDocument.SelsaRixDocument> Export(ConfigurationModelAltium configuration, params ICADEntity[] entities)
        {
            var importer = new ImportJob(configuration, new AltiumSerializerContext { Configuration = configuration }, _ => entities);
            Assert.True(importer.Import(), importer.State.Message);
            Assert.Equal(StateType.Success, importer.State.Type);
            return importer.ImportedDocuments;
        }

        private static List<string> CatalogPartNumbers(SelsaRixWebService api, string catalogId)
        {
            var catalog = api.GetInventoryDocument(catalogId);
            var column = catalog.Columns.Single(c => c.Value.Name == "Part Number").Key;
            return catalog.Data.Values.Select(r => r.TryGetValue(column, out var v) ? v : null).ToList();
        }

        [Fact]
        public void CreateBomExportsTheSheetsWithoutTheNotFittedPart()
        {
            // OnBOMCreateHandlerDocument with a schematic in focus: the sheet and its sub-sheet, read in its project.
            var design = new AltiumDesign();
            var configuration = design.Configuration(EBOMType.General);
            var entity = new AltiumAssemblyEntity(configuration, new DocumentInfoReader(design.Main, design.Project));
            Export(configuration, entity);

            var api = ImporterJobTests.SignedIn(configuration);
            var bom = api.GetBOMDocuments(Product, new AltiumSerializerContext().GetSourceID(entity)).Single();
            var partNumbers = CatalogPartNumbers(api, api.GetInventoriesOfBOM(bom.Id).Single().ItemsId);
            Assert.Contains(design.PartNumber("RES"), partNumbers);
            Assert.Contains(design.PartNumber("CAP"), partNumbers);
            Assert.DoesNotContain(design.PartNumber("LED"), partNumbers);
        }

        [Fact]
        public void CreateBomSendsTheBomTemplatesDesignators()
        {
            // Import() sets the General type on its configuration; the BOM template asks for the designators.
            var design = new AltiumDesign();
            var configuration = design.Configuration(EBOMType.General);
            configuration.Templates.Add(new BOMTemplate("Bom"));
            configuration.Templates[1].Value.Add("Designator");
            configuration.BomTemplate = "Bom";
            var entity = new AltiumAssemblyEntity(configuration, new DocumentInfoReader(design.Main, design.Project));
            Export(configuration, entity);

            var api = ImporterJobTests.SignedIn(configuration);
            var bom = api.GetBOMDocument(api.GetBOMDocuments(Product, new AltiumSerializerContext().GetSourceID(entity)).Single().Id);
            var designator = bom.Columns.Single(c => c.Value.Name == "Designator").Key;
            Assert.Equal(new[] { "C1", "R1,R2" }, bom.Data.Values.Where(r => r.ContainsKey(designator)).Select(r => r[designator]).OrderBy(d => d));
        }

        [Fact]
        public void CreateCatalogFromTheSchematicLibrary()
        {
            // CatalogCreationHandler with a schematic library in focus yields the library document.
            var design = new AltiumDesign();
            var configuration = design.Configuration(EBOMType.PartCatalog);
            var library = new AltiumDocumentEntity(design.SchLibDocument);
            var imported = Export(configuration, library);

            // A row for the library itself (named by its file) and one per component, named by its library reference.
            var partNumbers = CatalogPartNumbers(ImporterJobTests.SignedIn(configuration), imported.Single().Id);
            Assert.Equal(new[] { design.Prefix + "Passives" }.Concat(new[] { "RES", "CAP", "LED" }.Select(p => design.Prefix + p)), partNumbers);

            // A component's thumbnail, as the importer saves it for the upload, is drawn by the host's schematic library editor.
            var thumbnail = library.Items.First().Entity.Thumbnail.SaveIfNotExist(design.Folder);
            Assert.Equal($"SCHLIB {design.Prefix}RES {design.Prefix}Passives.SchLib", File.ReadAllText(thumbnail));
        }

        [Fact]
        public void CreateCatalogFromTheChosenTablesOfTheDatabaseLibrary()
        {
            // CatalogCreationHandler with a database library in focus: its records in the tables chosen in
            // the table selector, then the library document itself.
            var design = new AltiumDesign();
            var configuration = design.Configuration(EBOMType.PartCatalog);
            var imported = Export(configuration,
                new AltiumDbLibDocumentEntity(design.DbLibDocument, design.DbLib, new[] { "Resistors" }, configuration),
                new AltiumDocumentEntity(design.DbLibDocument));

            var partNumbers = CatalogPartNumbers(ImporterJobTests.SignedIn(configuration), imported.First().Id);
            Assert.Equal(new[] { design.Prefix + "Parts", design.Prefix + "-DB-R1", design.Prefix + "-DB-R2" }, partNumbers);
        }

        [Fact]
        public void LocateBomFindsTheExportedBomOfTheSheet()
        {
            var design = new AltiumDesign();
            var configuration = design.Configuration(EBOMType.General);
            Export(configuration, new AltiumAssemblyEntity(configuration, new DocumentInfoReader(design.Main, design.Project)));

            // LocateInSelsaRix with the sheet in focus: its own source id and its project's are looked up,
            // and the user clicks the BOM's link in the selection form.
            var context = new AltiumSerializerContext();
            var documentId = context.GetSourceID(new AltiumDocumentEntity(design.Main));
            var projectId = context.GetSourceID(new ProjectInfoReader(design.Project).GetSourceId(), design.Project.DM_ProjectFullPath());
            var bomName = ImporterJobTests.SignedIn(configuration).GetBOMDocuments(Product, documentId).Single().Name;
            var dashboard = new UIDashboard(IntPtr.Zero, GalroZo.Properties.Resources.SourceProductName, configuration, false, (sender, e) => ImporterJobTests.ClickLink((Form)sender, bomName));
            var selected = dashboard.SelectBomOrCatalog(new List<string> { documentId, projectId }, "", "Select BOM or Catalog to be opened:", "Ok", true, design.Main.DM_FileName());

            Assert.Equal(bomName, selected?.Name);
        }


        /// <summary>
        /// What PnGenerator does with the add-in's writer after its dialogs: each distinct entity not yet in a
        /// catalog gets the catalog's next number, stored through the writer.
        /// </summary>
        private static Dictionary<string, string> Generate(AltiumDesign design, ConfigurationModelAltium configuration, ICADEntity root, SelsaRix.Importer.GeneratePartNumber.IPropertyWriter writer)
        {
            var api = ImporterJobTests.SignedIn(configuration);
            var catalog = api.CreateOrPatchCatalogWithPnSetup(new NameValuePair<string>(design.Prefix + " PN", null), GarmeTia.Utils.GetPartNumberSetup(design.Prefix, design.Prefix + " PN"));
            var context = new AltiumSerializerContext { Configuration = configuration };
            var written = new Dictionary<string, string>();
            foreach (var entity in SelsaRix.Importer.Helpers.Utils.GetFlatHierarchy(root).Distinct(new CADEntityComparer()))
            {
                if (api.GetCatalogListByPartNumber(context.GetName(entity)).Count > 0)
                {
                    continue;
                }
                var partNumber = api.CreateAndGetNextPartNumber(catalog.Value).PartNumber;
                if (writer.WriteProperty(entity, configuration.PartNumberProperty, partNumber, PartNumberStorage.Bom))
                {
                    written[entity.Name] = partNumber;
                }
            }
            return written;
        }

        [Fact]
        public void GeneratePartNumberOnASheetWritesTheVariantThePartsAndTheirLibrary()
        {
            var design = new AltiumDesign();
            var configuration = design.Configuration(EBOMType.General);
            var writer = new PropertyWriter(configuration);
            var written = Generate(design, configuration, new AltiumAssemblyEntity(configuration, new DocumentInfoReader(design.Main, design.Project)), writer);

            string Value(SCH.ISch_Component component) => component.GetState_SchParameterByName("Part Number")?.GetState_CalculatedValueString();
            var resistor = written[design.Prefix + "RES"];
            Assert.Equal(new[] { resistor, resistor }, design.MainSheet.Components.Select(Value));
            Assert.Equal(written[design.Prefix + "CAP"], Value(design.PowerSheet.Components[0]));
            Assert.Equal(design.PartNumber("LED"), Value(design.PowerSheet.Components[1]));
            Assert.Equal(resistor, Value(design.SchLib.GetState_SchComponentByLibRef(design.Prefix + "RES")));
            // The board's own number goes to the current variant.
            Assert.Equal(written[design.Main.DM_FileName()], design.Project.CurrentVariant.Parameters.Single(p => p.DM_Name() == "Part Number").DM_Value());
            Assert.Equal(new[] { design.Main.FullPath, design.Power.FullPath, design.SchLib.FullPath }.OrderBy(p => p), writer.ModifiedDocuments.OrderBy(p => p));
        }

        [Fact]
        public void GeneratePartNumberOnASchematicLibraryWritesItsComponents()
        {
            var design = new AltiumDesign();
            var configuration = design.Configuration(EBOMType.General);
            var written = Generate(design, configuration, new AltiumDocumentEntity(design.SchLibDocument), new SchLibPropertyWriter());

            Assert.Equal(3, written.Count);
            foreach (var part in written)
            {
                Assert.Equal(part.Value, design.SchLib.GetState_SchComponentByLibRef(part.Key).GetState_SchParameterByName("Part Number").GetState_CalculatedValueString());
            }
        }

        [Fact]
        public void UpdateExtractorAddInDownloadsTheOfferedPackageAndUnpacksItsInstaller()
        {
            var folder = Path.Combine(Path.GetTempPath(), "altium-update-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var package = Path.Combine(folder, "package.zip");
            using (var zip = System.IO.Compression.ZipFile.Open(package, System.IO.Compression.ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("Altium_SelsaRixExtractor_AddIn.msi").Open()))
            {
                writer.Write("installer 99.1");
            }

            using (var server = new ApiReplacement("--plugin-version", "99.1.0.0", "--plugin-file", package))
            {
                // The host's call: the add-in's configuration is pointed at this replacement.
                var store = Extractor.GetConfigStore();
                var apiUrl = store.GetConfiguration().UrlApi;
                store.GetConfiguration().UrlApi = server.Url;
                var downloads = Path.GetDirectoryName(store.ConfigurationFullFilePath);
                try
                {
                    var parameters = string.Empty;
                    new Commands().Command_UpdateExtractorAddIn(null, ref parameters);

                    Assert.Equal(File.ReadAllBytes(package), File.ReadAllBytes(Path.Combine(downloads, "AltiumSelsaRixExtractor_AddIn.zip")));
                    Assert.Equal("installer 99.1", File.ReadAllText(Path.Combine(downloads, "Altium_SelsaRixExtractor_AddIn.msi")));
                }
                finally
                {
                    store.GetConfiguration().UrlApi = apiUrl;
                    File.Delete(Path.Combine(downloads, "AltiumSelsaRixExtractor_AddIn.zip"));
                    File.Delete(Path.Combine(downloads, "Altium_SelsaRixExtractor_AddIn.msi"));
                    Directory.Delete(folder, true);
                }
            }
        }
    }
}
