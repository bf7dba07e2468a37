/*
 * Describes a child document and source id with a list of parent entries, each pairing a parent
 * document id with its updated part numbers.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SelsaRix.GarmeTia.Models
{
    public class SourceIdUpdateInfo
    {
        [JsonProperty("childDocumentId")]
        public string ChildDocumentId { get; set; }

        [JsonProperty("childSourceId")]
        public string ChildSourceId { get; set; }

        [JsonProperty("parentBomDataList")]
        public List<ParentBomData> ParentBomDataList { get; set; }
    }

    public class ParentBomData
    {
        [JsonProperty("parentDocumentId")]
        public string ParentDocumentId { get; set; }

        /// <summary>
        /// Typed as List&lt;object&gt;, so each element stays whatever Newtonsoft.Json produces for
        /// it, such as a long, a string or a JObject.
        /// </summary>
        [JsonProperty("updatedGeometricalPartNumbers")]
        public List<object> UpdatedGeometricalPartNumbers { get; set; }
    }
}
