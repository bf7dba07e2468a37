/*
 * Maps generation options for a document. The three nullable booleans tell a missing or null key
 * (null) apart from an explicit false. The last four members are object, so they accept any JSON
 * value.
 */
using Newtonsoft.Json;

namespace SelsaRix.GarmeTia.Models.SelsaRixDocument
{
    public class GenerationParams
    {
        [JsonProperty("partsOnly")]
        public bool? PartsOnly { get; set; }

        [JsonProperty("combineByName")]
        public bool? CombineByName { get; set; }

        [JsonProperty("geometricalData")]
        public bool? GeometricalData { get; set; }

        /// <summary>
        /// Its type, GenerationParamsBOMType, decides which values parse.
        /// </summary>
        [JsonProperty("bomType")]
        public GenerationParamsBOMType BomType { get; set; }

        /// <summary>
        /// These keys match the SolidWorks PDM GenerationParams fields, but here they are typed
        /// object rather than string.
        /// </summary>
        [JsonProperty("bomLayout")]
        public object BomLayout { get; set; }

        [JsonProperty("vaultId")]
        public object VaultId { get; set; }

        [JsonProperty("fileId")]
        public object FileId { get; set; }

        [JsonProperty("fileVersion")]
        public object FileVersion { get; set; }
    }
}
