/*
 * JSON models shared by the A360 types: Newtonsoft maps each property to the key named in its
 * attribute, and keys missing from a response leave the property at its default.
 */
using Newtonsoft.Json;
using SelsaRix.UploaderStorage.A360.Models.Base;

namespace SelsaRix.UploaderStorage.A360.Models
{
    public class A360Attributes
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("extension")]
        public A360Extension Extension { get; set; }
    }

    /// <summary>
    /// Type holds strings such as folders:autodesk.core:Folder, which A360Api writes into request
    /// bodies and A360Storage compares against when reading hubs.
    /// </summary>
    public class A360Extension
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("schema")]
        public A360Link Schema { get; set; }

        [JsonProperty("data")]
        public object Data { get; set; }
    }

    /// <summary>
    /// Common data for all objects
    /// </summary>
    public class A360Object
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("links")]
        public A360Links Links { get; set; }
    }
}
