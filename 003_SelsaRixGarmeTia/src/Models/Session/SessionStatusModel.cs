/*
 * Summarises a session: its id, start and end times as longs, an overall state, a failure reason,
 * and per-document and per-file status lists. The upload count is nullable, so an absent key
 * (null) can be told apart from zero uploads.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SelsaRix.GarmeTia.Models.Session
{
    public class SessionStatusModel
    {
        [JsonProperty("sessionId")]
        public string SessionId { get; set; }

        [JsonProperty("startedAt")]
        public long StartedAt { get; set; }

        /// <summary>
        /// Reads as 0 when absent, as does StartedAt.
        /// </summary>
        [JsonProperty("completedAt")]
        public long CompletedAt { get; set; }

        [JsonProperty("overallState")]
        public SessionState OverallState { get; set; }

        [JsonProperty("failureReason")]
        public string FailureReason { get; set; }

        [JsonProperty("documents")]
        public List<SessionDocumentStatus> Documents { get; set; }

        [JsonProperty("files")]
        public List<SessionFileStatus> Files { get; set; }

        /// <summary>
        /// This key is snake_case, unlike the others in the class.
        /// </summary>
        [JsonProperty("successful_uploads_count")]
        public int? SuccessfulUploadsCount { get; set; }
    }
}
