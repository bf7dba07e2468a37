using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SelsaRix.GarmeTia.Models.Session;
using SelsaRix.UploaderWcfServiceLibrary;
using Xunit;

namespace SelsaRix.Tests.Uploader
{
    /// <summary>
    /// SendData: metadata sessions (a BOM and its catalog; a BOM and a missing source) against the API replacement.
    /// </summary>
    public class MetadataUploaderTests
    {
        private static string Document(string root, string name, string sourceId) =>
            "{\"" + root + "\":[{\"sourceProduct\":\"Tests CAD\",\"sourceId\":\"" + sourceId + "\",\"name\":\"" + name + "\",\"configurationName\":\"Default\","
            + "\"generationParams\":{\"bomType\":\"MultiLevelBOM\"},\"items\":[{\"sourceId\":\"p1\",\"name\":\"Shaft\",\"type\":\"Part\",\"quantity\":2,"
            + "\"properties\":[{\"sourcePropertyId\":\"pn\",\"name\":\"Part Number\",\"value\":\"SH-1\",\"type\":\"string\"}],\"items\":[]}]}]}";

        /// <summary>
        /// The session folder: the locker the Monitor watches, the sources (returned) two folders below it.
        /// </summary>
        private static string Sources(string session, out string locker)
        {
            Assert.NotEqual(0, UploaderHost.Port);
            locker = Path.Combine(session, "locker");
            File.WriteAllText(locker, string.Empty);
            return Directory.CreateDirectory(Path.Combine(session, "export", "pump")).FullName;
        }

        [Fact]
        public void SendData_ImportsBomAndCatalogLinksThemSendsTheCatalogFilesAndMakesItsView()
        {
            var session = UploaderHost.NewFolder();
            var sources = Sources(session, out var locker);
            var sourceId = Guid.NewGuid().ToString("N");
            var bom = Path.Combine(sources, "Pump.json");
            // The catalog's view is made for the catalog named as its file.
            var catalog = Path.Combine(sources, "Pump parts " + sourceId + ".json");
            File.WriteAllText(bom, Document("bomdocument", "Pump", sourceId));
            File.WriteAllText(catalog, Document("inventorydocument", "Pump parts " + sourceId, sourceId));

            var configuration = UploaderHost.Configuration();
            configuration.viewsGeneration = true;
            configuration.viewColumnFilter = "Part Number";
            new UploaderService().SendData(configuration,
                new Dictionary<string, UploadFile[]> { [bom] = new UploadFile[0], [catalog] = new[] { UploaderHost.Thumbnail(session), UploaderHost.Drawing(session) } },
                new Dictionary<string, List<string>> { [bom] = new List<string> { catalog } });

            Assert.True(UploaderHost.WaitFor(() => !File.Exists(locker), 120));
            var data = new UploaderService().GetUploads().data;
            var bomItem = data.Single(item => item.name == bom);
            var catalogItem = data.Single(item => item.name == catalog);
            Assert.Equal(DataType.BOM, bomItem.type);
            Assert.Equal(DataType.Catalog, catalogItem.type);
            Assert.Equal(DataStatus.Completed, bomItem.state);
            Assert.Equal(DataStatus.Completed, catalogItem.state);
            Assert.False(File.Exists(bom) || File.Exists(catalog));
            Assert.Contains(UploaderHost.Get($"v1/api/graph/document/inventories/{bomItem.id}"), node => (string)node["id"] == catalogItem.id);
            Assert.Equal("PDF File in SelsaRixStorage", (string)UploaderHost.Get($"v1/api/inventory/{catalogItem.id}/filerefs")["p1"].Single()["propertyName"]);
            Assert.Contains(UploaderHost.Get($"v1/api/import/bom/{catalogItem.id}/image"), image => (string)image["name"] == "p1.png");
            var view = data.Single(item => item.type == DataType.View);
            Assert.Equal(DataStatus.Completed, view.state);
            Assert.Contains(UploaderHost.Get("v1/api/viewconfigs/list"), node => (string)node["name"] == view.name);
        }

        [Fact]
        public void SendData_AMissingSourceEndsFailedAndTheOthersCompleted()
        {
            var sources = Sources(UploaderHost.NewFolder(), out var locker);
            string bom = Path.Combine(sources, "Pump.json"), missing = Path.Combine(sources, "Gone.json");
            File.WriteAllText(bom, Document("bomdocument", "Pump", Guid.NewGuid().ToString("N")));

            new UploaderService().SendData(UploaderHost.Configuration(),
                new Dictionary<string, UploadFile[]> { [bom] = new UploadFile[0], [missing] = new UploadFile[0] }, null);

            Assert.True(UploaderHost.WaitFor(() => !File.Exists(locker), 120));
            var data = new UploaderService().GetUploads().data;
            Assert.Equal(DataStatus.Completed, data.Single(item => item.name == bom).state);
            Assert.Equal(DataStatus.Failed, data.Single(item => item.name == missing).state);
        }
    }
}
