/*
 * Reports one document's progress in a session: its names, a type, a state, a failure reason and
 * the time it was added. Type and State use the DataType and DataStatus types, so only values
 * those types accept will parse.
 */
using Newtonsoft.Json;

namespace SelsaRix.GarmeTia.Models.Session
{
    public class SessionDocumentStatus
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("type")]
        public DataType Type { get; set; }

        [JsonProperty("state")] 
        public DataStatus State { get; set; }

        [JsonProperty("failureReason")]
        public string FailureReason { get; set; }

        /// <summary>
        /// A long, not a date type, and 0 when the key is absent.
        /// </summary>
        [JsonProperty("dateAdded")]
        public long DateAdded { get; set; }
    }
}
