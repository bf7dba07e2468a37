/*
 * Maps a teammate: id, email, names, three role flags and string-valued permission and status. The
 * flags read as false when absent, and the permission here is a string, unlike the int Permission
 * on GraphNode.
 */
using Newtonsoft.Json;

namespace SelsaRix.GarmeTia.Models.User
{
    public class Teammate
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("email")]
        public string Email { get; set; }
        [JsonProperty("firstName")]
        public string FirstName { get; set; }
        [JsonProperty("lastName")]
        public string LastName { get; set; }
        [JsonProperty("isTeamOwner")]
        public bool IsTeamOwner { get; set; }
        [JsonProperty("isTeamAdmin")]
        public bool IsTeamAdmin { get; set; }
        [JsonProperty("isCompanyAdmin")]
        public bool IsCompanyAdmin { get; set; }
        [JsonProperty("permission")]
        public string Permission { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
    }
}
