/*
 * Gives SelsaRix API clients a way to obtain an access token from a SelsaRixWebService and store
 * it in Token. SetAccessToken stores whatever TryGetToken yields, which is null when the token
 * calls fail without throwing past it. Empty credentials throw right away.
 */
using SelsaRix.InternalLogger;
using SelsaRix.GarmeTia;
using SelsaRix.UploaderStorage.Models;

using System;

namespace SelsaRix.UploaderStorage
{
    /// <summary>
    /// Basic class, that provides common methods for any request aimed at SelsaRix API
    /// </summary>
    public abstract class SelsaRixCommonApi : BaseApi
    {
        protected SelsaRixCommonApi(string baseUrl) : base(baseUrl)
        {
        }

        public void SetAccessToken(SelsaRixWebService api)
        {
            Token = TryGetToken(api);
        }

        private string TryGetToken(SelsaRixWebService api)
        {
            // Checked outside the try, so this exception reaches the caller instead of being
            // logged and turned into null.
            if (string.IsNullOrEmpty(api.Login) || string.IsNullOrEmpty(api.Password))
            {
                Log.Error("SelsaRixCommonApi.TryGetToken(). Credentials cannot be empty or null.");

                throw new NullReferenceException("SelsaRixCommonApi.TryGetToken(). Credentials cannot be empty or null");
            }

            try
            {
                return api.GetToken(true);
            }
            catch (APIUnauthorizedException e)
            {
                // An unauthorized reply triggers one fresh Authorize with the stored login and
                // password, then GetToken(false). Exceptions thrown inside this catch are not
                // handled by the general catch below, since a catch clause only covers its own try
                // block.
                Log.Error("SelsaRixCommonApi.TryGetToken(). Failed to get token for account '{0}' and url '{1}' with the message: '{2}'. Trying to retry.", api.Login, BaseUrl, e.Message);

                var extractorVersion = "Name: SelsaRixCommonApi, Version: " + Utils.GetExtractorVersion();
                bool authorized = api.Authorize(api.Login, api.Password, BaseUrl, extractorVersion);
                if (!authorized)
                {
                    Log.Error("SelsaRixCommonApi.TryGetToken(). Failed to authorize for account '{0}': ", api.Login);
                    return null;
                }

                Log.Info("SelsaRixCommonApi.TryGetToken(). Managed to authorize as '{0}'. Attempting to require access token", api.Login);
                string token = api.GetToken(false);
                if (!String.IsNullOrEmpty(token))
                {
                    return token;
                }

                Log.Error("SelsaRixCommonApi.TryGetToken(). Failed to require access token for account '{0}'", api.Login);
            }
            catch (Exception e)
            {
                Log.Error("SelsaRixCommonApi.TryGetToken(). Error while getting token for account '{0}'. Message: '{1}'", api.Login, e.Message);
            }

            return null;
        }
    }
}
