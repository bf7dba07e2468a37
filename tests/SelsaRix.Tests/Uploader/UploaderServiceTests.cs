using System;
using System.Diagnostics;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using SelsaRix.GarmeTia;
using SelsaRix.UploaderStorage.Models;
using SelsaRix.UploaderWcfServiceLibrary;
using UploaderDbContext = SelsaRix.UploaderWcfServiceLibrary.Db.UploaderDbContext;
using SelsaRix.UploaderWcfServiceLibrary.Models;
using Xunit;

namespace SelsaRix.Tests.Uploader
{
    /// <summary>
    /// The background uploader: REST route, SQLite queue, worker and the default storages (SelsaRix
    /// thumbnails and SelsaRix storage) against the API replacement.
    /// </summary>
    public class UploaderServiceTests
    {
        [Fact]
        public void PostedFiles_AreQueuedUploadedAndReferenced()
        {
            var documentId = "doc" + Guid.NewGuid().ToString("N");
            var request = UploaderHost.Request(documentId, UploaderHost.NewFolder());
            string thumbnail = request.files[0].filePath, drawing = request.files[1].filePath;

            // The client's REST fallback, on the port the service keeps in its registry key.
            Assert.True(new SelsaRixWebService(UploaderHost.Login, "secret", ApiServer.Url).UploadFiles(request, UploaderHost.Port.ToString()));
            Assert.Equal(2, UploaderHost.QueuedRows(request.requestId));
            Assert.True(UploaderHost.WaitFor(() => UploaderHost.Status(drawing) == EUploadStatus.RefUpdated));
            Assert.Equal(EUploadStatus.Uploaded, UploaderHost.Status(thumbnail));

            Assert.Contains(UploaderHost.Get($"v1/api/import/bom/{documentId}/image"), image => (string)image["name"] == "p1.png");
            var reference = UploaderHost.Get($"v1/api/document/{documentId}/filerefs")["p1"].Single();
            Assert.Equal("PDF File in SelsaRixStorage", (string)reference["propertyName"]);
            using (var sha = SHA256.Create())
                Assert.Equal(string.Concat(sha.ComputeHash(File.ReadAllBytes(drawing)).Select(b => b.ToString("x2"))), (string)reference["fileChecksum"]);
            Assert.EndsWith($"/v2/api/files/cloud/{documentId}-p1%20drawing.pdf", (string)reference["fileLink"]);
        }

        [Fact]
        public void SwitchedOff_TheWorkerLeavesFilesQueuedUntilSwitchedOn()
        {
            var service = new UploaderService();
            var request = UploaderHost.Request("doc" + Guid.NewGuid().ToString("N"), UploaderHost.NewFolder());
            Assert.NotEqual(0, UploaderHost.Port);
            service.SetActiveState(false);
            try
            {
                Assert.True(service.UploadFiles(request));
                Thread.Sleep(3000);
                Assert.False(service.GetUploads().activeStatus);
                Assert.All(request.files, file => Assert.Equal(EUploadStatus.New, UploaderHost.Status(file.filePath)));
            }
            finally
            {
                service.SetActiveState(true);
            }

            Assert.True(UploaderHost.WaitFor(() => UploaderHost.Status(request.files[1].filePath) == EUploadStatus.RefUpdated));
        }

        [Fact]
        public void Restart_UploadsTheQueueLeftInTheDatabase()
        {
            // A stopped service's queue: rows still New in the uploader.db of the service's ApplicationData.
            var home = UploaderHost.NewFolder();
            var documentId = "doc" + Guid.NewGuid().ToString("N");
            var request = UploaderHost.Request(documentId, UploaderHost.NewFolder());
            var dataSource = Path.Combine(Directory.CreateDirectory(Path.Combine(home, "SelsaRix")).FullName, "uploader.db");
            using (var db = new UploaderDbContext(new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = dataSource }.ConnectionString), true))
            {
                db.UploadFiles.AddRange(request.files.Select(file => new SelsaRix.UploaderWcfServiceLibrary.Db.UploadFile
                {
                    Storage = file.fileType == "Thumbnail" ? EStorageType.SelsaRix : EStorageType.SelsaRixStorage, Status = EUploadStatus.New,
                    BomDocumentId = documentId, BomDocumentType = request.bomDocumentType, ProjectName = request.projectName, RequestId = request.requestId,
                    SourceId = file.sourceId, FilePath = file.filePath, FileType = file.fileType, DateAdded = DateTime.Now,
                    Configuration = new SelsaRix.UploaderWcfServiceLibrary.Db.UploadConfiguration { SelsaRixUrl = ApiServer.Url, SelsaRixLogin = UploaderHost.Login, SelsaRixPassword = "secret", StorageToken = request.configuration.storageSettings }
                }));
                db.SaveChanges();
            }

            var start = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SelsaRixBackgroundUploader.exe")) { UseShellExecute = false };
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = home;
            using (var process = Process.Start(start))
            {
                try
                {
                    Assert.True(UploaderHost.WaitFor(() => UploaderHost.Get($"v1/api/document/{documentId}/filerefs")["p1"] != null));
                    Assert.Contains(UploaderHost.Get($"v1/api/import/bom/{documentId}/image"), image => (string)image["name"] == "p1.png");
                }
                finally
                {
                    process.Kill();
                    process.WaitForExit();
                }
            }
        }
    }
}
