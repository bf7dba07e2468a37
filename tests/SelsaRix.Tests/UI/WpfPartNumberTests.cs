using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.GarmeTia;
using SelsaRix.GarmeTia.Models.PartNumberDocument;
using SelsaRix.UI.WPF.PNGeneration;
using SelsaRix.UI.WPF.SettingsWindow;
using SelsaRix.UI.WPF.SettingsWindow.SettignsViewModels;
using Xunit;

namespace SelsaRix.Tests.UI
{
    /// <summary>
    /// Part number generation view models (009 WPF) against catalogs of the SelsaRix API replacement.
    /// </summary>
    public class WpfPartNumberTests
    {
        private static readonly PartNumberPattern Pattern = new PartNumberPattern { Prefix = "WPF", Separator = "-", SeqStart = "0100", SeqEnd = "0999", SeqStep = "5", Suffix = "" };

        private static SelsaRixWebService SignIn(string login, out NameValuePair<string> catalog)
        {
            SynchronizationContext.SetSynchronizationContext(null);
            var api = new SelsaRixWebService(login, "secret", ApiServer.Url);
            Assert.True(api.Authorize(login, "secret", ApiServer.Url, "Name: Tests, Version: 1.0"));
            catalog = api.CreateCatalogWithPnSetup(Utils.GetPartNumberSetup("PN catalog " + Guid.NewGuid().ToString("N"), Pattern));
            return api;
        }

        [Fact]
        public void PNGeneratorViewModel_OffersTheCatalogAndBuildsTheConfirmation()
        {
            var api = SignIn("wpf-pngen@tests.example", out var catalog);
            var configuration = new ConfigurationModelNX { UrlApi = ApiServer.Url, PartNumberStorage = "Configuration Part Number" };
            var vm = new PNGeneratorViewModel(configuration, api, catalog.Name,
                new List<PartNumberStorage> { PartNumberStorage.ItemPartNumber, PartNumberStorage.ConfigurationPartNumber },
                true, "DB_PART_NO", "Pump", storage => null);

            Assert.Equal(PartNumberStorage.ConfigurationPartNumber, vm.SelectedStorage);
            Assert.Contains(vm.Storages, s => s.DisplayValue == "Item DB_PART_NO");
            Assert.False(vm.AllowExit());

            // CatalogsCommand loads this list on a worker thread, but under Mono its lambdas cannot
            // load (the class's lambda cache also holds the Action<Window> of OkCmd/CancelCmd), so the
            // same query is made here: the catalogs with part number generation turned on.
            vm.Catalogs = api.GetCatalogListByParam(true).Select(c => new NameValuePair<string>(c.Name, c.Id)).ToList();
            var offered = vm.Catalogs.Single(c => c.Value == catalog.Value);

            vm.SelectedCatalog = offered;
            Assert.True(vm.AllowExit());
            Assert.Equal($"SelsaRix will assign Part Number from {catalog.Name} catalog to DB_PART_NO configuration property for Pump assembly.", vm.ConfirmationMessage);

            vm.GetPNForAssyStructure = true;
            vm.RecurseIntoAssyStructure = true;
            Assert.Contains("for the selected Assembly and all parts and assemblies", vm.ConfirmationMessage);
            vm.GetPNForAssyStructure = false;
            Assert.False(vm.RecurseIntoAssyStructure);
        }

        [Fact]
        public void PartNumberFormat_TakesThePatternOfTheCatalog()
        {
            var api = SignIn("wpf-pnformat@tests.example", out var catalog);
            var configuration = new ConfigurationModelNX { UrlApi = ApiServer.Url };
            var window = new MainWindowViewModel(configuration, null, null, null, null, null) { Api = api };
            var format = new PartNumberFormatViewModel(window);

            format.UpdateCatalogInfo(catalog);

            Assert.False(format.PartNumberPatternEnabled);
            var pattern = format.Pattern;
            Assert.Equal(new[] { "WPF", "-", "0100", "0999", "5", "" }, new[] { pattern.Prefix, pattern.Separator, pattern.SeqStart, pattern.SeqEnd, pattern.SeqStep, pattern.Suffix });
            Assert.Equal("WPF-0100", api.GetNextPartNumber(catalog.Value).PartNumber);

            // Without a catalog the defaults come back and may be edited.
            format.UpdateCatalogInfo(new NameValuePair<string>());
            Assert.True(format.PartNumberPatternEnabled);
            Assert.Equal("SW", format.Pattern.Prefix);
            format.SeqStart = "x1";
            Assert.False(format.AllowExit());
        }
    }
}
