/*
 * JSON:API relationship models: A360Relationship wraps one A360RelationshipData type-and-id pair,
 * which A360Api fills in to link folders, items, versions and storage objects in request bodies.
 */
using Newtonsoft.Json;
using SelsaRix.UploaderStorage.A360.Models.Base;

namespace SelsaRix.UploaderStorage.A360.Models.Relationship
{
    public class A360Relationship
    {
        [JsonProperty("data")]
        public A360RelationshipData Data { get; set; }

        [JsonProperty("links")]
        public A360Links Links { get; set; }

        [JsonProperty("meta")]
        public A360Links Meta { get; set; }
    }

    public class A360RelationshipData
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

    }
}
