/*
 * JSON model of a hub as returned by GetHubs; A360Storage reads Id to list projects and
 * Attributes.Extension.Type to pick out the personal hub.
 */
using Newtonsoft.Json;
using SelsaRix.UploaderStorage.A360.Models.Base;

namespace SelsaRix.UploaderStorage.A360.Models.Hub
{
    /// <summary>
    /// https://forge.autodesk.com/en/docs/data/v2/reference/http/hubs-GET/
    /// </summary>
    public class A360Hub : A360Object
    {
        [JsonProperty("attributes")]
        public A360Attributes Attributes { get; set; }

        [JsonProperty("relationships")]
        public A360HubRelationships Relationships { get; set; }
    }

    /// <summary>
    /// Hub relationships
    /// </summary>
    public class A360HubRelationships
    {
        /// <summary>
        /// Typed as links to the hub's projects, not as relationship data with ids.
        /// </summary>
        [JsonProperty("projects")]
        public A360Links Projects { get; set; }
    }
}
