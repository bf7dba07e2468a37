using System;

namespace SelsaRix.UploaderStorage.Models
{
    /// <summary>
    /// The one place that reads where the cloud storage web APIs are. With the environment variable
    /// SELSARIX_STORAGE_URL set (e.g. "http://127.0.0.1:5000/"), each storage URL is sent to that server
    /// under a first path segment named after the storage's host:
    /// "https://api.box.com/2.0" becomes "http://127.0.0.1:5000/api.box.com/2.0". Unset, URLs stay as written.
    /// </summary>
    public static class StorageUrl
    {
        public const string Variable = "SELSARIX_STORAGE_URL";

        public static string Of(string url)
        {
            string server = Environment.GetEnvironmentVariable(Variable);
            if (string.IsNullOrEmpty(server))
            {
                return url;
            }

            var uri = new Uri(url);
            return server.TrimEnd('/') + "/" + uri.Host + uri.AbsolutePath.TrimEnd('/');
        }
    }
}
