using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SelsaRix.ConfigurationStore;
using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.Dashboard;
using SelsaRix.GarmeTia;
using SelsaRix.Importer.Model;
using SelsaRix.Serializer.Model;
using SelsaRix.Tests.Uploader;
using SelsaRix.Updater;
using Xunit;
using ImportJob = SelsaRix.Importer.Importer;

namespace SelsaRix.Tests.Importer
{
    /// <summary>
    /// The add-in jobs through the real importer, dashboard and updater classes against the SelsaRix
    /// API replacement, with a two-level assembly built from the Serializer.Model types.
    /// </summary>
    public class ImporterJobTests
    {
        internal static ConfigurationModel Configuration(EBOMType bomType)
        {
            var configuration = CadModel.Configuration(bomType);
            configuration.UrlApi = ApiServer.Url;
            configuration.UserLogin = "importer@tests.example";
            configuration.UserPassword = "secret";
            configuration.WMEnableSettings = false;
            return configuration;
        }

        internal static SelsaRixWebService SignedIn(ConfigurationModel configuration)
        {
            var api = new SelsaRixWebService(configuration);
            api.GetToken(true);
            return api;
        }

        /// <summary>
        /// Exports a new two-level assembly (names made unique) and returns its root.
        /// </summary>
        internal static Entity Export(ConfigurationModel configuration)
        {
            var root = CadModel.TwoLevelAssembly(Guid.NewGuid().ToString("N").Substring(0, 8) + "-");
            var importer = new ImportJob(configuration, new Context(), _ => new ICADEntity[] { root });

            Assert.True(importer.Import(), importer.State.Message);
            Assert.Equal(StateType.Success, importer.State.Type);
            return root;
        }

        [Fact]
        public void ImporterSendsTheBomAndItsCatalogAndLinksThem()
        {
            var configuration = Configuration(EBOMType.MultiLevelBOM);
            var root = Export(configuration);

            var api = SignedIn(configuration);
            var bom = api.GetBOMDocuments("TestCAD", root.SourceId).Single();
            Assert.Equal("PN-" + root.Name, bom.Name);
            var catalogNode = api.GetInventoriesOfBOM(bom.Id).Single();
            Assert.Equal("Test Items", catalogNode.Name);
            var catalog = api.GetInventoryDocument(catalogNode.ItemsId);
            var partNumberColumn = catalog.Columns.Single(c => c.Value.Name == "Part Number").Key;
            var partNumbers = catalog.Data.Values.Select(r => r.TryGetValue(partNumberColumn, out var v) ? v : null).ToList();
            foreach (var name in new[] { "Top", "Frame", "Bolt", "Plate" })
            {
                Assert.Contains("PN-" + root.Name.Replace("Top", name), partNumbers);
            }
        }

        [Fact]
        public void DashboardFindsTheExportedBomBySourceId()
        {
            var configuration = Configuration(EBOMType.MultiLevelBOM);
            var root = Export(configuration);
            var bomName = "PN-" + root.Name;

            // The selection form is a modal WinForms dialog: once shown, the BOM's link is clicked.
            var dashboard = new UIDashboard(IntPtr.Zero, "TestCAD", configuration, false, (sender, e) => ClickLink((Form)sender, bomName));
            var selected = dashboard.SelectBomOrCatalog(root.SourceId);

            Assert.NotNull(selected);
            Assert.Equal(bomName, selected.Name);
            Assert.Equal(SignedIn(configuration).GetBOMDocuments("TestCAD", root.SourceId).Single().Id, selected.Id);
        }

        internal static void ClickLink(Form form, string text)
        {
            var link = All(form).OfType<LinkLabel>().FirstOrDefault(l => l.Text == text);
            if (link == null)
            {
                form.Close();
                return;
            }
            typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
        }

        internal static IEnumerable<Control> All(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        [Fact]
        public void BomExportSendsItsThumbnailsToTheBom()
        {
            // Importer<T> signs in with the configuration stored for its CAD system.
            new ConfigurationStore<ConfigurationModelCreo>().SaveConfiguration(new ConfigurationModelCreo { UrlApi = ApiServer.Url, UserLogin = "importer@tests.example", UserPassword = "secret" });
            var importer = new SelsaRix.Importer.Importer<ConfigurationModelCreo>((ConfigurationModelCreo _, out IDictionary<string, byte[]> thumbnails) =>
            {
                thumbnails = new Dictionary<string, byte[]> { ["Top.png"] = new byte[] { 0x89, 0x50, 0x4E, 0x47 } };
                var serializer = CadModel.Serialize(EBOMType.MultiLevelBOM, CadModel.TwoLevelAssembly(Guid.NewGuid().ToString("N").Substring(0, 8) + "-"));
                return serializer.GetJSON(serializer.BoMStructure);
            }, false);

            Assert.True(importer.Import());
            // The thumbnails are posted without waiting for the answer.
            var images = $"v1/api/import/bom/{importer.ImportedIds.Single().Item2}/image";
            Assert.True(UploaderHost.WaitFor(() => UploaderHost.Get(images).Any(i => (string)i["name"] == "Top.png" && (int)i["size"] == 4), 10));
        }

        [Fact]
        public void TwoPartNumberRunsAndABomExportGoOnForAUserWithNoDefaultCatalog()
        {
            using (var server = new ApiReplacement())
            {
                var configuration = Configuration(EBOMType.MultiLevelBOM);
                configuration.UrlApi = server.Url;
                configuration.SelsaRixCatalog = default(NameValuePair<string>);
                var api = SignedIn(configuration);
                var catalog = api.CreateOrPatchCatalogWithPnSetup(new NameValuePair<string>("PN", null), GarmeTia.Utils.GetPartNumberSetup("P", "PN"));
                var importer = new ImportJob(configuration, new Context(), _ => new ICADEntity[] { CadModel.TwoLevelAssembly() });

                // Each add-in command (ACadExtractor.GeneratePartNumbers, ExportBOM) starts by applying the team's
                // settings when the team uses them; a part-number run ends by storing the user's as the team's.
                bool TeamSettingsApplied()
                {
                    Assert.True(importer.CheckConnection());
                    var teamSettings = importer.GetTeamSettings<ConfigurationModel>(configuration.UserLogin, out _);
                    return teamSettings == null || importer.ApplyTeamSettings(teamSettings, new UIDashboard(IntPtr.Zero, "TestCAD", configuration));
                }
                var dialogs = UI.WpfDialogCloser.Run(() =>
                {
                    for (var run = 0; run < 2; run++)
                    {
                        Assert.True(TeamSettingsApplied());
                        api.CreateAndGetNextPartNumber(catalog.Value);
                        GarmeTia.Utils.SaveTeamSettings(api, configuration);
                    }
                    Assert.True(TeamSettingsApplied());
                    Assert.True(importer.Import(), importer.State.Message);
                });
                Assert.Empty(dialogs);
            }
        }

        [Fact]
        public void UpdaterReadsTheRowsBackByPartNumber()
        {
            var configuration = Configuration(EBOMType.MultiLevelBOM);
            var root = Export(configuration);

            var updated = new List<Tuple<string, BOMProperty>>();
            var updater = new SelsaRix.Updater.Updater("TestCAD", configuration);
            updater.OnUpdatingProperties += (sourceId, property) =>
            {
                updated.Add(Tuple.Create(sourceId, property));
                return property.Value;
            };
            updater.UpdateProperties(root.SourceId);

            Assert.Equal(StateType.Success, updater.State.Type);
            var rootRow = updated.Where(u => u.Item1 == root.SourceId).ToDictionary(u => u.Item2.Name, u => u.Item2.Value);
            Assert.Equal("PN-" + root.Name, rootRow["Part Number"]);
            Assert.Equal("The " + root.Name, rootRow["Description"]);
            Assert.Contains(updated, u => u.Item1 == "src-" + root.Name.Replace("Top", "Bolt"));
        }
    }
}
