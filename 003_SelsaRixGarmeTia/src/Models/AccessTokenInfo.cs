namespace SelsaRix.GarmeTia.Models
{
    /// <summary>
    /// OAuth-style token answer (token renewal, browser sign-in callback, viewer tokens). The
    /// lower-case names are the JSON keys.
    /// </summary>
    public class AccessTokenInfo
    {
        public string access_token { get; set; }
        public string refresh_token { get; set; }
        /// <summary>
        /// Lifetime in seconds, counted from receipt.
        /// </summary>
        public int expires_in { get; set; }
    }
}
