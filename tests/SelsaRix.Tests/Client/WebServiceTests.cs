using System;
using System.Linq;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.GarmeTia;
using SelsaRix.GarmeTia.Models.PartNumberDocument;
using Xunit;

namespace SelsaRix.Tests.Client
{
    /// <summary>
    /// The web-service client (003) against the SelsaRix API replacement (stubs/SelsaRixApi).
    /// </summary>
    public class WebServiceTests
    {
        private const string Plugin = "Name: Tests, Version: 1.0";

        private static SelsaRixWebService SignIn(string login)
        {
            var api = new SelsaRixWebService(login, "secret", ApiServer.Url);
            Assert.True(api.Authorize(login, "secret", ApiServer.Url, Plugin));
            return api;
        }

        [Fact]
        public void SignIn_IssuesTokenThatLaterCallsUse()
        {
            var api = SignIn("client-signin@tests.example");

            Assert.True(api.IsTokenValid());
            Assert.Equal("client-signin@tests.example", api.GetUserProfileInfo().UserEmail);
            Assert.Contains(api.GetTeammates(), t => t.Email == "client-signin@tests.example");
            // A second client of the same login takes the saved token instead of signing in again.
            Assert.Equal(api.Token, new SelsaRixWebService("client-signin@tests.example", null, ApiServer.Url).GetToken());
        }

        [Fact]
        public void ImportedBom_IsFoundBySourceId()
        {
            var api = SignIn("client-import@tests.example");
            var sourceId = Guid.NewGuid().ToString("N");
            var json = "{\"inventorydocument\":[{\"sourceProduct\":\"Tests CAD\",\"sourceId\":\"" + sourceId + "\",\"name\":\"Pump\",\"configurationName\":\"Default\","
                       + "\"items\":[{\"sourceId\":\"p1\",\"name\":\"Shaft\",\"type\":\"Part\",\"quantity\":2,\"properties\":[{\"sourcePropertyId\":\"pn\",\"name\":\"Part Number\",\"value\":\"SH-1\",\"type\":\"string\"}],\"items\":[]}]}]}";

            var imported = api.ImportBOM(json, "bomType=MultiLevelBOM");
            var found = api.GetBOMDocuments("Tests CAD", sourceId);

            Assert.Single(found);
            Assert.Equal(imported[0].Id, found[0].Id);
            Assert.Equal("Pump", api.GetBOMDocument(found[0].Id).Name);
        }

        [Fact]
        public void NextPartNumber_FollowsTheCatalogSetup()
        {
            var api = SignIn("client-pn@tests.example");
            var pattern = new PartNumberPattern { Prefix = "PRT", Separator = "-", SeqStart = "0100", SeqEnd = "0999", SeqStep = "5", Suffix = "A" };
            var catalog = api.CreateCatalogWithPnSetup(Utils.GetPartNumberSetup("Catalog " + Guid.NewGuid().ToString("N"), pattern));

            Assert.Equal("PRT-0100-A", api.GetNextPartNumber(catalog.Value).PartNumber);
            Assert.Equal("PRT-0100-A", api.CreateAndGetNextPartNumber(catalog.Value).PartNumber);
            Assert.Equal("PRT-0105-A", api.CreateAndGetNextPartNumber(catalog.Value).PartNumber);
            Assert.Equal("PRT-0110-A", api.GetNextPartNumber(catalog.Value).PartNumber);
        }

        [Fact]
        public void RefusedToken_RaisesUnauthorized()
        {
            var api = new SelsaRixWebService("client-refused@tests.example", "secret", ApiServer.Url);
            api.SetTokenData("not.a.token", DateTime.Now.AddHours(1), null);

            Assert.Throws<APIUnauthorizedException>(() => api.GetCatalogList());
        }

        [Fact]
        public void SeatCheck_Refuses()
        {
            var api = SignIn("client-seat@tests.example");
            var profile = api.GetUserProfileInfo();

            Assert.False(Utils.IsSeatAvailable(new ConfigurationModelAltium(), profile));
            Assert.False(Utils.IsLegacyLicense(profile));
        }

        [Fact]
        public void TrialCheck_FlagsTheAccountAsTrial()
        {
            // A trial account is refused by every caller (licence-required message).
            Assert.True(Utils.CheckIfTrialAccount(SignIn("client-trial@tests.example")));
        }

        [Fact]
        public void LicenceSession_IsRefused()
        {
            var configuration = new ConfigurationModelAltium();

            Assert.False(Utils.CheckLicenseSession(SignIn("client-session@tests.example"), configuration, message => true));
            Assert.False(configuration.LicenseSessionEnabled);
        }

        /// <summary>A catalog import as the serializer sends it (no source id), of parts named by part number.</summary>
        private static string Catalog(string name, string mergeDocumentId, params string[] parts) =>
            "{\"inventorydocument\":[{\"sourceProduct\":\"Tests CAD\",\"name\":\"" + name + "\"" + (mergeDocumentId == null ? "" : ",\"mergeDocumentId\":\"" + mergeDocumentId + "\"")
            + ",\"items\":[" + string.Join(",", parts.Select(p => "{\"sourceId\":\"" + p + "\",\"name\":\"" + p + "\",\"type\":\"Part\",\"quantity\":1,\"properties\":[],\"items\":[]}")) + "]}]}";

        [Fact]
        public void CatalogImportWithMergeDocumentId_MergesItsItemsIntoThatCatalog()
        {
            var api = SignIn("client-merge@tests.example");
            var name = "Catalog " + Guid.NewGuid().ToString("N");
            var first = api.ImportPartCatalog(Catalog(name, null, "M-1", "M-2"), "bomType=PartCatalog")[0];

            var merged = api.ImportPartCatalog(Catalog("Other " + name, first.Id, "M-2", "M-3"), "bomType=PartCatalog")[0];

            var catalog = api.GetInventoryDocument(first.Id);
            var partNumber = catalog.Columns.Single(c => c.Value.Name == "Part Number").Key;
            Assert.Equal(first.Id, merged.Id);
            Assert.Equal(name, catalog.Name);
            Assert.Equal(new[] { "M-1", "M-2", "M-3" }, catalog.Data.Values.Select(row => row[partNumber]).OrderBy(p => p));
        }

        [Fact]
        public void InventorySearchByAnItemsSourceId_FindsTheCatalogHoldingIt()
        {
            var api = SignIn("client-locate@tests.example");
            var part = Guid.NewGuid().ToString("N");
            var catalog = api.ImportPartCatalog(Catalog("Catalog " + part, null, part), "bomType=PartCatalog")[0];

            Assert.Equal(catalog.Id, Assert.Single(api.GetInventoryDocuments("Tests CAD", part)).Id);
        }
    }
}
