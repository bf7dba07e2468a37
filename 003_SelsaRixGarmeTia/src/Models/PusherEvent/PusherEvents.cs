using System.Collections.Generic;
using Newtonsoft.Json;

namespace SelsaRix.GarmeTia.Models.PusherEvent
{
    /// <summary>
    /// State of an asynchronous import (v2), returned when it is queued, by the transaction status
    /// call and inside push notifications. Txnid identifies the transaction.
    /// </summary>
    public class ImportEvent
    {
        [JsonProperty("txnid")]
        public string Txnid { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("documents")]
        public List<DocumentResult> Documents { get; set; }
    }

    /// <summary>
    /// A push notification frame; Event holds the ImportEvent as JSON text.
    /// </summary>
    public class PusherDataEvent
    {
        [JsonProperty("event")]
        public string Event { get; set; }
    }

    /// <summary>
    /// One document created by an import; ParentId links design folders to their parent folder.
    /// </summary>
    public class DocumentResult
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("parentId")]
        public string ParentId { get; set; }
    }
}
