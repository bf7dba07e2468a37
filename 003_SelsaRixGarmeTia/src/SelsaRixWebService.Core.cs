using System;
using System.Collections.Concurrent;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.InternalLogger;
using SelsaRix.GarmeTia.Enums;
using SelsaRix.GarmeTia.Models;
using SelsaRix.GarmeTia.Models.Token;
using SelsaRix.GarmeTia.Properties;

namespace SelsaRix.GarmeTia
{
    /// <summary>
    /// Core of the SelsaRix web API client: the REST client and its base URL, the credentials and the
    /// token (kept in memory and in the per-login token file), sign-in, licence sessions and the
    /// request plumbing every other piece goes through. The token is sent as "?token=" by the callers.
    /// </summary>
    public partial class SelsaRixWebService
    {
        private readonly IRestClient _restClient;
        private string _baseUrl;
        private DateTime _tokenExpiresAt = DateTime.MinValue;

        public string Token { get; private set; }
        public string RefreshToken { get; private set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public bool IsAdmin { get; set; }

        /// <summary>
        /// HTTP status of the last failed call per caller-chosen id (0 when no answer arrived), read by
        /// Utils.ExecuteWithRetry to decide on a retry.
        /// </summary>
        public ConcurrentDictionary<string, int> ExceptionStatusCodes { get; } = new ConcurrentDictionary<string, int>();

        public SelsaRixWebService(ConfigurationModel configuration)
            : this(configuration.UserLogin, configuration.UserPassword, configuration.UrlApi)
        {
        }

        public SelsaRixWebService(string login, string password, string apiUrl)
        {
            Login = login;
            Password = password;
            _restClient = new RestClient();
            BaseURL = string.IsNullOrEmpty(apiUrl) ? Resources.API_v1_BaseUrl : apiUrl;
        }

        /// <summary>
        /// Uses a client prepared by the caller; its base URL is kept.
        /// </summary>
        public SelsaRixWebService(string login, string password, IRestClient restClient)
        {
            Login = login;
            Password = password;
            _restClient = restClient;
            _baseUrl = restClient.BaseUrl?.AbsoluteUri;
        }

        /// <summary>
        /// Re-points the REST client. Always ends with "/", so resources can be appended to it.
        /// </summary>
        public string BaseURL
        {
            get => _baseUrl;
            set
            {
                _baseUrl = value.EndsWith("/") ? value : value + "/";
                _restClient.BaseUrl = new Uri(_baseUrl);
            }
        }

        /// <summary>
        /// Returns a usable token: with force it first signs in again with Login and Password, which
        /// throws APIUnauthorizedException when the server refuses them. Else the one held, else the one
        /// saved for Login, else a renewed one, else it signs in with Login and Password; a refused
        /// sign-in is logged. May return an empty or stale token.
        /// </summary>
        public string GetToken(bool force = false)
        {
            if (force && !string.IsNullOrEmpty(Login) && !string.IsNullOrEmpty(Password))
                RequestToken(Login, Password, null);

            if (IsTokenValid())
                return Token;

            var saved = string.IsNullOrEmpty(Login) ? null : Utils.GetTokenFromMem(Login);
            if (saved != null && !string.IsNullOrEmpty(saved.Item1))
            {
                if (IsTokenValid(saved.Item2))
                {
                    Token = saved.Item1;
                    _tokenExpiresAt = saved.Item2;
                    RefreshToken = saved.Item3;
                    return Token;
                }

                if (string.IsNullOrEmpty(RefreshToken))
                    RefreshToken = saved.Item3;
            }

            if (!string.IsNullOrEmpty(RefreshToken) && RefreshAccessToken(BaseURL))
                return Token;

            try
            {
                if (!string.IsNullOrEmpty(Login) && !string.IsNullOrEmpty(Password))
                    RequestToken(Login, Password, null);
            }
            catch (APIException ex)
            {
                Log.Warn("SelsaRixWebService.GetToken(). Failed to sign in: '{0}'", ex.Message);
            }

            return Token;
        }

        public bool IsTokenValid()
        {
            return !string.IsNullOrEmpty(Token) && IsTokenValid(_tokenExpiresAt);
        }

        /// <summary>
        /// A token counts as valid until one minute before it expires.
        /// </summary>
        public bool IsTokenValid(DateTime expiresAt)
        {
            return expiresAt.AddMinutes(-1) > DateTime.Now;
        }

        /// <summary>
        /// Exchanges RefreshToken for a new access token at the given API URL. False when there is no
        /// refresh token or the server refuses it.
        /// </summary>
        public bool RefreshAccessToken(string url)
        {
            if (string.IsNullOrEmpty(RefreshToken))
                return false;

            try
            {
                if (!string.IsNullOrEmpty(url))
                    BaseURL = url;

                var request = InitRequest(Resources.API_v1_Renew_Token_EndPoint, Method.POST);
                request.AddParameter("application/json", Utils.ToJSON(new { refresh_token = RefreshToken }), ParameterType.RequestBody);
                var tokenInfo = ExecuteRequest<AccessTokenInfo>(request);
                if (string.IsNullOrEmpty(tokenInfo?.access_token))
                    return false;

                SetTokenData(tokenInfo.access_token, DateTime.Now.AddSeconds(tokenInfo.expires_in), tokenInfo.refresh_token ?? RefreshToken);
                return true;
            }
            catch (Exception ex)
            {
                Log.Warn("SelsaRixWebService.RefreshAccessToken(). Failed to renew the token: '{0}'", ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Keeps the token and saves it in the token file of Login. For single sign-on the login is taken
        /// from the token itself (its email, else its subject).
        /// </summary>
        public void SetTokenData(string accessToken, DateTime expiresAt, string refreshToken, string companyId = null, bool isSso = false)
        {
            Token = accessToken;
            _tokenExpiresAt = expiresAt;
            RefreshToken = refreshToken;

            if (isSso)
            {
                try
                {
                    Login = Utils.GetTokenUsername(Utils.GetJsonFromToken(accessToken));
                }
                catch (Exception ex)
                {
                    Log.Warn("SelsaRixWebService.SetTokenData(). Failed to read the user name from the token: '{0}'", ex.Message);
                }
            }

            Utils.SaveTokenInTemp(Login, accessToken, expiresAt, refreshToken, companyId);
        }

        /// <summary>
        /// Signs in with login and password against url. False when the server refuses the credentials;
        /// licence, trial, lock-out and multi-factor (ApiAuthenticationException) answers are thrown.
        /// </summary>
        public bool Authorize(string login, string password, string url, string pluginInfo)
        {
            if (string.IsNullOrEmpty(login) || string.IsNullOrEmpty(password))
                throw new APIException(Resources.msg_AuthDetailsNotFulfilled);

            if (!string.IsNullOrEmpty(url))
                BaseURL = url;

            Login = login;
            Password = password;
            try
            {
                RequestToken(login, password, pluginInfo);
            }
            catch (APIUnauthorizedException ex)
            {
                Log.Warn("SelsaRixWebService.Authorize(). {0} {1}", Resources.msg_AuthDetailsWrong, ex.Message);
                return false;
            }

            return IsTokenValid();
        }

        private void RequestToken(string login, string password, string pluginInfo)
        {
            var request = InitRequest(Resources.API_v1_Token_EndPoint, Method.POST);
            if (!string.IsNullOrEmpty(pluginInfo))
                request.AddQueryParameter("pluginInfo", pluginInfo);

            request.AddParameter("application/json", Utils.ToJSON(new CredentialsRequest { Login = login, Password = password }), ParameterType.RequestBody);

            var tokens = ExecuteRequest<OktaTokensRoot>(request);
            if (string.IsNullOrEmpty(tokens?.collabgrid_token))
                throw new APIUnauthorizedException(Resources.msg_AuthDetailsWrong);

            SetTokenData(tokens.collabgrid_token, DateTime.Now.AddSeconds(tokens.oktaTokens?.expires_in ?? 0), tokens.oktaTokens?.refresh_token);
        }

        /// <summary>
        /// Starts the single sign-on of the identity provider; the answer holds the page to open in the
        /// browser, which later sends the token to callback.
        /// </summary>
        public SsoAuthorizationResponse AuthorizeWithSso(string ssoIdpId, string callback, string appType)
        {
            string clientId;
            switch (Utils.GetApiEnvironment(BaseURL))
            {
                case EApiEnvironment.Production: clientId = Resources.prod_ClientId; break;
                case EApiEnvironment.Stage: clientId = Resources.stage_ClientId; break;
                default: clientId = Resources.dev_ClientId; break;
            }

            var request = InitRequest(Resources.API_v1_IdentifyProvider_Oauth);
            request.AddQueryParameter("idpId", ssoIdpId);
            request.AddQueryParameter("redirect_uri", callback);
            request.AddQueryParameter("appType", appType);
            request.AddQueryParameter("client_id", clientId);
            return ExecuteRequest<SsoAuthorizationResponse>(request);
        }

        /// <summary>
        /// Registers the licence session of this CAD system and returns its id. A session held elsewhere
        /// is answered with APISessionLicenseException, a missing licence with APILicenseException.
        /// </summary>
        public string RegisterSession(string cadName, string fpId)
        {
            if (string.IsNullOrEmpty(Token))
                GetToken(true);

            var request = InitRequest(Resources.API_v1_UserProfileFp_EndPoint + "?token=" + Token, Method.POST);
            request.AddParameter("application/json", Utils.ToJSON(new { cadName, fpId }), ParameterType.RequestBody);
            var session = ExecuteRequest<JObject>(request);
            return session?["fpId"]?.ToString();
        }

        /// <summary>
        /// Ends the licence session fpId; force also ends a session of this user held elsewhere.
        /// </summary>
        public void DeleteSession(bool force, string fpId, string cadName)
        {
            if (string.IsNullOrEmpty(Token))
                GetToken(true);

            var request = InitRequest(Resources.API_v1_UserProfileFp_EndPoint + "?token=" + Token, Method.DELETE);
            request.AddQueryParameter("force", force.ToString().ToLowerInvariant());
            request.AddQueryParameter("fpId", fpId ?? string.Empty);
            request.AddQueryParameter("cadName", cadName ?? string.Empty);
            ExecuteRequest(request);
        }

        public RestRequest InitRequest(string resource, Method method = Method.GET)
        {
            var request = new RestRequest(resource, method) { RequestFormat = DataFormat.Json };
            request.AddHeader("Accept", "application/json");
            return request;
        }

        /// <summary>
        /// Executes the request and returns the body. On a failure the status is stored under
        /// saveExceptionId; with skipErrorHandling the failure gives null, otherwise it is thrown as
        /// the matching APIException.
        /// </summary>
        public string ExecuteRequest(IRestRequest request, string saveExceptionId = null, bool skipErrorHandling = false)
        {
            var response = Execute(request, saveExceptionId, skipErrorHandling);
            return response?.Content;
        }

        /// <summary>
        /// As ExecuteRequest, with the body read as T: string gives the text, byte[] the raw bytes,
        /// object (dynamic) a JObject/JArray; an empty body gives default(T).
        /// </summary>
        public T ExecuteRequest<T>(IRestRequest request, string saveExceptionId = null, bool skipErrorHandling = false)
        {
            var response = Execute(request, saveExceptionId, skipErrorHandling);
            if (response == null)
                return default(T);

            if (typeof(T) == typeof(byte[]))
                return (T)(object)response.RawBytes;

            var content = response.Content;
            if (string.IsNullOrWhiteSpace(content))
                return default(T);

            if (typeof(T) == typeof(string) && !content.TrimStart().StartsWith("\""))
                return (T)(object)content;

            try
            {
                return JsonConvert.DeserializeObject<T>(content);
            }
            catch (JsonException ex)
            {
                throw new APIException(ex, "Unexpected answer from the SelsaRix API for '{0}': {1}", SafeResource(request.Resource), ex.Message);
            }
        }

        private IRestResponse Execute(IRestRequest request, string saveExceptionId, bool skipErrorHandling)
        {
            var resource = SafeResource(request.Resource);
            Log.Trace("SelsaRixWebService.ExecuteRequest(). {0}:{1}{2}", request.Method, BaseURL, resource);

            var response = _restClient.Execute(request);
            if (response.ResponseStatus == ResponseStatus.Completed && (int)response.StatusCode >= 200 && (int)response.StatusCode < 300)
                return response;

            var status = response.ResponseStatus == ResponseStatus.Completed ? (int)response.StatusCode : 0;
            if (!string.IsNullOrEmpty(saveExceptionId))
                ExceptionStatusCodes[saveExceptionId] = status;

            Log.Warn("SelsaRixWebService.ExecuteRequest(). {0}:{1}{2} failed. Status '{3}'. {4}", request.Method, BaseURL, resource, status, response.ErrorMessage ?? response.Content);
            if (skipErrorHandling)
                return null;

            if (status == 0)
                throw new APIException(response.ErrorException, "The SelsaRix API at '{0}' cannot be reached: {1}", BaseURL, response.ErrorMessage);

            HandleDefaultError(response, resource);
            return null;
        }

        /// <summary>
        /// Throws the exception matching an error answer: 401 unauthorized (or multi-factor sign-in
        /// required), the licence, session, trial and lock-out refusals named by the "error" code of the
        /// body, the inventory size limit, and APIException for anything else.
        /// </summary>
        public void HandleDefaultError(IRestResponse response, string resource)
        {
            var content = response.Content;
            string error = null, message = null;
            try
            {
                var body = string.IsNullOrWhiteSpace(content) ? null : JToken.Parse(content) as JObject;
                error = (body?["error"] ?? body?["errorCode"] ?? body?["metadata"]?["error"])?.ToString();
                message = (body?["message"] ?? body?["metadata"]?["detailMessage"])?.ToString();
            }
            catch (JsonException)
            {
            }

            message = string.IsNullOrEmpty(message) ? $"{(int)response.StatusCode} {response.StatusDescription}" : message;
            var text = $"SelsaRix API '{SafeResource(resource)}': {message}";
            switch (error?.ToLowerInvariant())
            {
                case "mfa_required":
                case "mfa_enrollment":
                    throw new ApiAuthenticationException(message, content);
                case "license_required":
                    throw new APILicenseException(Resources.msg_LicenseRequired + " " + message);
                case "session_license":
                    throw new APISessionLicenseException(Resources.msg_SessionLicenseDetails);
                case "trial_expired":
                    throw new APITrialExpiredException(message);
                case "too_many_failed_login_attempts":
                    throw new APITooManyFaileldLoginAttempts(message);
                case "inventory_size_exceeded":
                    throw new APIInventorySizeExceededException(text);
            }

            if (response.StatusCode == HttpStatusCode.Unauthorized)
                throw new APIUnauthorizedException(text);

            throw new APIException(text);
        }

        private static string SafeResource(string resource)
        {
            return Regex.Replace(resource ?? string.Empty, "token=[^& ]*", "token=...");
        }
    }
}
