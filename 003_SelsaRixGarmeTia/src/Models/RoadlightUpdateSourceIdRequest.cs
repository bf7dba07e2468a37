using Newtonsoft.Json;

namespace SelsaRix.GarmeTia.Models
{
    /// <summary>
    /// Body of the document source id update: the new source id and configuration name.
    /// </summary>
    public class RoadlightUpdateSourceIdRequest
    {
        public RoadlightUpdateSourceIdRequest(string newSourceId, string newCfgName)
        {
            SourceId = newSourceId;
            ConfigurationName = newCfgName;
        }

        [JsonProperty("sourceId")]
        public string SourceId { get; set; }

        [JsonProperty("configurationName")]
        public string ConfigurationName { get; set; }
    }
}
