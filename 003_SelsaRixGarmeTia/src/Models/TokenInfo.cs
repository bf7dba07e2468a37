/*
 * Value struct grouping token response fields; assignment copies all six fields together.
 */
namespace SelsaRix.GarmeTia.Models
{
    public struct TokenInfo
    {
        public string token_type;
        public int expires_in;
        public string access_token;
        public string scope;
        public string id_token;
        public string xsrf;
    }
}
