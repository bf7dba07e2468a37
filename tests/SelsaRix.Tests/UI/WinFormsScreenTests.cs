using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.GarmeTia;
using SelsaRix.GarmeTia.Models;
using SelsaRix.GarmeTia.Models.PartNumberDocument;
using SelsaRix.UI;
using SelsaRix.UI.Forms;
using Xunit;

namespace SelsaRix.Tests.UI
{
    /// <summary>
    /// The WinForms screens of the UI library (009) as the jobs use them, against the SelsaRix API
    /// replacement. Each test drives its dialog from the dialog's Shown event, like a user would.
    /// </summary>
    public class WinFormsScreenTests
    {
        private static SelsaRixWebService SignIn(string login)
        {
            var api = new SelsaRixWebService(login, "secret", ApiServer.Url);
            Assert.True(api.Authorize(login, "secret", ApiServer.Url, "Name: Tests, Version: 1.0"));
            return api;
        }

        private static NameValuePair<string> NewCatalog(SelsaRixWebService api, string name)
        {
            var pattern = new PartNumberPattern { Prefix = "UI", Separator = "-", SeqStart = "001", SeqEnd = "999", SeqStep = "1", Suffix = "" };
            return api.CreateCatalogWithPnSetup(Utils.GetPartNumberSetup(name, pattern));
        }

        private static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true).Single();

        private static List<T> All<T>(Control parent) where T : Control =>
            parent.Controls.Cast<Control>().SelectMany(c => (c is T t ? new[] { t } : new T[0]).Concat(All<T>(c))).ToList();

        [Fact]
        public void GeneratePartNumberForm_WritesTheChosenStorageAndCatalogToTheConfiguration()
        {
            var api = SignIn("ui-generate@tests.example");
            var name = "UI generate " + Guid.NewGuid().ToString("N");
            var catalog = NewCatalog(api, name);
            var configuration = new ConfigurationModelNX();
            List<string> offered = null;

            var form = new GeneratePartNumberForm(configuration, api, name,
                new List<PartNumberStorage> { PartNumberStorage.Document, PartNumberStorage.Item, PartNumberStorage.Model }, true, "Part Number");
            form.Shown += (s, e) =>
            {
                var catalogs = Find<ComboBox>(form, "cbCatalogs");
                offered = catalogs.Items.Cast<object>().Select(i => catalogs.GetItemText(i)).ToList();
                var storages = Find<ComboBox>(form, "cbPnStorage");
                storages.SelectedIndex = storages.Items.Cast<ComboboxItem<PartNumberStorage>>().ToList().FindIndex(i => i.Value == PartNumberStorage.Model);
                Find<Button>(form, "btnGeneratePn").PerformClick();
            };

            Assert.Equal(DialogResult.OK, form.ShowDialog());
            // The list comes from the server's part-number catalogs; the caller's catalog is preselected.
            Assert.Contains(name, offered);
            Assert.Equal("Model", configuration.PartNumberStorage);
            Assert.Equal(name, configuration.SelectedCatalog);
            Assert.Equal(catalog.Value, form.SelectedCatalogId);
        }

        [Fact]
        public void GeneratePartNumberForm_SignsInALoginWithNoSavedToken()
        {
            // PnGenerator gives the form a client made from the configuration, holding no token yet.
            var configuration = new ConfigurationModelNX { UrlApi = ApiServer.Url, UserLogin = "ui-" + Guid.NewGuid().ToString("N") + "@tests.example", UserPassword = "secret" };
            var api = new SelsaRixWebService(configuration);
            new GeneratePartNumberForm(configuration, api, "", new List<PartNumberStorage> { PartNumberStorage.PART }, true, "Part Number").Dispose();

            var token = api.Token;
            Assert.True(api.IsTokenValid());
            // force signs in again although the client holds a usable token.
            Assert.NotEqual(token, api.GetToken(true));
        }

        [Fact]
        public void CatalogSelectionForm_OffersOnlyWritableCatalogsAndUpdatesWhereThePartNumberIs()
        {
            var api = SignIn("ui-catalogs@tests.example");
            var suffix = Guid.NewGuid().ToString("N");
            var holding = NewCatalog(api, "UI holding " + suffix);
            var other = NewCatalog(api, "UI other " + suffix);
            NewCatalog(SignIn("ui-catalogs-teammate@tests.example"), "UI teammate " + suffix);
            var partNumber = api.CreateAndGetNextPartNumber(holding.Value).PartNumber;
            List<string> update = null, add = null;

            var form = new CatalogSelectionForm(api, new NameValuePair<string>(other.Name, other.Value), partNumber, false);
            form.Shown += (s, e) =>
            {
                var updateBox = Find<ComboBox>(form, "cbUpdateInCatalog");
                update = updateBox.Items.Cast<object>().Select(i => updateBox.GetItemText(i)).Where(n => n.EndsWith(suffix)).ToList();
                Find<RadioButton>(form, "rbAddToCatalog").Checked = true;
                var addBox = Find<ComboBox>(form, "cbAddToCatalog");
                add = addBox.Items.Cast<object>().Select(i => addBox.GetItemText(i)).Where(n => n.EndsWith(suffix)).ToList();
                Find<Button>(form, "btnOK").PerformClick();
            };

            Assert.Equal(DialogResult.OK, form.ShowDialog());
            // Update offers the catalog holding the part number; Add offers the other writable
            // catalogs, never a teammate's read-only one.
            Assert.Equal(new[] { "UI holding " + suffix }, update);
            Assert.Equal(new[] { "UI other " + suffix }, add);
            Assert.Equal(other.Value, form.CatalogId);
        }

        [Fact]
        public void CategorySelectorForm_PaintsItsRowsAndSavesEachValuesCatalogByName()
        {
            var api = SignIn("ui-categories@tests.example");
            var suffix = Guid.NewGuid().ToString("N");
            var resistors = NewCatalog(api, "UI resistors " + suffix);
            var capacitors = NewCatalog(api, "UI capacitors " + suffix);
            var configuration = new ConfigurationModelAltium
            {
                CategoryProperty = "Category", Templates = new List<BOMTemplate>(), CatalogPropertyFilterMapping = new List<List<string>>(),
                PropertyCatalogMapping = new List<List<string>> { new List<string> { "Resistor", resistors.Value, "" }, new List<string> { "Capacitor", capacitors.Value, "" } }
            };
            var form = new CategorySelectorForm(configuration, api, new[] { "Description", "Category" });
            form.Shown += (s, e) =>
            {
                // Painting the rows draws each value and its catalog's name with the grid's cell style.
                var grid = Find<DataGridView>(form, "dataGridView1");
                grid.DrawToBitmap(new Bitmap(grid.Width, grid.Height), grid.ClientRectangle);
                // A catalog cell clicked while the catalog call fails keeps the catalogs already shown.
                api.BaseURL = "http://localhost:1/";
                typeof(DataGridView).GetMethod("OnCellClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { new DataGridViewCellEventArgs(1, 0) });
                Find<Button>(form, "btnSaveCategories").PerformClick();
            };

            form.ShowDialog();

            Assert.Equal(new[] { $"Resistor {resistors.Value} {resistors.Name}", $"Capacitor {capacitors.Value} {capacitors.Name}" },
                configuration.PropertyCatalogMapping.Select(m => string.Join(" ", m)));
        }

        [Fact]
        public void MessageBoxHyperLinkForm_ShowsItsLinksAndReportsTheOneClicked()
        {
            var clicked = new List<string>();
            List<string> links = null, labels = null;
            var form = new MessageBoxHyperLinkForm(EMessageBoxIcon.Information, true, false, true, "NX");
            form.WindowTitle = "Choose a BOM";
            form.MainLabelText = "Several BOMs exist:";
            form.LinkFactory(new List<Tuple<string, string>>
            {
                Tuple.Create("Catalogs:", (string)null), Tuple.Create("Bolts", "cat-1"), Tuple.Create("BOMs:", (string)null), Tuple.Create("Pump", "bom-7")
            });
            form.OnLinkClicked += (text, id) => { clicked.Add(text + "=" + id); form.Close(); };
            form.Shown += (s, e) =>
            {
                var linkLabels = All<LinkLabel>(form).Where(l => l.Visible).ToList();
                links = linkLabels.Select(l => l.Text).ToList();
                labels = All<Label>(form).Where(l => !(l is LinkLabel)).Select(l => l.Text).ToList();
                Find<CheckBox>(form, "chbAllowPropertyCreation").Checked = true;
                var pump = linkLabels.Single(l => l.Text == "Pump");
                typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(pump, new object[] { new LinkLabelLinkClickedEventArgs(pump.Links[0]) });
            };

            form.ShowDialog();

            Assert.Equal(new[] { "Bolts", "Pump" }, links);
            Assert.Contains("Catalogs:", labels);
            Assert.Contains("BOMs:", labels);
            Assert.Equal(new[] { "Pump=bom-7" }, clicked);
            Assert.True(form.AllowPropertyCreation);
        }

        [Fact]
        public void AuthorizationForm_HandsOverTheTokenSentToItsCallbackAndClosesWithYes()
        {
            const string token = "{\"access_token\":\"a.b.c\",\"refresh_token\":\"r\",\"expires_in\":3600}";
            string received = null;
            Task<string> callback = null;
            var form = new AuthorizationForm("ann@tests.example", "http://127.0.0.1:9/app",
                new ApiAuthenticationException("MFA required", "{\"error\":\"mfa_required\"}"));
            Assert.True(form.FreeTcpPortAvailable);
            form.OnHttpRequestReceived += (sender, body) => received = body.TokenJson;
            form.Shown += (s, e) =>
            {
                // The sign-in page gets the callback inside its data parameter, as the web app would.
                var signInUrl = Find<LinkLabel>(form, "lblSignInLink").Text;
                var query = new Uri(signInUrl).Query.TrimStart('?').Split('&').Select(p => p.Split('=')).ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1].Replace('+', ' ')));
                var data = JObject.Parse(query["data"]);
                callback = Task.Run(() =>
                {
                    using (var client = new WebClient())
                    {
                        client.Headers[HttpRequestHeader.ContentType] = "application/json";
                        return client.UploadString((string)data["callback"], token);
                    }
                });
            };

            Assert.Equal(DialogResult.Yes, form.ShowDialog());
            Assert.Equal(token, received);
            Assert.Contains("sign-in is complete", callback.Result);
        }
    }
}
