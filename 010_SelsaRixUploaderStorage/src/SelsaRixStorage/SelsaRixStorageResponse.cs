/*
 * Maps the JSON reply to a file upload; SelsaRixStorage reads the SHA-256 checksum of the first
 * file result.
 */
using Newtonsoft.Json;

using System.Collections.Generic;

namespace SelsaRix.UploaderStorage.SelsaRixStorage
{
    public class SelsaRixStorageResponse
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("fileResults")]
        public List<FileResult> FileResults { get; set; }
    }

    public class FileResult
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("checksumSHA256")]
        public string ChecksumSha256 { get; set; }
    }
}
