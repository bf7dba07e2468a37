using System;
using System.IO;
using SelsaRix.ConfigurationStore;
using SelsaRix.ConfigurationStore.Models;
using Xunit;

namespace SelsaRix.Tests.AddIns.AutoCAD
{
    /// <summary>
    /// The UPDATE command as the host runs it, against its own API replacement that offers version
    /// 99.1 of the add-in with a package file.
    /// </summary>
    [Collection("AutoCAD host")]
    public class UpdateCommandTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "selsarix-acad-update-" + Guid.NewGuid().ToString("N"));
        private readonly byte[] package = { 0xD0, 0xCF, 0x11, 0xE0, 4, 0, 0, 4 };
        private readonly ConfigurationStore<ConfigurationModelAutoCADElectrical> store = new ConfigurationStore<ConfigurationModelAutoCADElectrical>();
        private readonly string savedConfiguration;
        private readonly ApiReplacement server;
        private readonly ElectricalProject project = new ElectricalProject();

        public UpdateCommandTests()
        {
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "package.msi"), package);

            server = new ApiReplacement("--plugin-version", "99.1.0.0", "--plugin-file", Path.Combine(folder, "package.msi"));

            // The command reads the API address from the add-in's stored configuration.
            savedConfiguration = File.Exists(store.ConfigurationFullFilePath) ? File.ReadAllText(store.ConfigurationFullFilePath) : null;
            store.GetConfiguration().UrlApi = server.Url;
            store.SaveConfiguration();
        }

        public void Dispose()
        {
            server.Dispose();
            File.Delete(Path.Combine(store.ConfigurationFolder, "AutoCADElectrical_SelsaRixExtractor_AddIn.msi"));
            if (savedConfiguration != null)
                File.WriteAllText(store.ConfigurationFullFilePath, savedConfiguration);
            else
                File.Delete(store.ConfigurationFullFilePath);
            Directory.Delete(folder, true);
            project.Dispose();
        }

        [Fact]
        public void UpdateDownloadsTheOfferedInstallerNextToTheConfiguration()
        {
            project.Document.SendStringToExecute("UPDATE ", true, false, false);

            Assert.Equal(package, File.ReadAllBytes(Path.Combine(store.ConfigurationFolder, "AutoCADElectrical_SelsaRixExtractor_AddIn.msi")));
        }
    }
}
