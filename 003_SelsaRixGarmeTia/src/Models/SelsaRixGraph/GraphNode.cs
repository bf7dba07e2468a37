/*
 * Maps one graph node: a numeric nodeId plus string ids and descriptive fields. It also carries
 * permission as both a string and an int, a long modified value, and two booleans that read as
 * false when absent.
 */
using Newtonsoft.Json;

namespace SelsaRix.GarmeTia.Models.SelsaRixGraph
{
    public class GraphNode
    {
        /// <summary>
        /// NodeId is a long while Id is a string, so the two are separate identifiers and not
        /// conversions of each other.
        /// </summary>
        [JsonProperty("nodeId")]
        public long NodeId { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("customObjectId")]
        public string CustomObjectId { get; set; }

        [JsonProperty("itemsId")]
        public string ItemsId { get; set; }

        [JsonProperty("bomId")]
        public string BomId { get; set; }

        [JsonProperty("bomPartNumber")]
        public string BomPartNumber { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("nameuri")]
        public string NameUri { get; set; }

        [JsonProperty("user")]
        public string User { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// PermissionString and Permission are mapped independently, and nothing here keeps them
        /// consistent.
        /// </summary>
        [JsonProperty("permissionString")]
        public string PermissionString { get; set; }

        [JsonProperty("permission")]
        public int Permission { get; set; }

        [JsonProperty("modifiedBy")]
        public string ModifiedBy { get; set; }

        /// <summary>
        /// A long, not a date type, so any conversion is up to the reader; a missing key gives 0.
        /// </summary>
        [JsonProperty("modified")]
        public long Modified { get; set; }

        [JsonProperty("productionBatch")]
        public bool ProductionBatch { get; set; }

        [JsonProperty("released")]
        public bool Released { get; set; }

        [JsonProperty("designDocumentType")]
        public string DesignDocumentType { get; set; }
    }
}
