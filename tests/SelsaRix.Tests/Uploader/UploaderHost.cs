using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using SelsaRix.GarmeTia;
using SelsaRix.UploaderStorage.Models;
using SelsaRix.UploaderWcfServiceLibrary;
using DBManager = SelsaRix.UploaderWcfServiceLibrary.Db.DBManager;
using SelsaRix.UploaderWcfServiceLibrary.Models;

namespace SelsaRix.Tests.Uploader
{
    /// <summary>
    /// The background uploader service (011) started in the test process as its start program does
    /// under Mono (queue, worker, REST route), on a database of its own; and what the tests send it.
    /// </summary>
    internal static class UploaderHost
    {
        public const string Login = "uploader@tests.example";
        private static readonly object locker = new object();
        private static int port;

        /// <summary>
        /// Runs when the test assembly loads, before any test makes the service open its database.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void UseOwnDatabase() => DBManager.BasePath = Path.Combine(NewFolder(), "SelsaRix");

        /// <summary>
        /// The REST port, read from the service's registry key as the client reads it.
        /// </summary>
        public static int Port
        {
            get
            {
                lock (locker)
                {
                    if (port != 0) return port;
                    // What the installer leaves: the machine-wide data folder and the service key with its port.
                    Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SelsaRix"));
                    using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                    using (var key = hklm.CreateSubKey(@"SOFTWARE\SelsaRix\SelsaRixWindowsService"))
                        key.SetValue("SelsaRix_Port", FreePort());
                    UploaderService.Init();
                    RestApiUploaderService.Init();
                    return port = SelsaRix.GarmeTia.Utils.TryReadPortFromRegistry();
                }
            }
        }

        public static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "selsarix-uploader-" + Guid.NewGuid().ToString("N"))).FullName;

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var free = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return free;
        }

        /// <summary>
        /// The user's settings: SelsaRix storage as the cloud, its storage token Base64 JSON.
        /// </summary>
        public static UploadConfiguration Configuration() => new UploadConfiguration
        {
            selsaRixUrl = ApiServer.Url, selsaRixLogin = Login, selsaRixPassword = "secret", bomType = "MultiLevelBOM",
            cloudType = "SelsaRixStorage", storageSettings = "{\"storage_type\":45}".Base64Encode()
        };

        /// <summary>
        /// A request of a thumbnail and a drawing of part "p1" of the given document.
        /// </summary>
        public static UploadFilesRequest Request(string documentId, string folder) => new UploadFilesRequest
        {
            configuration = Configuration(), requestId = Guid.NewGuid().ToString(), bomDocumentId = documentId, bomDocumentType = "BOMDocument",
            projectName = "Pump", storageType = EStorageType.SelsaRixStorage,
            files = new List<UploadFile> { Thumbnail(folder), Drawing(folder) }
        };

        public static UploadFile Thumbnail(string folder)
        {
            var path = Path.Combine(folder, "p1.png");
            using (var bitmap = new Bitmap(64, 40))
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                graphics.FillRectangle(Brushes.SteelBlue, 10, 8, 30, 20);
                bitmap.Save(path, ImageFormat.Png);
            }

            return new UploadFile { sourceId = "p1", filePath = path, fileType = "Thumbnail" };
        }

        public static UploadFile Drawing(string folder)
        {
            var path = Path.Combine(folder, "p1 drawing.pdf");
            File.WriteAllText(path, "%PDF-1.4 drawing of p1 " + Guid.NewGuid());
            return new UploadFile { sourceId = "p1", filePath = path, fileType = "PDF" };
        }

        public static EUploadStatus? Status(string filePath) =>
            new UploaderService().GetUploads().files.LastOrDefault(file => file.name == filePath)?.status;

        public static long QueuedRows(string requestId)
        {
            using (var connection = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = Path.Combine(DBManager.BasePath, "uploader.db") }.ConnectionString))
            using (var command = new SQLiteCommand("SELECT COUNT(*) FROM UploadFiles WHERE RequestId = @id", connection))
            {
                connection.Open();
                command.Parameters.AddWithValue("@id", requestId);
                return (long)command.ExecuteScalar();
            }
        }

        /// <summary>
        /// GET of the API replacement as the test user.
        /// </summary>
        public static JToken Get(string path)
        {
            var token = new SelsaRixWebService(Login, "secret", ApiServer.Url).GetToken(true);
            using (var web = new WebClient())
                return JToken.Parse(web.DownloadString(ApiServer.Url.TrimEnd('/') + "/" + path + "?token=" + token));
        }

        public static bool WaitFor(Func<bool> condition, int seconds = 90)
        {
            for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(500))
                if (condition()) return true;
            return condition();
        }
    }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
