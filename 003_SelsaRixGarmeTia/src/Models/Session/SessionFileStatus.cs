/*
 * Reports one file in a session: its name, storage, a status as plain string and the time it was
 * added.
 */
using Newtonsoft.Json;

namespace SelsaRix.GarmeTia.Models.Session
{
    public class SessionFileStatus
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("storage")]
        public string Storage { get; set; }

        /// <summary>
        /// Unlike document state, this status is a free string, so any value is accepted.
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("dateAdded")]
        public long DateAdded { get; set; }
    }
}
