/*
 * Maps a reference that pairs a display text with a uri string.
 */
using Newtonsoft.Json;

namespace SelsaRix.GarmeTia.Models.SelsaRixDocument
{
    public class ObjectReference
    {
        [JsonProperty("displayValue")]
        public string DisplayValue { get; set; }

        [JsonProperty("uri")]
        public string Uri { get; set; }
    }
}
