using System.Collections.Generic;
using Newtonsoft.Json;

namespace SelsaRix.UploaderStorage.BoxCom.Models
{
    /// <summary>
    /// A file or folder as the Box API returns it.
    /// </summary>
    public class BoxComItem
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("type")]
        public BoxComItemType Type { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("size")]
        public long Size { get; set; }
        [JsonProperty("sha1")]
        public string Sha1 { get; set; }
    }

    /// <summary>
    /// A chunked upload session: the file is sent in parts of PartSize bytes, then committed.
    /// </summary>
    public class BoxComSession
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("type")]
        public BoxComItemType Type { get; set; }
        [JsonProperty("part_size")]
        public int PartSize { get; set; }
        [JsonProperty("total_parts")]
        public int TotalParts { get; set; }
        [JsonProperty("num_parts_processed")]
        public int NumPartsProcessed { get; set; }
    }

    /// <summary>
    /// One uploaded part of a session; the commit lists them all.
    /// </summary>
    public class BoxComSessionPart
    {
        [JsonProperty("part_id")]
        public string PartId { get; set; }
        [JsonProperty("offset")]
        public long Offset { get; set; }
        [JsonProperty("size")]
        public long Size { get; set; }
        [JsonProperty("sha1")]
        public string Sha1 { get; set; }
    }

    /// <summary>
    /// List and upload answers wrap their items in "entries".
    /// </summary>
    internal class BoxComCollection
    {
        [JsonProperty("total_count")]
        public int TotalCount { get; set; }
        [JsonProperty("entries")]
        public List<BoxComItem> Entries { get; set; }
    }

    internal class BoxComPartAnswer
    {
        [JsonProperty("part")]
        public BoxComSessionPart Part { get; set; }
    }
}
