/*
 * Maps a JSON object with ssoIdpId, companyDisplayName and identitySystem keys onto three string
 * properties through Newtonsoft.Json attributes.
 */
using Newtonsoft.Json;

namespace SelsaRix.GarmeTia.Models
{
    public class IdentityProvider
    {
        [JsonProperty("ssoIdpId")]
        public string SsoIdpId { get; set; }
        [JsonProperty("companyDisplayName")]
        public string CompanyDisplayName { get; set; }
        [JsonProperty("identitySystem")]
        public string IdentitySystem { get; set; }
    }
}
