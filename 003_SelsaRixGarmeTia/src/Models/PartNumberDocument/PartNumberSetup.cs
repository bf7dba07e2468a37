/*
 * Maps a named part-number setup that combines two boolean switches with a PartNumberPattern.
 */
using Newtonsoft.Json;

namespace SelsaRix.GarmeTia.Models.PartNumberDocument
{
    public class PartNumberSetup
    {
        /// <summary>
        /// Both booleans read as false when their keys are absent.
        /// </summary>
        [JsonProperty("autoPartNumbers")]
        public bool AutoPartNumbers { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Stays null when the key is absent, so check before reading its fields.
        /// </summary>
        [JsonProperty("partNumberPattern")]
        public PartNumberPattern PartNumberPattern { get; set; }

        [JsonProperty("uniquePartNumbers")]
        public bool UniquePartNumbers { get; set; }
    }
}
