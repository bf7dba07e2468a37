/*
 * Maps a part-number pattern of prefix, separator, sequence bounds and step, and suffix. The
 * sequence values are strings, not numbers, so any arithmetic on them needs parsing first, and a
 * missing key leaves null.
 */
using Newtonsoft.Json;

namespace SelsaRix.GarmeTia.Models.PartNumberDocument
{
    public class PartNumberPattern
    {
        [JsonProperty("prefix")]
        public string Prefix { get; set; }

        [JsonProperty("separator")]
        public string Separator { get; set; }

        /// <summary>
        /// The JSON key names are given explicitly, so renaming the C# properties does not change
        /// the mapping.
        /// </summary>
        [JsonProperty("seqEnd")] 
        public string SeqEnd { get; set; }

        [JsonProperty("seqStart")] 
        public string SeqStart { get; set; }

        [JsonProperty("seqStep")] 
        public string SeqStep { get; set; }

        [JsonProperty("suffix")]
        public string Suffix { get; set; }
    }
}
