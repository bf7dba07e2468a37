/*
 * Holds a password and a login; Login is serialized under the JSON key username, not login.
 */
using Newtonsoft.Json;

namespace SelsaRix.GarmeTia.Models
{
    public class CredentialsRequest
    {
        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("username")]
        public string Login { get; set; }
    }
}
