using System.IO;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Xunit;
using WcfClient = SelsaRix.Importer.UploaderServiceReference;
using WcfService = SelsaRix.UploaderWcfServiceLibrary;

namespace SelsaRix.Tests.Importer
{
    /// <summary>
    /// The importer's uploader client must send what the background uploader (011) reads: over WCF
    /// (data contracts) and over its REST route (JSON).
    /// </summary>
    public class UploaderContractTests
    {
        private static WcfClient.UploadFilesRequest Request() => new WcfClient.UploadFilesRequest
        {
            configuration = new WcfClient.UploadConfiguration { selsaRixUrl = "http://127.0.0.1:1/", selsaRixLogin = "a@b.example", selsaRixPassword = "pw", storageSettings = "e30=" },
            requestId = "r-1", bomDocumentId = "doc-1", bomDocumentType = "ItemsDocument", projectName = "Items",
            storageType = (WcfClient.EStorageType)ConfigurationStore.Enums.ECloudType.GoogleDrive,
            files = new[] { new WcfClient.UploadFile { sourceId = "src-Bolt", parentId = "src-Top", partNumber = "PN-Bolt", filePath = "/tmp/bolt.png", fileType = "Thumbnail", delete = true } }
        };

        private static void AssertReadByService(WcfService.UploadFilesRequest received)
        {
            Assert.Equal("doc-1", received.bomDocumentId);
            Assert.Equal("pw", received.configuration.selsaRixPassword);
            Assert.Equal(UploaderStorage.Models.EStorageType.GoogleDrive, received.storageType);
            var file = Assert.Single(received.files);
            Assert.Equal("src-Top", file.parentId);
            Assert.Equal("Thumbnail", file.fileType);
            Assert.True(file.delete);
        }

        [Fact]
        public void WcfRequestIsReadByTheService()
        {
            var stream = new MemoryStream();
            new DataContractSerializer(typeof(WcfClient.UploadFilesRequest)).WriteObject(stream, Request());
            stream.Position = 0;

            AssertReadByService((WcfService.UploadFilesRequest)new DataContractSerializer(typeof(WcfService.UploadFilesRequest)).ReadObject(stream));
        }

        [Fact]
        public void RestRequestIsReadByTheService()
        {
            AssertReadByService(JsonConvert.DeserializeObject<WcfService.UploadFilesRequest>(JsonConvert.SerializeObject(Request())));
        }
    }
}
