using System;

namespace SelsaRix.Tests
{
    /// <summary>
    /// Where the tests find the SelsaRix API replacement (stubs/SelsaRixApi): the URL in SELSARIX_API_URL,
    /// set by .ci/run after it starts `mono stubs/SelsaRixApi/bin/Debug/net48/SelsaRixApi.exe &lt;port&gt;`.
    /// </summary>
    public static class ApiServer
    {
        public static string Url
        {
            get
            {
                var url = Environment.GetEnvironmentVariable("SELSARIX_API_URL");
                if (string.IsNullOrEmpty(url))
                    throw new InvalidOperationException("SELSARIX_API_URL is not set. Start `mono stubs/SelsaRixApi/bin/Debug/net48/SelsaRixApi.exe <port>` and set SELSARIX_API_URL to the URL it prints.");
                return url;
            }
        }
    }
}
