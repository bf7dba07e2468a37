using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using SelsaRix.AutoCADElectrical;
using SelsaRix.AutoCADElectrical.Models;
using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.Importer.GeneratePartNumber;
using SelsaRix.Importer.Model;
using SelsaRix.Serializer.Model;
using SelsaRix.Tests.Importer;
using Xunit;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using ImportJob = SelsaRix.Importer.Importer;

namespace SelsaRix.Tests.AddIns.AutoCAD
{
    /// <summary>
    /// The 004 jobs behind the licence check and the WPF windows (ImportPreviewForm, the WPF progress
    /// dialogs of UIImporter and PnGenerator, SettingsWindow), through the add-in's own classes.
    /// </summary>
    [Collection("AutoCAD host")]
    public class AutoCADAddInTests : IDisposable
    {
        private readonly ElectricalProject project = new ElectricalProject();

        public void Dispose() => project.Dispose();

        private static ConfigurationModelAutoCADElectrical Configuration() => new ConfigurationModelAutoCADElectrical
        {
            UrlApi = ApiServer.Url,
            UserLogin = "acad@tests.example",
            UserPassword = "secret",
            WMEnableSettings = false,
            // ExportBOM forces this type on the importer's copy.
            BOMtype = EBOMType.FavoriteTree
        };

        [Fact]
        public void ProjectDrawingsAreClassedIntoPartsAndTerminals()
        {
            var entity = new ACadAssemblyEntity(project.Document, true, project.Wdp);

            var items = entity.Items.ToDictionary(i => i.Entity.Name.Replace("-" + project.Id, ""));
            Assert.Equal(new[] { "K1", "Q1", "S1", "X1" }, items.Keys.OrderBy(k => k, StringComparer.Ordinal));
            Assert.Equal($"AF09\\K1-{project.Id}", items["K1"].Entity.SourceId);
            Assert.Equal(2, items["K1"].Quantity);
            Assert.Equal(1, items["Q1"].Quantity);
            // The same link seen again on Sheet2 is not counted twice.
            var terminal = Assert.IsType<ACadPartTerminalEntity>(items["X1"].Entity);
            Assert.Equal(2, items["X1"].Quantity);
            Assert.Equal(new[] { "L1", "L2" }, terminal.LinkTerminals.OrderBy(l => l));
            // A value that is part of the merged text is still a value of its own.
            Assert.Equal("24V,24V DC", terminal.Properties.Single(p => p.Name == "DESC1").Value);
            Assert.IsNotType<ACadPartTerminalEntity>(items["K1"].Entity);

            // H1 has no MFG: no part. A drawing alone has only its own parts, and its custom properties.
            var drawing = new ACadAssemblyEntity(project.Document, false, null);
            Assert.Equal(3, drawing.Items.Count());
            Assert.Equal("A", drawing.Properties.Single(p => p.Name == "Revision").Value);
            Assert.Equal("sheet1.dwg", drawing.SourceId);
        }

        [Fact]
        public void ProjectBomIsExportedAndFoundByTheProjectSourceId()
        {
            // As ExportBOM's DocumentPreparing hands the project to the importer after the checks.
            var configuration = Configuration();
            var context = new AutoCADElectricalSerializerContext { Configuration = configuration };
            var entity = new ACadAssemblyEntity(Application.DocumentManager.MdiActiveDocument, true, project.Wdp);
            var importer = new ImportJob(configuration, context, _ => new ICADEntity[] { entity });

            Assert.True(importer.Import(), importer.State.Message);
            Assert.Equal(StateType.Success, importer.State.Type);

            // LOCATE looks the BOM up by the same source ID.
            var api = ImporterJobTests.SignedIn(configuration);
            var bom = api.GetBOMDocuments(context.SourceProductName, context.GetSourceID(entity)).Single();
            Assert.Equal(Path.GetFileName(project.Wdp).ToLower(), context.GetSourceID(entity));
            var catalog = api.GetInventoryDocument(api.GetInventoriesOfBOM(bom.Id).Single().ItemsId);
            var partNumberColumn = catalog.Columns.Single(c => c.Value.Name == "Part Number").Key;
            var partNumbers = catalog.Data.Values.Select(r => r.TryGetValue(partNumberColumn, out var v) ? v : null).ToList();
            // The project itself is a catalog item too; Q1 goes under its Part Number attribute.
            Assert.Equal(5, partNumbers.Count);
            Assert.Contains("P" + project.Id, partNumbers);
            Assert.Contains("OLD-" + project.Id, partNumbers);
            foreach (var item in entity.Items)
            {
                Assert.Contains(context.GetName(item.Entity), partNumbers);
            }
        }

        [Fact]
        public void GeneratedPartNumbersGoToTheWdpLineAndTheBlockAttributesAndTheDrawingsAreSaved()
        {
            var configuration = Configuration();
            var context = new AutoCADElectricalSerializerContext { Configuration = configuration };
            var api = ImporterJobTests.SignedIn(configuration);
            var prefix = "A" + Guid.NewGuid().ToString("N").Substring(0, 6);
            var catalog = api.CreateOrPatchCatalogWithPnSetup(new NameValuePair<string>(prefix + " Items", null), GarmeTia.Utils.GetPartNumberSetup(prefix, prefix + " Items"));

            // GeneratePartNumbers with the project chosen: the open drawing's database and the other
            // drawings read from disk.
            var databases = new List<Database> { project.Document.Database };
            var side = new Database(false, true);
            side.ReadDwgFile(project.Sheet(2), FileOpenMode.OpenTryForReadShare, false, string.Empty);
            side.CloseInput(true);
            databases.Add(side);
            var root = new ACadAssemblyEntity(project.Document, true, project.Wdp, databases);

            // PnGenerator holds a WPF progress dialog, so its steps run here: each distinct entity not
            // yet in a catalog gets the catalog's next number through the add-in's writer.
            IPropertyWriter writer = new ACadPropertyWriter();
            var written = new Dictionary<string, string>();
            foreach (var entity in SelsaRix.Importer.Helpers.Utils.GetFlatHierarchy(root, true).Distinct(new CADEntityComparer()))
            {
                if (api.GetCatalogListByPartNumber(context.GetName(entity)).Count > 0)
                    continue;
                var partNumber = api.CreateAndGetNextPartNumber(catalog.Value).PartNumber;
                Assert.True(writer.WriteProperty(entity, configuration.PartNumberProperty, partNumber, PartNumberStorage.Database));
                written[entity.Name.Replace("-" + project.Id, "")] = partNumber;
            }
            // GeneratePartNumbers saves the drawings it read; the host saves the open one.
            side.CloseInput(true);
            side.SaveAs(side.Filename, DwgVersion.Current);
            project.Document.Database.SaveAs(project.Document.Name, DwgVersion.Current);

            Assert.Equal(5, written.Count);
            Assert.Contains("+[123]SELSARIX;Part%20Number=" + written[root.Name], File.ReadAllLines(project.Wdp));
            var sheet1 = File.ReadAllLines(project.Sheet(1));
            var sheet2 = File.ReadAllLines(project.Sheet(2));
            Assert.Contains(sheet1, l => l.StartsWith($"BLOCK\tTAG1=K1-{project.Id}\t") && l.EndsWith("\tPart Number=" + written["K1"]));
            // An attribute already there is overwritten, not added again.
            Assert.Contains($"BLOCK\tTAG1=Q1-{project.Id}\tMFG=ABB\tCAT=MS116\tPart Number=" + written["Q1"], sheet1);
            Assert.Contains(sheet1, l => l.StartsWith($"BLOCK\tTAGSTRIP=X1-{project.Id}\t") && l.EndsWith("\tPart Number=" + written["X1"]));
            Assert.Contains(sheet2, l => l.StartsWith($"BLOCK\tTAG1=S1-{project.Id}\t") && l.EndsWith("\tPart Number=" + written["S1"]));
            // Merged parts keep the block of their first drawing only.
            Assert.Contains($"BLOCK\tTAG1=K1-{project.Id}\tMFG=ABB\tCAT=AF09\tDESC1=Contactor", sheet2);

            // The project's number is read back through the Electrical LISP data.
            var again = new ACadAssemblyEntity(project.Document, true, project.Wdp);
            Assert.Equal(written[root.Name], context.GetName(again));
        }

        [Fact]
        public void PartNumberOfADrawingGoesToItsCustomProperty()
        {
            var drawing = new ACadAssemblyEntity(project.Document, false, null, new List<Database>());

            Assert.True(new ACadPropertyWriter().WriteProperty(drawing, "Part Number", "PN-7", PartNumberStorage.Database));
            Assert.True(new ACadPropertyWriter().WriteProperty(drawing, "Part Number", "PN-8", PartNumberStorage.Database));
            project.Document.Database.SaveAs(project.Document.Name, DwgVersion.Current);

            var lines = File.ReadAllLines(project.Sheet(1));
            Assert.Equal(new[] { "PROPERTY\tRevision\tA", "PROPERTY\tPart Number\tPN-8" }, lines.Where(l => l.StartsWith("PROPERTY")));
            Assert.DoesNotContain(File.ReadAllLines(project.Wdp), l => l.Contains("SELSARIX"));
        }

        [Fact]
        public void SettingsListsTheAttributeTagsOfComponentsWithACatalogInAllProjectDrawings()
        {
            var properties = new List<string>();

            ACadHelper.ExtractProperties(properties);

            Assert.Equal(new[] { "CAT", "DESC1", "DESC2", "LINKTERM", "MFG", "Part Number", "TAG1", "TAGSTRIP" }, properties.OrderBy(p => p, StringComparer.Ordinal));
        }
    }
}
