using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using SelsaRix.UploaderStorage.Models;
using SelsaRix.UploaderWcfServiceLibrary;
using SelsaRix.UploaderWcfServiceLibrary.Models;
using Xunit;

namespace SelsaRix.Tests.Uploader
{
    /// <summary>
    /// The cloud storages (010) in the running uploader: a file sent for a storage, with a cloud configuration
    /// naming it, goes through IStorageHelper.CreateStorage and UploadContext to the storage replacement; the
    /// row keeps its id and link, and the file reference reaches the API replacement.
    /// </summary>
    public class StorageTests
    {
        private static UploadFilesRequest Request(string documentId, EStorageType storage, string storageToken, params UploadFile[] files) => new UploadFilesRequest
        {
            configuration = new UploadConfiguration
            {
                selsaRixUrl = ApiServer.Url, selsaRixLogin = UploaderHost.Login, selsaRixPassword = "secret", bomType = "MultiLevelBOM",
                cloudType = storage.ToString(), storageSettings = storageToken
            },
            requestId = Guid.NewGuid().ToString(), bomDocumentId = documentId, bomDocumentType = "BOMDocument", projectName = "Pump",
            storageType = storage, files = files.ToList()
        };

        /// <summary>
        /// A file of the given size whose content is its own (a new GUID in it).
        /// </summary>
        private static UploadFile File(string folder, string name, int size, string sourceId, string fileType, string parentId = null)
        {
            var path = Path.Combine(folder, name);
            var content = new byte[Math.Max(size, 64)];
            new Random().NextBytes(content);
            Encoding.ASCII.GetBytes(Guid.NewGuid().ToString("N")).CopyTo(content, 0);
            System.IO.File.WriteAllBytes(path, content);
            return new UploadFile { sourceId = sourceId, parentId = parentId, filePath = path, fileType = fileType };
        }

        // The second row of a storage uploads the same file name again: a new version of the stored file.
        [Theory]
        [InlineData(EStorageType.A360, "a360", 1000)]
        [InlineData(EStorageType.A360, "a360", 2000)]
        [InlineData(EStorageType.BoxCom, "box", 1000)]
        [InlineData(EStorageType.BoxCom, "box", 21 * 1024 * 1024)]
        [InlineData(EStorageType.Dropbox, "dropbox", 1000)]
        [InlineData(EStorageType.Dropbox, "dropbox", 9 * 1024 * 1024)]
        [InlineData(EStorageType.GoogleDrive, "google", 1000)]
        [InlineData(EStorageType.GoogleDrive, "google", 2000)]
        [InlineData(EStorageType.OneDrive, "onedrive", 1000)]
        [InlineData(EStorageType.OneDrive, "onedrive", 5 * 1024 * 1024)]
        [InlineData(EStorageType.Onshape, "onshape", 1000)]
        [InlineData(EStorageType.Onshape, "onshape", 2000)]
        [InlineData(EStorageType.OnshapeDemoC, "onshape", 1000)]
        public void CadFile_IsUploadedToTheCloudAndReferenced(EStorageType storage, string service, int size)
        {
            Assert.StartsWith("http", StorageServer.Url);
            Assert.NotEqual(0, UploaderHost.Port);
            // Tokens are sent as the storages send them; A360's carries its scheme.
            var accessToken = storage == EStorageType.A360 ? "Bearer a360-user" : storage + "-user";
            if (storage == EStorageType.A360)
                StorageServer.A360Project("SelsaRix", accessToken);
            var documentId = "doc" + Guid.NewGuid().ToString("N");
            var file = File(UploaderHost.NewFolder(), "p1.step", size, "p1", "CAD");

            Assert.True(new UploaderService().UploadFiles(Request(documentId, storage, StorageServer.CloudToken(storage, accessToken), file)));
            Assert.True(UploaderHost.WaitFor(() => UploaderHost.Status(file.filePath) == EUploadStatus.RefUpdated), "status: " + UploaderHost.Status(file.filePath));

            var row = StorageServer.Row(file.filePath);
            Assert.False(string.IsNullOrEmpty(row.Item1));
            Assert.False(string.IsNullOrEmpty(row.Item2));
            Assert.Contains(StorageServer.Holding(file.filePath), held => (string)held["service"] == service);
            // Links the service hands out lead to the file.
            if (row.Item2.StartsWith(StorageServer.Url))
                using (var web = new WebClient())
                    Assert.Equal(System.IO.File.ReadAllBytes(file.filePath), web.DownloadData(row.Item2));

            var reference = UploaderHost.Get($"v1/api/document/{documentId}/filerefs")["p1"].Single();
            Assert.Equal($"CAD File in {storage}", (string)reference["propertyName"]);
            Assert.Equal(row.Item2, (string)reference["fileLink"]);
        }

        [Fact]
        public void ViewFiles_GoToTheDocumentsBucketAsNewVersionsAndAreTranslatedWithTheirParts()
        {
            Assert.StartsWith("http", StorageServer.Url);
            Assert.NotEqual(0, UploaderHost.Port);
            var documentId = "doc" + Guid.NewGuid().ToString("N");
            var folder = UploaderHost.NewFolder();
            var assembly = File(folder, "a1 view.zip", 2000, "a1", "Autodesk Viewer");
            var part = File(folder, "p1 view.zip", 1000, "p1", "Autodesk Viewer", "a1");
            var storageToken = UploaderHost.Configuration().storageSettings;

            Assert.True(new UploaderService().UploadFiles(Request(documentId, EStorageType.ForgeSelsaRix, storageToken, assembly, part)));
            Assert.True(UploaderHost.WaitFor(() => new[] { assembly, part }.All(f => UploaderHost.Status(f.filePath) == EUploadStatus.RefUpdated)));

            var assemblyRow = StorageServer.Row(assembly.filePath);
            var partRow = StorageServer.Row(part.filePath);
            Assert.Equal($"urn:adsk.objects:os.object:selsarix-{documentId}/a1-v1-a1_view.zip", assemblyRow.Item1);
            Assert.Contains(StorageServer.Holding(assembly.filePath), held => (string)held["id"] == assemblyRow.Item1);
            // The link is the model URN; the assembly was translated with its part.
            Assert.Equal(Convert.ToBase64String(Encoding.UTF8.GetBytes(assemblyRow.Item1)).TrimEnd('=').Replace('+', '-').Replace('/', '_'), assemblyRow.Item2);
            Assert.Equal(partRow.Item2, (string)UploaderHost.Get($"v1/api/forge/translation/{assemblyRow.Item2}")["references"].Single());
            Assert.Empty(UploaderHost.Get($"v1/api/forge/translation/{partRow.Item2}")["references"]);
            var reference = UploaderHost.Get($"v1/api/document/{documentId}/filerefs")["a1"].Single();
            Assert.Equal("Autodesk Viewer File", (string)reference["propertyName"]);
            Assert.Equal(assemblyRow.Item2, (string)reference["fileLink"]);

            // The assembly's next view is its next version; the first stays.
            var next = File(UploaderHost.NewFolder(), "a1 view.zip", 2000, "a1", "Autodesk Viewer");
            Assert.True(new UploaderService().UploadFiles(Request(documentId, EStorageType.ForgeSelsaRix, storageToken, next)));
            Assert.True(UploaderHost.WaitFor(() => UploaderHost.Status(next.filePath) == EUploadStatus.RefUpdated));
            Assert.Equal($"urn:adsk.objects:os.object:selsarix-{documentId}/a1-v2-a1_view.zip", StorageServer.Row(next.filePath).Item1);
            Assert.NotEmpty(StorageServer.Holding(assembly.filePath));
        }

        [Fact]
        public void RefusedToken_LeavesTheFileInAuthorizationErrorWithoutReference()
        {
            Assert.StartsWith("http", StorageServer.Url);
            Assert.NotEqual(0, UploaderHost.Port);
            var documentId = "doc" + Guid.NewGuid().ToString("N");
            var file = File(UploaderHost.NewFolder(), "p1.step", 1000, "p1", "CAD");

            Assert.True(new UploaderService().UploadFiles(Request(documentId, EStorageType.BoxCom, StorageServer.CloudToken(EStorageType.BoxCom, ""), file)));
            Assert.True(UploaderHost.WaitFor(() => UploaderHost.Status(file.filePath) == EUploadStatus.AuthorizationError), "status: " + UploaderHost.Status(file.filePath));
            Assert.Empty(StorageServer.Holding(file.filePath));
            Assert.Null(UploaderHost.Get($"v1/api/document/{documentId}/filerefs")["p1"]);
        }
    }
}
