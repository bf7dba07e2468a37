using System;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.GarmeTia;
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
                       + "\"items\":[{\"sourceId\":\"p1\",\"name\":\"Shaft\",\"type\":\"Part\",\"quantity\":2,\"properties\":[{\"sourcePropertyId\":\"pn\",\"name\":\"Part Number\",\"value\":\"SH&1#A\",\"type\":\"string\"}],\"items\":[]}]}]}";

            var imported = api.ImportBOM(json, "bomType=MultiLevelBOM");
            var found = api.GetBOMDocuments("Tests CAD", sourceId);

            Assert.Single(found);
            Assert.Equal(imported[0].Id, found[0].Id);
            Assert.Equal("Pump", api.GetBOMDocument(found[0].Id).Name);
            // Reserved characters in a part number stay inside the query parameter.
            Assert.Equal(found[0].Id, api.GetRowDataByPartNumber(found[0].Id, "SH&1#A").items.docId);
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
    }
}
