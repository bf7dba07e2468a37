using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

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

    /// <summary>
    /// An API replacement of a test's own, started with the given options (e.g. a newer plugin
    /// package) on a free port and stopped on Dispose.
    /// </summary>
    public sealed class ApiReplacement : IDisposable
    {
        private readonly Process process;
        public readonly string Url;

        public ApiReplacement(params string[] options)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/SelsaRixApi/bin/Debug/net48/SelsaRixApi.exe"));
            process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {port} " + string.Join(" ", options.Select(o => $"\"{o}\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            Url = process.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
