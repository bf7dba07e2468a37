/*
 * Maps a response that carries a single link string.
 */
using Newtonsoft.Json;

namespace SelsaRix.GarmeTia.Models.Token
{
    public class SsoAuthorizationResponse
    {
        [JsonProperty("link")]
        public string Link { get; set; }
    }
}
