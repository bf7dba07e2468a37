/*
 * Maps the partName, sourceId and type of one entry in a document's geometricalPartNumbers list.
 */
using Newtonsoft.Json;

namespace SelsaRix.GarmeTia.Models.SelsaRixDocument
{
    public class GeometricalPartNumber
    {
        [JsonProperty("partName")]
        public string PartName { get; set; }

        [JsonProperty("sourceId")]
        public string SourceId { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }
}
