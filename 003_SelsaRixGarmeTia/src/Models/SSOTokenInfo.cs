/*
 * Declares shapes for deserialized responses: two internal classes with public fields describe an
 * error body and its metadata, and the token classes use snake_case member names that match JSON
 * keys without attributes. OktaTokensRoot nests one OktaTokens object beside a separate
 * collabgrid_token string.
 */
using System;

namespace SelsaRix.GarmeTia.Models
{
    internal class ResponseMetadata
    {
        public string detailMessage;
        public string error;
    }

    internal class ResponseImportError
    {
        public DateTime timestamp;
        public string status;
        public string error;
        public ResponseMetadata metadata;
        public string exception;
        public string message;
        public string path;
    }

    public class OktaTokens
    {
        public string token_type { get; set; }
        public int expires_in { get; set; }
        public string access_token { get; set; }
        public string refresh_token { get; set; }
        public string scope { get; set; }
        public string id_token { get; set; }
    }

    public class OktaTokensRoot
    {
        public OktaTokens oktaTokens { get; set; }
        public string collabgrid_token { get; set; }
    }


}
