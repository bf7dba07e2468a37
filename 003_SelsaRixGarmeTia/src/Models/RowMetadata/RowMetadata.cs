using System.Collections.Generic;

namespace SelsaRix.GarmeTia.Models.RowMetadata
{
    /// <summary>
    /// Integration metadata kept per inventory row (e.g. "partnumber", "sourceid", and a file hash per
    /// reference type). The lower-case names are the JSON keys.
    /// </summary>
    public class IntegrationData
    {
        public Dictionary<string, string> integrationMetadata { get; set; }
    }

    public class Item
    {
        public string partNumber { get; set; }
        public string sourceId { get; set; }
        public Dictionary<string, string> integrationMetadata { get; set; }
    }

    /// <summary>
    /// Body of the row metadata update.
    /// </summary>
    public class Root
    {
        public List<Item> items { get; set; }
    }
}
