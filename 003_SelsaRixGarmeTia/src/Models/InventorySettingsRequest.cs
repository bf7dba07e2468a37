using Newtonsoft.Json;

namespace SelsaRix.GarmeTia.Models
{
    /// <summary>
    /// Body of the catalog search by settings: selects catalogs by their automatic part-number setting.
    /// </summary>
    public class InventorySettingsRequest
    {
        public InventorySettingsRequest(bool autoPartNumbers)
        {
            AutoPartNumbers = autoPartNumbers;
        }

        [JsonProperty("autoPartNumbers")]
        public bool AutoPartNumbers { get; set; }
    }
}
