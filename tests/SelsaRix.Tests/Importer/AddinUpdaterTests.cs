using System;
using System.IO;
using System.Threading;
using SelsaRix.Importer;
using SelsaRix.Importer.Model;
using Xunit;

namespace SelsaRix.Tests.Importer
{
    /// <summary>
    /// Runs its own API replacement, which offers version 99.1 of the add-in with a package file.
    /// </summary>
    public class AddinUpdaterTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "selsarix-updater-" + Guid.NewGuid().ToString("N"));
        private readonly byte[] package = { 0xD0, 0xCF, 0x11, 0xE0, 1, 2, 3, 4 };
        private readonly ApiReplacement server;
        private readonly string url;

        public AddinUpdaterTests()
        {
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "package.msi"), package);

            server = new ApiReplacement("--plugin-version", "99.1.0.0", "--plugin-file", Path.Combine(folder, "package.msi"));
            url = server.Url;
        }

        public void Dispose()
        {
            server.Dispose();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void OnlyAHigherVersionIsAnUpdate()
        {
            var updater = new AddinUpdater(url, "Siemens_NX", null, "_SelsaRixExtractor_AddIn.msi", null, false, false);

            Assert.True(updater.AddinHasUpdates(new Version(4, 2, 0, 0)));
            Assert.Equal(AddinUpdateStateType.HasUpdates, updater.State);
            Assert.False(updater.AddinHasUpdates(new Version(99, 1, 0, 0)));
            Assert.False(new AddinUpdater("http://127.0.0.1:1/", "Siemens_NX", null, ".msi").AddinHasUpdates(new Version(1, 0)));
        }

        [Fact]
        public void NewVersionIsDownloadedToTheFolderAndReported()
        {
            var updater = new AddinUpdater(url, "AutoCADElectrical", null, "_SelsaRixExtractor_AddIn.msi");
            var downloads = Path.Combine(folder, "downloads");
            bool? result = null;
            string path = null;
            updater.OnDownloadComplete += (ok, file) => { result = ok; path = file; };

            Assert.True(updater.AddinHasUpdates(new Version(1, 0)));
            Assert.True(updater.DownloadNewVersion(downloads, "AutoCADElectrical"));

            Assert.True(result);
            Assert.Equal(Path.Combine(downloads, "AutoCADElectrical_SelsaRixExtractor_AddIn.msi"), path);
            Assert.Equal(package, File.ReadAllBytes(path));
        }
    }
}
