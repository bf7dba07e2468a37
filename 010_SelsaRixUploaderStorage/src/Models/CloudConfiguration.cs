using System;

namespace SelsaRix.UploaderStorage.Models
{
    /// <summary>
    /// Access settings of a cloud storage as the client stores them: JSON, sent Base64-encoded as
    /// the storage token of an upload request. The field names are the JSON names.
    /// </summary>
    public class CloudConfiguration
    {
        public string access_token;
        public string refresh_token;
        public int expires_in;
        public DateTime? expires_at;
        /// <summary>
        /// Picks between variants of one storage, e.g. Onshape and OnshapeDemoC.
        /// </summary>
        public EStorageType storage_type;
    }
}
