/*
 * Adds an image string and a numeric state to the inherited user href, id and name.
 */
using Newtonsoft.Json;

namespace SelsaRix.UploaderStorage.Onshape.Models.User
{
    public class OnshapeUser : OnshapeObject
    {
        [JsonProperty("image")]
        public string Image { get; set; }

        [JsonProperty("state")]
        public long State { get; set; }
    }
}
