namespace SelsaRix.UI.Forms
{
    /// <summary>
    /// Request body for the OAuth authorization code exchange
    /// </summary>
    public class RequestBody
    {
        /// <summary>
        /// The authorization code returned from the initial Authorize request
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// A random string that was used to create the code_challenge 
        /// posted in the authorize request
        /// </summary>
        public string CodeVerifier { get; set; }

        /// <summary>
        /// The callback Uri to receive a code or error message - should match 
        /// the initial value provided in the authorize request
        /// </summary>
        public string UriCallback { get; set; }

        /// <summary>
        /// Application ID for the client or PC App - needs to match the
        /// initial value provided in the authorize request
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// Current access token in JSON format
        /// </summary>
        public string TokenJson { get; set; }
    }
}
