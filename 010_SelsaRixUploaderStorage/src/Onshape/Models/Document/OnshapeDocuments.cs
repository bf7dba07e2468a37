/*
 * Holds one page of a document listing: the matching documents in Items plus the Href, Next and
 * Previous links. GetDocument uses only the first entry of Items.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SelsaRix.UploaderStorage.Onshape.Models.Document
{
    public class OnshapeDocuments
    {
        [JsonProperty("href")]
        public string Href { get; set; }

        [JsonProperty("items")]
        public List<OnshapeDocument> Items { get; set; }

        [JsonProperty("next")]
        public string Next { get; set; }

        [JsonProperty("previous")]
        public string Previous { get; set; }
    }
}
