/*
 * Carries used and total storage as decimals plus team and user name; the lowercase keys
 * storagesizeused and storagesize differ from the property casing.
 */
using Newtonsoft.Json;

namespace SelsaRix.GarmeTia.Models
{
    public class StorageSizeToken
    {
        [JsonProperty("storagesizeused")]
        public decimal StorageSizeUsed { get; set; }

        [JsonProperty("storagesize")]
        public decimal StorageSize { get; set; }

        [JsonProperty("team")]
        public string Team { get; set; }

        [JsonProperty("username")]
        public string UserName { get; set; }

    }
}
