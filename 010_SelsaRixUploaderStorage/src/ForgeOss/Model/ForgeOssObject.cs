using System.Collections.Generic;
using Newtonsoft.Json;

namespace SelsaRix.UploaderStorage.ForgeOss.Model
{
    /// <summary>
    /// An object in an OSS bucket. ObjectId is "urn:adsk.objects:os.object:{bucketKey}/{objectKey}".
    /// </summary>
    public class ForgeOssObject
    {
        [JsonProperty("bucketKey")]
        public string BucketKey { get; set; }
        [JsonProperty("objectKey")]
        public string ObjectKey { get; set; }
        [JsonProperty("objectId")]
        public string ObjectId { get; set; }
        [JsonProperty("size")]
        public long Size { get; set; }
        [JsonProperty("sha1")]
        public string Sha1 { get; set; }
    }

    internal class ForgeOssObjectList
    {
        [JsonProperty("items")]
        public List<ForgeOssObject> Items { get; set; }
        [JsonProperty("next")]
        public string Next { get; set; }
    }
}
