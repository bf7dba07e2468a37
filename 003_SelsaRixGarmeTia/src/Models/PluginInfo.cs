/*
 * Holds an identifier, source product, version, download link and change log read from JSON;
 * Version is kept as a raw string with no parsing.
 */
using Newtonsoft.Json;

namespace SelsaRix.GarmeTia.Models
{
    public class PluginInfo
    {
        /// <summary>
        /// Bound to the _id key rather than id.
        /// </summary>
        [JsonProperty("_id")]
        public string Id { get; set; }
        [JsonProperty("sourceProduct")]
        public string SourceProduct { get; set; }
        [JsonProperty("version")]
        public string Version { get; set; }
        [JsonProperty("downloadLink")]
        public string DownloadLink { get; set; }
        [JsonProperty("changeLog")]
        public string ChangeLog { get; set; }
    }
}
