/*
 * Maps a column definition to the keys name, propRef, datatype and sourcePropertyId.
 */
using Newtonsoft.Json;

namespace SelsaRix.GarmeTia.Models.SelsaRixDocument
{
    public class Column
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("propRef")]
        public string PropRef { get; set; }

        [JsonProperty("datatype")]
        public string DataType { get; set; }

        [JsonProperty("sourcePropertyId")]
        public string SourcePropertyId { get; set; }
    }
}
