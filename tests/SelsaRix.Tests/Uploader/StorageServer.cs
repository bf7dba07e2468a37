using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Data.SQLite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SelsaRix.UploaderStorage.Models;
using DBManager = SelsaRix.UploaderWcfServiceLibrary.Db.DBManager;

namespace SelsaRix.Tests.Uploader
{
    /// <summary>
    /// Where the tests find the cloud storage replacement (stubs/StorageServer): the URL in SELSARIX_STORAGE_URL,
    /// set by tests/run after it starts `mono stubs/StorageServer/bin/Debug/net48/StorageServer.exe &lt;port&gt;`;
    /// the storages read the same variable. And what the storage tests read back.
    /// </summary>
    internal static class StorageServer
    {
        public static string Url
        {
            get
            {
                var url = Environment.GetEnvironmentVariable(StorageUrl.Variable);
                if (string.IsNullOrEmpty(url))
                    throw new InvalidOperationException("SELSARIX_STORAGE_URL is not set. Start `mono stubs/StorageServer/bin/Debug/net48/StorageServer.exe <port>` and set SELSARIX_STORAGE_URL to the URL it prints.");
                return url.TrimEnd('/') + "/";
            }
        }

        /// <summary>
        /// The storage token of a request: Base64 JSON of the cloud configuration naming the storage.
        /// </summary>
        public static string CloudToken(EStorageType storage, string accessToken) =>
            SelsaRix.GarmeTia.Utils.Base64Encode(JsonConvert.SerializeObject(new CloudConfiguration { access_token = accessToken, storage_type = storage }));

        /// <summary>
        /// The files and OSS objects the replacement holds with this content.
        /// </summary>
        public static JArray Holding(string path)
        {
            string sha1;
            using (var sha = SHA1.Create())
                sha1 = string.Concat(sha.ComputeHash(File.ReadAllBytes(path)).Select(b => b.ToString("x2")));
            using (var web = new WebClient())
                return JArray.Parse(web.DownloadString(Url + "files?sha1=" + sha1));
        }

        /// <summary>
        /// StorageId and StorageLink of the file's last row in the uploader's database.
        /// </summary>
        public static Tuple<string, string> Row(string filePath)
        {
            using (var connection = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = Path.Combine(DBManager.BasePath, "uploader.db") }.ConnectionString))
            using (var command = new SQLiteCommand("SELECT StorageId, StorageLink FROM UploadFiles WHERE FilePath = @path ORDER BY Id DESC LIMIT 1", connection))
            {
                connection.Open();
                command.Parameters.AddWithValue("@path", filePath);
                using (var reader = command.ExecuteReader())
                    return reader.Read() ? Tuple.Create(reader[0] as string, reader[1] as string) : null;
            }
        }

        /// <summary>
        /// The A360 project the storage looks for, made in the personal hub as the user makes it (once).
        /// </summary>
        public static void A360Project(string name, string token)
        {
            var forge = Url + "developer.api.autodesk.com/project/v1/hubs";
            using (var web = new WebClient())
            {
                web.Headers[HttpRequestHeader.Authorization] = token;
                var hubId = (string)JObject.Parse(web.DownloadString(forge))["data"][0]["id"];
                if (JObject.Parse(web.DownloadString(forge + "/" + hubId + "/projects?filter[attributes.name]=" + name))["data"].Any())
                    return;
                web.Headers[HttpRequestHeader.Authorization] = token;
                web.UploadString(forge + "/" + hubId + "/projects", JsonConvert.SerializeObject(new { data = new { attributes = new { name } } }));
            }
        }
    }
}
