using Newtonsoft.Json;

namespace SelsaRix.GarmeTia.Models.Property
{
    /// <summary>
    /// A team property definition; DataType "T" is text.
    /// </summary>
    public class SelsaRixProperty
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("datatype")]
        public string DataType { get; set; }
    }

    /// <summary>
    /// A property of a property table; read as a whole, no member is used by the callers.
    /// </summary>
    public class Property
    {
    }

    /// <summary>
    /// A property table; read as a whole, no member is used by the callers.
    /// </summary>
    public class PropertyTable
    {
    }
}
