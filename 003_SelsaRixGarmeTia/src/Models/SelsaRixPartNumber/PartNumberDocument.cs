/*
 * Maps a document that holds a single part number under the key partnumber.
 */
using Newtonsoft.Json;

namespace SelsaRix.GarmeTia.Models.SelsaRixPartNumber
{
    public class PartNumberDocument
    {
        [JsonProperty("partnumber")]
        public string PartNumber { get; set; }
    }
}
