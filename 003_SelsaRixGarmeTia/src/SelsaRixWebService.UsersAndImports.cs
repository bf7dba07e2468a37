/*
 * Wraps a REST service for user, team, settings and import calls, plus one call that renews a
 * Google Drive access token. Many methods follow the same path. They make sure Token is set,
 * calling GetToken(true) once when it is empty and throwing ArgumentNullException if it is still
 * empty. They then build a URL from a resource endpoint with the token in the query string, create
 * the request through InitRequest, and hand it to ExecuteRequest for deserialization. The import
 * methods and GetCloudFreeSpace skip the GetToken retry and demand a token up front. All calls
 * share the instance's BaseURL, Token and Login, and GetUserProfileInfo also updates IsAdmin.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.GarmeTia.Models;
using SelsaRix.GarmeTia.Models.SelsaRixDocument;
using SelsaRix.GarmeTia.Models.User;
using SelsaRix.InternalLogger;
using SelsaRix.GarmeTia.Models.Bom;
using SelsaRix.GarmeTia.Models.Property;
using SelsaRix.GarmeTia.Models.PusherEvent;
using Properties = SelsaRix.GarmeTia.Properties;

namespace SelsaRix.GarmeTia
{
    public partial class SelsaRixWebService
    {
        /// <summary>
        /// Takes a Base64-encoded JSON config. When its expires_at is missing or not valid per
        /// IsTokenValid, it posts the stored refresh_token to the token endpoint and returns the
        /// config re-encoded with the new access_token, expires_in and expires_at. It returns null
        /// both when the stored token is still valid and when anything throws, so callers cannot
        /// tell those cases apart from the result alone.
        /// </summary>
        public string RefreshGoogleDriveToken(string cloudConfig)
        {
            // BaseURL is shared by every request on this instance, so the old value is saved here
            // and restored in finally, even on early return or exception.
            var oldBaseUrl = BaseURL;
            try
            {
                BaseURL = "https://www.googleapis.com/oauth2/v4/";

                // The config is read as dynamic, so member accesses below such as refresh_token
                // and expires_at are resolved only at runtime.
                var cloudConfigInfo = Utils.DeserializeJSON<dynamic>(Utils.Base64Decode(cloudConfig));

                // Get the refresh token.
                var refreshToken = cloudConfigInfo.refresh_token;
                // {"client_id":"my_client_id","client_secret":"my_client_secret", "grant_type":"refresh_token","refresh_token":"my_refresh_token" }

                if (cloudConfigInfo.expires_at != null && IsTokenValid((DateTime)cloudConfigInfo.expires_at))
                {
                    // Stored token still valid: nothing is sent and null is returned, meaning the
                    // caller should keep its current config.
                    BaseURL = oldBaseUrl;
                    return null;
                }

                // Body for the refresh_token grant, carrying the client credentials and the
                // refresh token taken from the config.
                var info = Utils.ToJSON(new
                {
                    client_id = "YOUR_GOOGLE_CLIENT_ID",
                    client_secret = "YOUR_GOOGLE_CLIENT_SECRET",
                    grant_type = "refresh_token",
                    refresh_token = refreshToken
                });

                var request = new RestSharp.RestRequest("token", RestSharp.Method.POST);
                request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                request.AddParameter("application/json", info, RestSharp.ParameterType.RequestBody);

                // The dynamic response must expose access_token and expires_in; if either is
                // missing or has the wrong type, the code below throws and the catch logs it.
                var response = ExecuteRequest<dynamic>(request, null);

                cloudConfigInfo.access_token = response.access_token;
                cloudConfigInfo.expires_in = response.expires_in;
                // Expiry is computed locally from the current time plus expires_in seconds. For
                // example, expires_in 3600 received at 10:00 gives 11:00. The int cast requires a
                // numeric expires_in.
                cloudConfigInfo.expires_at = DateTime.Now.AddSeconds((int)response.expires_in);

                // Re-encoding keeps the same JSON plus Base64 shape as the input, so the result
                // can be passed straight back in on the next refresh.
                return Utils.Base64Encode(Utils.ToJSON(cloudConfigInfo));
            }
            catch (Exception ex)
            {
                Log.Error($@"SelsaRixWebService. RefreshGoogleDriveToken(). Message: {ex}");
            }
            finally
            {
                BaseURL = oldBaseUrl;
            }

            return null;
        }

        /// <summary>
        /// Looks up the identity provider for a company. It adds no token and has no try/catch, so
        /// exceptions reach the caller. A null companyId just leaves the query value empty.
        /// </summary>
        public IdentityProvider RetrieveIdentityProviderInfo(string companyId)
        {
            Log.Info($@"SelsaRixWebService. RetrieveIdentityProviderInfo(). Start");
            var requestURL =
                new StringBuilder(Properties.Resources.API_v1_IdentityProvider_EndPoint)
                    .AppendFormat($"?companyId=" + companyId)
                    .ToString();

            var request = InitRequest(requestURL);

            return ExecuteRequest<IdentityProvider>(request, null);
        }

        /// <summary>
        /// Fetches the current user's profile and, as a side effect, sets IsAdmin from TeamAdmin.
        /// Every failure, including a missing token, is caught, logged at Info level and turned
        /// into null. The ArgumentNullException below therefore never reaches the caller.
        /// </summary>
        public Profile GetUserProfileInfo()
        {
            try
            {
                Log.Trace($"SelsaRixWebService. GetUserProfileInfo(). Start");

                if (string.IsNullOrEmpty(Token))
                {
                    GetToken(true);
                }

                if (string.IsNullOrEmpty(Token))
                {
                    throw new ArgumentNullException("token");
                }

                // Login is escaped because it sits inside the query string, where characters such
                // as '+' or '&' would otherwise change its meaning.
                var requestURL =
                    new StringBuilder(Properties.Resources.API_v1_UserProfile_EndPoint)
                        .AppendFormat($"?token=" + Token + "&user=" + Uri.EscapeDataString(Login))
                        .ToString();

                var request = InitRequest(requestURL);

                var userProfile = ExecuteRequest<Profile>(request, null);
                if (userProfile != null)
                {
                    // IsAdmin is left unchanged when no profile comes back.
                    IsAdmin = userProfile.TeamAdmin;
                }

                return userProfile;

            }
            catch (Exception ex)
            {
                Log.Info(@"SelsaRixWebService.GetUserProfileInfo(). Failed to retrieve info for user. Message '{0}'", ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Lists teammates. There is no try/catch here, so a missing token or a failed request
        /// surfaces as an exception instead of null.
        /// </summary>
        public List<Teammate> GetTeammates()
        {
            Log.Debug($@"SelsaRixWebService. GetTeammates(). Start");

            if (string.IsNullOrEmpty(Token))
            {
                GetToken(true);
            }

            if (string.IsNullOrEmpty(Token))
            {
                throw new ArgumentNullException("token");
            }

            var requestURL =
                new StringBuilder(Properties.Resources.API_v1_Teammates_EndPoint)
                    .AppendFormat($"?token=" + Token);

            var request = InitRequest(requestURL.ToString());
            var teammates = ExecuteRequest<List<Teammate>>(request, null);
            return teammates;
        }

        /// <summary>
        /// Builds the profile endpoint followed by /{email}/image. EscapeDataString also encodes
        /// '/' and '@', so the email stays one path segment. The bytes are returned as
        /// ExecuteRequest&lt;byte[]&gt; yields them.
        /// </summary>
        public byte[] DownloadProfileImage(string email)
        {
            Log.Debug($@"SelsaRixWebService. DownloadProfileImage(). Start.");

            if (string.IsNullOrEmpty(Token))
            {
                GetToken(true);
            }

            if (string.IsNullOrEmpty(Token))
            {
                throw new ArgumentNullException("token");
            }

            var requestURL =
                new StringBuilder(Properties.Resources.API_v1_UserProfile_EndPoint)
                    .AppendFormat($"/" + Uri.EscapeDataString(email) + "/image?token=" + Token);

            var request = InitRequest(requestURL.ToString());

            var response = ExecuteRequest<byte[]>(request, null);
            return response;
        }

        /// <summary>
        /// Reads team settings for one CAD tool. The endpoint resource is a format string taking
        /// the tool name as {0} and already holding a query string, which is why the token is
        /// appended with '&amp;'. Request errors are logged and give null, but a missing token
        /// still throws before the try.
        /// </summary>
        public TeamSettingsRoot<T> GetTeamSettings<T>(string cadToolName) where T : ConfigurationModel, new()
        {
            if (string.IsNullOrEmpty(Token))
            {
                GetToken(true);
            }

            if (string.IsNullOrEmpty(Token))
            {
                throw new ArgumentNullException("token");
            }

            try
            {
                var apiUrl = new StringBuilder()
                    .AppendFormat(Properties.Resources.API_v1_TeamSettings_EndPoint, cadToolName)
                    .AppendFormat("&token={0}", Token)
                    .ToString();

                var request = InitRequest(apiUrl);

                return ExecuteRequest<TeamSettingsRoot<T>>(request, null);
            }
            catch (Exception exception)
            {
                Log.Error(@"SelsaRixWebService.GetTeamSettings(). Failed to set team settings. '{0}'", exception.Message);
            }

            return null;
        }


        /// <summary>
        /// Uses the same URL and body as CreateTeamSettings; only the HTTP verb differs, PUT here
        /// versus POST there.
        /// </summary>
        public bool UpdateTeamSettings(string cadToolName, ConfigurationModel config)
        {
            return SetTeamSettings(cadToolName, config, RestSharp.Method.PUT);
        }

        public bool CreateTeamSettings(string cadToolName, ConfigurationModel config)
        {
            return SetTeamSettings(cadToolName, config, RestSharp.Method.POST);
        }

        /// <summary>
        /// Shared by create and update. It returns true as soon as ExecuteRequest returns without
        /// throwing, and the response content is never inspected. Any exception is logged and gives
        /// false.
        /// </summary>
        private bool SetTeamSettings(string cadToolName, ConfigurationModel config, RestSharp.Method method)
        {
            if (string.IsNullOrEmpty(Token))
            {
                GetToken(true);
            }

            if (string.IsNullOrEmpty(Token))
            {
                throw new ArgumentNullException("token");
            }

            try
            {
                var apiUrl = new StringBuilder()
                    .AppendFormat(Properties.Resources.API_v1_TeamSettings_EndPoint, cadToolName)
                    .AppendFormat("&token={0}", Token);

                // Sends a body shaped as { cadToolName, value: { config } }, so the model is
                // nested two levels down and serialized together with its wrapper.
                var json = Utils.ToJSON(new
                {
                    cadToolName = cadToolName,
                    value =
                        new
                        {
                            config = config
                        }
                });

                var request = InitRequest(apiUrl.ToString(), method);
                request.AddParameter("application/json", json, RestSharp.ParameterType.RequestBody);

                var response = ExecuteRequest<dynamic>(request, null);
                return true;
            }
            catch (Exception exception)
            {
                Log.Error(@"SelsaRixWebService.SetTeamSettings(). Failed to set team settings. '{0}'", exception.Message);
            }

            return false;
        }

        public TeamData GetTeamDataInfo(string teamName)
        {
            if (string.IsNullOrEmpty(Token))
            {
                GetToken(true);
            }

            if (string.IsNullOrEmpty(Token))
            {
                throw new ArgumentNullException("token");
            }

            try
            {
                // EscapeUriString leaves reserved characters such as '/' and '?' unescaped in
                // teamName before it fills {0}. Here the token opens the query with '?'.
                var apiUrl = new StringBuilder()
                    .AppendFormat(Properties.Resources.API_v1_GetTeamDataInfo_EndPoint,
                        Uri.EscapeUriString(teamName))
                    .AppendFormat("?token={0}", Token)
                    .ToString();

                var request = InitRequest(apiUrl);

                return ExecuteRequest<TeamData>(request, null);
            }
            catch (Exception exception)
            {
                Log.Error(@"SelsaRixWebService.GetTeamDataInfo(). Failed to execute request '{0}'", exception.Message);
            }

            return null;
        }

        /// <summary>
        /// Probes the service with an empty-path request against the current BaseURL. It returns
        /// true only if a non-empty response body comes back. Any exception is swallowed and
        /// reported as false.
        /// </summary>
        public bool CheckConnection()
        {
            try
            {
                var request = new RestSharp.RestRequest("");
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("Accept", "*/*");

                return !string.IsNullOrEmpty(ExecuteRequest(request, null));
            }
            catch (Exception)
            {
            }
            
            return false;
        }

        /// <summary>
        /// Stricter than the other calls. It also requires IsTokenValid() and never retries
        /// GetToken, so an expired token throws ArgumentNullException too. It builds the
        /// RestRequest directly rather than through InitRequest.
        /// </summary>
        public StorageSizeToken GetCloudFreeSpace()
        {
            Log.Info("SelsaRixWebService. GetCloudFreeSpace().");

            if (String.IsNullOrEmpty(Token) || !IsTokenValid())
                throw new ArgumentNullException("token");

            var request = new RestSharp.RestRequest(Properties.Resources.API_v1_GetStorageFreeSpace_EndPoint + "?token=" + Token);
            request.AddHeader("Content-Type", "application/json");
            request.AddHeader("Accept", "*/*");

            var response = ExecuteRequest<StorageSizeToken>(request, null);

            return response;
        }

        /// <summary>
        /// Posts a BOM as raw JSON and returns the created documents. An empty Token throws
        /// immediately with no GetToken retry.
        /// </summary>
        public List<SelsaRixDocument> ImportBOM(string json, string queryParams = null)
        {
            Log.Debug("SelsaRixWebService. ImportBOM(). Start");

            if (String.IsNullOrEmpty(json))
                throw new ArgumentNullException("json");

            if (String.IsNullOrEmpty(Token))
                throw new ArgumentNullException("token");

            // The URL always ends with '&' after the token, so queryParams such as "a=1&b=2" are
            // appended as given, unescaped.
            var requestParams = $"{Properties.Resources.API_v1_ImportBOM_EndPoint}?token={Token}&";

            if (!string.IsNullOrWhiteSpace(queryParams))
                requestParams += queryParams;

            // The whole JSON body is written to the debug log, so large imports produce equally
            // large log entries.
            Log.Debug("SelsaRixWebService. ImportBOM(). JSON:'{0}'", json);
            var request = InitRequest(requestParams, RestSharp.Method.POST);
            request.AddParameter("application/json", json, RestSharp.ParameterType.RequestBody);

            var response = ExecuteRequest<List<SelsaRixDocument>>(request, null);

            Log.Debug("SelsaRixWebService. ImportBOM(). Response list count:'{0}'", response.Count);
            return response;
        }

        /// <summary>
        /// v2 counterpart of ImportBOM: the same request, but it returns an ImportEvent instead of
        /// a document list. ExecuteRequest receives "ImportBOMAsync_" plus sourceName as its second
        /// argument, where the synchronous imports pass null.
        /// </summary>
        public ImportEvent ImportBOMAsync(string json, string sourceName, string queryParams = null)
        {
            Log.Debug("SelsaRixWebService. ImportBOMAsync(). Start");

            if (String.IsNullOrEmpty(json))
                throw new ArgumentNullException("json");

            if (String.IsNullOrEmpty(Token))
                throw new ArgumentNullException("token");

            var requestParams = $"{Properties.Resources.API_v2_ImportBOM_EndPoint}?token={Token}&";

            if (!string.IsNullOrWhiteSpace(queryParams))
                requestParams += queryParams;

            Log.Debug("SelsaRixWebService. ImportBOMAsync(). JSON:'{0}'", json);
            var request = InitRequest(requestParams, RestSharp.Method.POST);
            request.AddParameter("application/json", json, RestSharp.ParameterType.RequestBody);

            var response = ExecuteRequest<ImportEvent>(request, "ImportBOMAsync_" + sourceName);

            return response;
        }


        /// <summary>
        /// Same flow as ImportBOM, but against the v1 part-catalog endpoint.
        /// </summary>
        public List<SelsaRixDocument> ImportPartCatalog(string json, string queryParams = null)
        {
            Log.Debug("SelsaRixWebService. ImportPartCatalog(). Start");

            if (String.IsNullOrEmpty(json))
                throw new ArgumentNullException("json");

            if (String.IsNullOrEmpty(Token))
                throw new ArgumentNullException("token");

            var requestParams = $"{Properties.Resources.API_v1_ImportPartCatalog_EndPoint}?token={Token}&";

            if (!string.IsNullOrWhiteSpace(queryParams))
                requestParams += queryParams;

            Log.Debug("SelsaRixWebService. ImportPartCatalog(). JSON:'{0}'", json);
            var request = InitRequest(requestParams, RestSharp.Method.POST);
            request.AddParameter("application/json", json, RestSharp.ParameterType.RequestBody);

            var response = ExecuteRequest<List<SelsaRixDocument>>(request, null);

            Log.Debug("SelsaRixWebService. ImportPartCatalog(). Response list count:'{0}'", response.Count);
            return response;
        }

        /// <summary>
        /// Part-catalog counterpart of ImportBOMAsync, using the v2 endpoint and the
        /// "ImportPartCatalogAsync_" prefix with sourceName.
        /// </summary>
        public ImportEvent ImportPartCatalogAsync(string json, string sourceName, string queryParams = null)
        {
            Log.Debug("SelsaRixWebService. ImportPartCatalogAsync(). Start");

            if (String.IsNullOrEmpty(json))
                throw new ArgumentNullException("json");

            if (String.IsNullOrEmpty(Token))
                throw new ArgumentNullException("token");

            var requestParams = $"{Properties.Resources.API_v2_ImportPartCatalog_EndPoint}?token={Token}&";

            if (!string.IsNullOrWhiteSpace(queryParams))
                requestParams += queryParams;

            Log.Debug("SelsaRixWebService. ImportPartCatalogAsync(). JSON:'{0}'", json);
            var request = InitRequest(requestParams, RestSharp.Method.POST);
            request.AddParameter("application/json", json, RestSharp.ParameterType.RequestBody);

            var response = ExecuteRequest<ImportEvent>(request, "ImportPartCatalogAsync_" + sourceName);

            return response;
        }

        public List<SelsaRixProperty> GetOpenProperties()
        {
            if (string.IsNullOrEmpty(Token))
            {
                GetToken(true);
            }

            if (string.IsNullOrEmpty(Token))
            {
                throw new ArgumentNullException("token");
            }

            // The properties resource is a format string that receives true as {0} and the token
            // as {1}. Their placement in the URL is set by the resource text.
            var requestURL = string.Format(Properties.Resources.API_v1_GetProperties, true, Token);

            var request = InitRequest(requestURL);

            var response = ExecuteRequest<List<SelsaRixProperty>>(request, null);

            return response;
        }
    }
}
