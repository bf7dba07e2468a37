/*
 * Models a document thumbnail as an href, an untyped id and a list of sizes. Each size carries its
 * own href, media type, size text, render mode and view orientation, all kept as strings.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SelsaRix.UploaderStorage.Onshape.Models.Thumbnail
{
    public class OnshapeThumbnailSize
    {
        [JsonProperty("href")]
        public string Href { get; set; }

        [JsonProperty("mediaType")]
        public string MediaType { get; set; }

        /// <summary>
        /// The JSON key "size" lands in PurpleSize as text, not as numeric dimensions.
        /// </summary>
        [JsonProperty("size")]
        public string PurpleSize { get; set; }

        [JsonProperty("renderMode")]
        public string RenderMode { get; set; }

        [JsonProperty("viewOrientation")]
        public string ViewOrientation { get; set; }
    }

    public class OnshapeThumbnail
    {
        [JsonProperty("href")]
        public string Href { get; set; }

        [JsonProperty("id")]
        public object Id { get; set; }

        [JsonProperty("sizes")]
        public List<OnshapeThumbnailSize> Sizes { get; set; }
    }
}
