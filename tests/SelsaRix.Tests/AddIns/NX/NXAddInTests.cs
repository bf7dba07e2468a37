using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NXOpen;
using NXOpen.Assemblies;
using NXOpen.MenuBar;
using NXOpen.UF;
using SelsaRix.ConfigurationStore;
using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.Dashboard;
using SelsaRix.GarmeTia;
using SelsaRix.Importer.GeneratePartNumber;
using SelsaRix.Importer.Model;
using SelsaRix.Serializer.Model;
using Xunit;
using ImportJob = SelsaRix.Importer.Importer;
using NXEntityCADAdapter = ZalroFen.Models.NXEntityCADAdapter;
using NXSerializerContext = ZalroFen.Models.NXSerializerContext;
using SelsaRix.Tests.Importer;
using SelsaRix.Tests.UI;
using SelsaRix.UI;
using SelsaRix.Updater;

namespace SelsaRix.Tests.AddIns.NX
{
    /// <summary>
    /// An NX design in the NXOpen stand-in: Gearbox holds Shaft twice, Housing, and a suppressed Spare.
    /// Names are made unique, since source ids are the file names.
    /// </summary>
    internal class NxDesign
    {
        public readonly string Prefix = "n" + Guid.NewGuid().ToString("N").Substring(0, 7);
        public readonly Part Assembly, Shaft, Housing, Spare;

        public NxDesign()
        {
            var folder = Path.Combine(Path.GetTempPath(), "NXAddInTests", Prefix);
            Directory.CreateDirectory(folder);
            Assembly = MakePart(folder, "Gearbox", "Gearbox assembly");
            Shaft = MakePart(folder, "Shaft", "Drive shaft");
            Housing = MakePart(folder, "Housing", "Cast housing");
            Spare = MakePart(folder, "Spare", "Spare bolt");
            var root = Assembly.ComponentAssembly.RootComponent = new Component(Assembly);
            root.AddChild(Shaft);
            root.AddChild(Shaft);
            root.AddChild(Housing);
            root.AddChild(Spare).IsSuppressed = true;
        }

        public string PartNumber(string name) => Prefix + "-" + name;

        private Part MakePart(string folder, string name, string description)
        {
            var path = Path.Combine(folder, Prefix + name + ".prt");
            File.WriteAllText(path, "NX part " + name);
            var part = new Part(path);
            NXAddInTests.SetAttribute(part, "Part Number", PartNumber(name));
            NXAddInTests.SetAttribute(part, "Description", description);
            NXAddInTests.SetAttribute(part, "Finish", name + " finish");
            part.AddBody(name + "Body");
            part.DrawingSheets.Add("Sheet 1");
            part.SetPreviewImage(2, 2, new[] { unchecked((int)0xFFFF0000), unchecked((int)0xFF00FF00), unchecked((int)0xFF0000FF), -1 });
            return part;
        }
    }

    /// <summary>
    /// The 007 add-in's jobs behind its WPF windows (ImportPreviewForm, the WPF progress dialogs of
    /// UIImporter and PnGenerator), through its own classes joined as Extractor joins them, against the
    /// SelsaRix API replacement.
    /// </summary>
    public class NXAddInTests
    {
        private static Session Session => Session.GetSession();

        internal static void SetAttribute(Part part, string title, string value) =>
            part.SetUserAttribute(new NXObject.AttributeInformation { Title = title, StringValue = value, Type = NXObject.AttributeType.String }, Update.Option.Now);

        private static string Attribute(Part part, string title) => part.GetUserAttributes().FirstOrDefault(a => a.Title == title).StringValue;

        private static ConfigurationModelNX Configuration()
        {
            var bomTemplate = new BOMTemplate("Bom");
            bomTemplate.Value.Add("Description");
            bomTemplate.Value.Add("Finish");
            var catalogTemplate = new BOMTemplate("Catalog");
            catalogTemplate.Value.Add("Description");
            return new ConfigurationModelNX
            {
                UrlApi = ApiServer.Url,
                UserLogin = "nx@tests.example",
                UserPassword = "secret",
                WMEnableSettings = false,
                BOMtype = EBOMType.MultiLevelBOM,
                BomTemplate = "Bom",
                CatalogTemplate = "Catalog",
                Templates = new List<BOMTemplate> { bomTemplate, catalogTemplate },
                SelsaRixCatalog = new NameValuePair<string>("NX Items", null),
                SelsaRixTemplate = new NameValuePair<string>("Default", "tpl-1"),
                SendThumbnails = true
            };
        }

        /// <summary>The configuration with a cloud storage, so the importer makes the files its settings ask for.</summary>
        private static ConfigurationModelNX CloudConfiguration()
        {
            var configuration = Configuration();
            configuration.CloudType = ECloudType.GoogleDrive;
            configuration.CloudConfiguration = "e30=";
            configuration.CloudSettingsEnabled = true;
            return configuration;
        }

        /// <summary>
        /// What ExportBOM does once its preview is confirmed: the importer gets the work part as an
        /// NXEntityCADAdapter (Extractor.DocumentPreparing).
        /// </summary>
        private static ImportJob Export(ConfigurationModel configuration, Part workPart)
        {
            var importer = new NxImport(configuration, new NXSerializerContext(Session), _ => new ICADEntity[] { new NXEntityCADAdapter(workPart) });
            Assert.True(importer.Import(), importer.State.Message);
            Assert.Equal(StateType.Success, importer.State.Type);
            return importer;
        }

        /// <summary>
        /// libgdiplus, which saves the thumbnails, does not follow MONO_IOMAP: the importer's folder
        /// (written with backslashes) is given with '/' here.
        /// </summary>
        private class NxImport : ImportJob
        {
            public NxImport(ConfigurationModel configuration, SelsaRix.Serializer.SerializerContext context, ImportJob.EntityExtractorDelegat extractor)
                : base(configuration, context, extractor)
            {
                AppDataFolder = AppDataFolder.Replace('\\', '/');
            }
        }

        private static List<string> CatalogPartNumbers(SelsaRixWebService api, string catalogId)
        {
            var catalog = api.GetInventoryDocument(catalogId);
            var column = catalog.Columns.Single(c => c.Value.Name == "Part Number").Key;
            return catalog.Data.Values.Select(r => r.TryGetValue(column, out var v) ? v : null).ToList();
        }

        [Fact]
        public void StartupRegistersTheActionsAndTheRibbonFollowsTheWorkPart()
        {
            // The host's part: the buttons of the menu files, the configuration pointed at the API.
            var store = new ConfigurationStore<ConfigurationModelNX>();
            store.GetConfiguration().UrlApi = ApiServer.Url;
            store.SaveConfiguration();
            var menuBar = NXOpen.UI.GetUI().MenuBarManager;
            var bomButton = menuBar.GetButtonFromName("SELSARIX_BOM_BUTTON") ?? menuBar.AddButton("SELSARIX_BOM_BUTTON");
            var updateButton = menuBar.GetButtonFromName("SELSARIX_UPDATE_BUTTON") ?? menuBar.AddButton("SELSARIX_UPDATE_BUTTON");

            Assert.Equal(0, ZalroFen.NXSelsaRixAddIn.Startup());
            foreach (var job in new[] { "LOCATE", "BOM", "SAVE_ITEM", "GENERATE_PART_NUMBER", "UPDATE_PROPERTIES", "WM", "SETTINGS", "UPDATE" })
            {
                Assert.Contains("SELSARIX_" + job + "_ACTION", menuBar.ActionNames);
            }

            var design = new NxDesign();
            var ribbons = UFSession.GetUFSession().Ui.Ribbons;
            Session.Parts.Work = design.Assembly;
            Assert.Equal(new[] { "SelsaRixRibbon.rtb" }, ribbons.Values);
            Assert.Equal(MenuButton.AvailabilityStatus.Available, bomButton.ButtonAvailability);
            // The API replacement offers no newer add-in.
            Assert.Equal(MenuButton.AvailabilityStatus.GreyedOut, updateButton.ButtonAvailability);

            // A part without components can't be exported as a BOM; the ribbon stays once.
            Session.Parts.Work = design.Shaft;
            Assert.Equal(MenuButton.AvailabilityStatus.GreyedOut, bomButton.ButtonAvailability);
            Assert.Single(ribbons);

            Session.Parts.Work = null;
            Assert.Empty(ribbons);
        }

        [Fact]
        public void AssemblyExportsAsBomWithItsDerivedFiles()
        {
            var design = new NxDesign();
            var configuration = CloudConfiguration();
            configuration.CloudPDFType = EPDFGenerationType.Pdf3D;
            configuration.CloudSendStepAssemblyFiles = configuration.CloudSendStepPartFiles = true;
            configuration.CloudSendStlAssembliesFiles = configuration.CloudSendStlPartFiles = true;
            configuration.CloudSendDrawingFiles = configuration.CloudSendDwgDrawingFile = true;

            var importer = Export(configuration, design.Assembly);

            var api = ImporterJobTests.SignedIn(configuration);
            var bom = api.GetBOMDocuments("Siemens_NX", new NXEntityCADAdapter(design.Assembly).SourceId).Single();
            Assert.Equal(design.PartNumber("Gearbox"), bom.Name);
            var catalogNode = api.GetInventoriesOfBOM(bom.Id).Single();
            var partNumbers = CatalogPartNumbers(api, catalogNode.ItemsId);
            Assert.Contains(design.PartNumber("Shaft"), partNumbers);
            Assert.Contains(design.PartNumber("Housing"), partNumbers);
            Assert.DoesNotContain(design.PartNumber("Spare"), partNumbers);

            // The exporters wrote the derived files of every part into the importer's folder.
            foreach (var name in new[] { "Gearbox", "Shaft", "Housing" })
            {
                var file = Path.Combine(importer.AppDataFolder, design.Prefix + name);
                Assert.StartsWith("ISO-10303-21;", File.ReadAllText(file + ".stp"));
                Assert.Contains("solid " + name + "Body", File.ReadAllText(file + ".stl"));
                Assert.StartsWith("%PDF", File.ReadAllText(file + ".pdf"));
                Assert.Contains("% sheet: Sheet 1", File.ReadAllText(file + ".prt.pdf"));
                Assert.Matches("Dwg export, Drawing of .*" + design.Prefix + name + @"\.prt", File.ReadAllText(file + ".dwg"));
                using (var thumbnail = new Bitmap(Path.Combine(importer.AppDataFolder, (design.Prefix + name).ToLower() + ".prt_Default.png")))
                {
                    Assert.Equal(Color.FromArgb(unchecked((int)0xFF0000FF)).ToArgb(), thumbnail.GetPixel(0, 1).ToArgb());
                }
            }
            Assert.False(File.Exists(Path.Combine(importer.AppDataFolder, design.Prefix + "Spare.stp")));
        }

        [Fact]
        public void StlFilesFollowTheAssemblyAndPartSettings()
        {
            var design = new NxDesign();
            var configuration = CloudConfiguration();
            // STL files for assemblies only: CloudSendStlPartFiles stays off.
            configuration.CloudSendStlAssembliesFiles = true;

            var importer = Export(configuration, design.Assembly);

            Assert.True(File.Exists(Path.Combine(importer.AppDataFolder, design.Prefix + "Gearbox.stl")));
            Assert.False(File.Exists(Path.Combine(importer.AppDataFolder, design.Prefix + "Shaft.stl")));
        }

        [Fact]
        public void ThePreviewLinksAnExportedAssemblyToItsBom()
        {
            // ExportBOM's preview gets its link from LinkProvider.GetBoMUrl with the work part.
            var design = new NxDesign();
            var configuration = Configuration();
            Export(configuration, design.Assembly);
            var entity = new NXEntityCADAdapter(design.Assembly);

            var bom = ImporterJobTests.SignedIn(configuration).GetBOMDocuments("Siemens_NX", entity.SourceId).Single();
            Assert.EndsWith("/spreadsheet/bom/" + bom.Id + "?viewMode=multiple", new SelsaRix.Importer.LinkProvider(configuration).GetBoMUrl(entity, new NXSerializerContext(Session)));
        }

        [Fact]
        public void SaveItemSavesThePartIntoTheChosenCatalog()
        {
            var design = new NxDesign();
            var configuration = Configuration();
            var api = ImporterJobTests.SignedIn(configuration);
            var shelf = api.CreateOrPatchCatalogWithPnSetup(new NameValuePair<string>(design.Prefix + " Shelf", null), GarmeTia.Utils.GetPartNumberSetup(design.Prefix, design.Prefix + " Shelf"));

            // SaveItem: the catalog is picked in the dashboard's WinForms selection form.
            var config = (ConfigurationModel)configuration.Clone();
            config.BOMtype = EBOMType.mBOM;
            var context = new NXSerializerContext(Session);
            var entity = new NXEntityCADAdapter(design.Shaft);
            var dashboard = new UIDashboard(IntPtr.Zero, context.SourceProductName, config, false, (s, e) => ChooseCatalog((Form)s, shelf.Name));
            var catalogName = dashboard.SelectCatalog(context.GetName(entity), configuration.SelsaRixCatalog, entity);
            Assert.Equal(shelf.Value, catalogName);

            var importer = new NxImport(config, context, _ => new ICADEntity[] { new NXEntityCADAdapter(design.Shaft) });
            importer.Configuration.SelsaRixCatalog.Value = catalogName;
            Assert.True(importer.Import(), importer.State.Message);

            Assert.Equal(new[] { design.PartNumber("Shaft") }, CatalogPartNumbers(api, shelf.Value));
        }

        private static void ChooseCatalog(Form form, string catalogName)
        {
            var combo = ImporterJobTests.All(form).OfType<ComboBox>().First(c => c.Enabled);
            combo.SelectedItem = combo.Items.Cast<NameValuePair<string>>().Single(c => c.Name == catalogName);
            ImporterJobTests.All(form).OfType<Button>().Single(b => b.DialogResult == DialogResult.OK).PerformClick();
        }

        [Fact]
        public void GeneratedPartNumbersAreWrittenIntoTheUserAttributes()
        {
            // PnGenerator holds a WPF progress dialog: its steps run here, and the numbers go through
            // the add-in's PropertyWriter as PnGenerator.SetPartNumber sends them.
            var design = new NxDesign();
            var configuration = Configuration();
            var api = ImporterJobTests.SignedIn(configuration);
            var catalog = api.CreateOrPatchCatalogWithPnSetup(new NameValuePair<string>(design.Prefix + " PN", null), GarmeTia.Utils.GetPartNumberSetup(design.Prefix, design.Prefix + " PN"));
            var context = new NXSerializerContext(Session) { Configuration = configuration };
            IPropertyWriter writer = new ZalroFen.PropertyWriter();

            var root = new NXEntityCADAdapter(design.Assembly);
            foreach (var entity in SelsaRix.Importer.Helpers.Utils.GetFlatHierarchy(root).Distinct(new CADEntityComparer()))
            {
                Assert.Empty(api.GetCatalogListByPartNumber(context.GetName(entity)));
                var partNumber = api.CreateAndGetNextPartNumber(catalog.Value).PartNumber;
                Assert.True(writer.WriteProperty(entity, configuration.PartNumberProperty, partNumber, PartNumberStorage.PART));
            }

            Assert.Equal(design.Prefix + "-1000", Attribute(design.Assembly, "Part Number"));
            Assert.Equal(design.Prefix + "-1001", Attribute(design.Shaft, "Part Number"));
            Assert.Equal(design.Prefix + "-1002", Attribute(design.Housing, "Part Number"));
            Assert.Equal(design.PartNumber("Spare"), Attribute(design.Spare, "Part Number"));
            Assert.True(writer.PropertyExist(new NXEntityCADAdapter(design.Shaft), "part number", "Default", out var read));
            Assert.Equal(design.Prefix + "-1001", read);
        }

        [Fact]
        public void UpdatePropertiesWritesTheCloudRowsBackIntoTheAttributes()
        {
            var design = new NxDesign();
            var configuration = Configuration();
            void SetTeeth(int teeth) => design.Shaft.SetUserAttribute(new NXObject.AttributeInformation { Title = "Teeth", StringValue = teeth.ToString(), IntegerValue = teeth, Type = NXObject.AttributeType.Integer }, Update.Option.Now);
            configuration.Templates[0].Value.Add("Teeth");
            SetTeeth(20);
            Export(configuration, design.Assembly);
            SetTeeth(21);
            SetAttribute(design.Assembly, "Description", "changed in NX");
            SetAttribute(design.Shaft, "Finish", "changed in NX");
            SetAttribute(design.Housing, "Finish", "changed in NX");
            SetAttribute(design.Housing, "Part Number", "renamed in NX");
            var update = new BOMTemplate("Update");
            update.Value.Add("Description");
            update.Value.Add("Finish");
            update.Value.Add("Part Number");
            update.Value.Add("Teeth");
            configuration.PropertiesTemplate = new List<BOMTemplate> { update };
            configuration.PropertyTemplate = "Update";

            // UIUpdater picks the BOM in its dashboard and runs the base updater behind a progress
            // dialog; the add-in's Updater writes each row's values into the parts.
            var updater = new SelsaRix.Updater.Updater("Siemens_NX", configuration);
            new ZalroFen.Updater(configuration, updater).UpdateModel(new NXEntityCADAdapter(design.Assembly));

            Assert.Equal(StateType.Success, updater.State.Type);
            Assert.Equal("Gearbox assembly", Attribute(design.Assembly, "Description"));
            Assert.Equal("Shaft finish", Attribute(design.Shaft, "Finish"));
            Assert.Equal("Housing finish", Attribute(design.Housing, "Finish"));
            // An integer attribute gets the row's value as an integer.
            Assert.Equal(20, design.Shaft.GetUserAttributes().Single(a => a.Title == "Teeth").IntegerValue);
            // The part number is never written back, even when the template lists it.
            Assert.Equal("renamed in NX", Attribute(design.Housing, "Part Number"));
        }

        [Fact]
        public void UpdatePropertiesOnAPartWritesItsCatalogRow()
        {
            var design = new NxDesign();
            var configuration = Configuration();
            Export(configuration, design.Assembly);
            SetAttribute(design.Housing, "Description", "changed in NX");
            configuration.PropertiesTemplate = new List<BOMTemplate> { new BOMTemplate("Update") };
            configuration.PropertiesTemplate[0].Value.Add("Description");
            configuration.PropertyTemplate = "Update";

            // Extractor.UpdateProperties on a part: behind its WPF UpdatePropertiesView, the catalog the user
            // picks is loaded into the PartUIUpdater; its WinForms progress dialog runs the update.
            var entity = new NXEntityCADAdapter(design.Housing);
            var updater = (PartUIUpdater)UpdaterProvider.GetUpdater(0, entity, new NXSerializerContext(Session) { Configuration = configuration }, configuration);
            var api = ImporterJobTests.SignedIn(configuration);
            typeof(PartUIUpdater).GetField("_inventoryDocument", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(updater, api.GetInventoryDocument(api.GetCatalogListByPartNumber(updater.PartNumber).Single().ItemsId));
            typeof(SelsaRix.Updater.Updater).GetField("OnBeforeUpdate", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(updater, null);
            WpfDialogCloser.Run(() => new ZalroFen.Updater(configuration, updater).UpdatePart(entity, updater.PartNumber), typeof(ProgressDialog));

            Assert.Equal("Cast housing", Attribute(design.Housing, "Description"));
        }
    }
}
