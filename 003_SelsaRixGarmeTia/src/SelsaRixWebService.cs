/*
 * Refreshes an OAuth access token kept in a Base64-encoded JSON cloud configuration and returns
 * the updated configuration re-encoded the same way. It posts the stored refresh token to the
 * Microsoft identity token endpoint. The shared BaseURL field is pointed at the login host for the
 * call and restored afterwards. Null comes back both when the current token is still valid and
 * when the refresh fails.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Web.UI;

namespace SelsaRix.GarmeTia
{
    public partial class SelsaRixWebService
    {
        public string RefreshOneDriveToken(string cloudConfig)
        {
            // Saved so the finally block can restore the shared field on every exit path.
            String CurrentBaseURL= BaseURL;
            BaseURL = "https://login.microsoftonline.com";
            try
            {
                dynamic loginResult = Utils.DeserializeJSON<dynamic>(Utils.Base64Decode(cloudConfig));
                var refresh_token = loginResult.refresh_token;
                // Only an expires_at that IsTokenValid accepts skips the refresh; a missing
                // expires_at always triggers one.
                if (loginResult.expires_at!= null && IsTokenValid((DateTime)loginResult.expires_at)){
                    BaseURL = CurrentBaseURL;
                    return null;
                };
                var request = new RestRequest("/common/oauth2/v2.0/token", Method.POST);
                request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                request.AddHeader("Accept", "application/json");
                request.AddParameter("client_id", "YOUR_CLIENT_ID");
                request.AddParameter("redirect_uri", "http://localhost:8888/SelsaRix");
                request.AddParameter("client_secret", "YOUR_CLIENT_SECRET");
                request.AddParameter("refresh_token", refresh_token);
                request.AddParameter("grant_type", "refresh_token");
                dynamic token = ExecuteRequest<dynamic>(request, null, false);
                // Response values overwrite the decoded object in place, so other keys in the
                // configuration survive re-encoding.
                loginResult.access_token = token.access_token;
                loginResult.refresh_token = token.refresh_token;
                loginResult.expires_in = token.expires_in;
                // For example, expires_in 3600 stores an expiry one hour after the local current
                // time.
                loginResult.expires_at = DateTime.Now.AddSeconds((int)token.expires_in);
                return Utils.Base64Encode(Utils.ToJSON(loginResult));
            } catch (Exception ex)
            {
                // The exception is logged and swallowed, so the caller sees null.
                SelsaRix.InternalLogger.Log.Error($"SelsaRixWebService.RefreshOneDriveToken(). Message: {ex}");
            }
            finally {
                BaseURL = CurrentBaseURL;
            }
            return null;
        }
    }
}
