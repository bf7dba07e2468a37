/*
 * Maps a JSON object whose metadata entry holds the smart sync last update time, kept as a raw
 * string rather than a parsed date.
 */
using Newtonsoft.Json;

namespace SelsaRix.ConfigurationStore.Models
{
    public class DocumentContainer
    {
        [JsonProperty("metadata")]
        public DocumentMetadata Metadata { get; set; }
    }

    public class DocumentMetadata
    {
        [JsonProperty("smartSyncLastUpdateTime")]
        public string SmartSyncLastUpdateTime { get; set; }
    }
}
