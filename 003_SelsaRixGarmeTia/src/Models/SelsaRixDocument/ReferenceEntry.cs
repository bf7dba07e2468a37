/*
 * Maps one reference entry: a content type, an image URL and a list of object references.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SelsaRix.GarmeTia.Models.SelsaRixDocument
{
    public class ReferenceEntry
    {
        [JsonProperty("contentType")]
        public string ContentType { get; set; }

        [JsonProperty("imageURL")]
        public string ImageUrl { get; set; }

        /// <summary>
        /// Null when the key is absent, so guard before iterating.
        /// </summary>
        [JsonProperty("objectReferences")]
        public List<ObjectReference> ObjectReferences { get; set; }
    }
}
