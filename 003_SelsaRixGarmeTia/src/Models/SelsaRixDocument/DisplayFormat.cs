/*
 * Holds table display settings: column widths keyed by string, alias names, loosely typed
 * alignment and row height, and a wrap flag.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SelsaRix.GarmeTia.Models.SelsaRixDocument
{
    public class DisplayFormat
    {
        /// <summary>
        /// Widths are long values; a column missing from the map has no width entry.
        /// </summary>
        [JsonProperty("colWidth")]
        public Dictionary<string, long> ColWidth { get; set; }

        /// <summary>
        /// Typed as object, so any JSON value can arrive here.
        /// </summary>
        [JsonProperty("colAlign")]
        public object ColAlign { get; set; }

        [JsonProperty("rowHeight")]
        public object RowHeight { get; set; }

        [JsonProperty("propertyAlias")]
        public Dictionary<string, string> PropertyAlias { get; set; }

        /// <summary>
        /// Reads as false when the key is absent.
        /// </summary>
        [JsonProperty("textWrap")]
        public bool TextWrap { get; set; }
    }
}
