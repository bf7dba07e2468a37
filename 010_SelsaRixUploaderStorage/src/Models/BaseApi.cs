using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;

using Newtonsoft.Json;

using RestSharp;

using SelsaRix.InternalLogger;

namespace SelsaRix.UploaderStorage.Models
{
    /// <summary>
    /// Base of the storage web clients. One RestSharp client is kept per base URL and shared by every
    /// instance; a cleanup timer drops clients not used for ten minutes. The token, when set, goes in
    /// the Authorization header of requests made by InitRequest.
    /// </summary>
    public abstract class BaseApi
    {
        private static readonly TimeSpan ClientLifetime = TimeSpan.FromMinutes(10);
        private static readonly ConcurrentDictionary<string, Tuple<IRestClient, DateTime>> clients = new ConcurrentDictionary<string, Tuple<IRestClient, DateTime>>();
        private static Timer cleanupTimer = new Timer(CleanupClients, null, ClientLifetime, ClientLifetime);

        /// <summary>
        /// Held while a shared token is checked and refreshed, so only one thread refreshes it.
        /// </summary>
        public static readonly object ApiLocker = new object();

        public string Token { get; protected set; }

        public string BaseUrl { get; }

        protected BaseApi(string baseUrl)
            : this(baseUrl, null)
        {
        }

        protected BaseApi(string baseUrl, string token)
        {
            BaseUrl = baseUrl?.TrimEnd('/');
            Token = token;
        }

        public static void StopCleanupTimer()
        {
            cleanupTimer?.Dispose();
            cleanupTimer = null;
        }

        public IRestClient GetClient()
        {
            return clients.AddOrUpdate(BaseUrl,
                url => Tuple.Create((IRestClient)new RestClient(url), DateTime.Now),
                (url, entry) => Tuple.Create(entry.Item1, DateTime.Now)).Item1;
        }

        protected virtual RestRequest InitRequest(string url, Method method = Method.GET)
        {
            var request = new RestRequest(url, method)
            {
                RequestFormat = DataFormat.Json
            };
            request.AddHeader("Accept", "application/json");
            if (!string.IsNullOrEmpty(Authorization))
            {
                request.AddHeader("Authorization", Authorization);
            }

            return request;
        }

        /// <summary>
        /// The Authorization header InitRequest sends: the token as it is, or with the scheme a
        /// service wants in front of it.
        /// </summary>
        protected virtual string Authorization => Token;

        protected virtual T ExecuteRequest<T>(RestRequest request)
        {
            string content = ExecuteRequest(request);
            if (typeof(T) == typeof(string))
            {
                return (T)(object)content;
            }

            return JsonConvert.DeserializeObject<T>(content);
        }

        /// <summary>
        /// Returns the response body. A 401 gives ApiUnauthorizedException; any other failure gives
        /// ApiException whose inner exception carries the response body.
        /// </summary>
        public string ExecuteRequest(RestRequest request)
        {
            IRestResponse response = GetClient().Execute(request);
            string resource = HideToken(request.Resource);

            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new ApiUnauthorizedException("Request '{0} {1}{2}' is not authorized", request.Method, BaseUrl, resource);
            }

            if (response.ErrorException != null || (int)response.StatusCode < 200 || (int)response.StatusCode >= 300)
            {
                throw new ApiException(new Exception(string.IsNullOrEmpty(response.Content) ? response.ErrorMessage : response.Content),
                    "Request '{0} {1}{2}' failed. status:'{3}'", request.Method, BaseUrl, resource, response.StatusCode);
            }

            return response.Content;
        }

        /// <summary>
        /// Runs the call up to the given number of times, waiting between tries; an unauthorized
        /// answer is not retried. The last failure is rethrown.
        /// </summary>
        public T ExecuteWithRetry<T>(RestRequest request, Func<T> execute, int attempts, int delayMilliseconds)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    return execute();
                }
                catch (Exception e) when (attempt < attempts && !(e is ApiUnauthorizedException))
                {
                    Log.Warn("BaseApi.ExecuteWithRetry(). Attempt {0} of {1} failed. resource:'{2}'. message:'{3}'", attempt, attempts, HideToken(request.Resource), e.Message);
                    Thread.Sleep(delayMilliseconds);
                }
            }
        }

        private static string HideToken(string resource)
        {
            return resource == null ? null : Regex.Replace(resource, "token=[^& ]*", "token=...");
        }

        private static void CleanupClients(object state)
        {
            foreach (var entry in clients.Where(pair => DateTime.Now - pair.Value.Item2 > ClientLifetime).ToList())
            {
                clients.TryRemove(entry.Key, out _);
            }
        }
    }
}
