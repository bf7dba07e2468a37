/*
 * Maps a sourceId and type pair; unlike GeometricalPartNumber it has no partName.
 */
using Newtonsoft.Json;

namespace SelsaRix.GarmeTia.Models.SelsaRixDocument
{
    public class GeometricalPartNumbers
    {
        [JsonProperty("sourceId")]
        public string SourceId { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }
}
