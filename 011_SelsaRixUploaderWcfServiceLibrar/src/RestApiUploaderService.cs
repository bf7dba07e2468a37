/*
 * Starts a self-hosted Nancy REST server on localhost at a TCP port that is kept in the 64-bit
 * HKLM registry view between runs. Init asks GetFreeTcpPort for a port, which reads the stored
 * value, checks it against the machine's active TCP connections and listeners, and otherwise falls
 * back to a default or an OS-assigned port, writing any new choice back to the registry. The
 * started host is held in a static field, so Stop only has something to stop after Init has
 * assigned it.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using Nancy.Hosting.Self;
using SelsaRix.InternalLogger;
using TcpListener = System.Net.Sockets.TcpListener;

namespace SelsaRix.UploaderWcfServiceLibrary
{
    public class RestApiUploaderService
    {
        /// <summary>
        /// Shared by Init and Stop; stays null if the NancyHost constructor throws.
        /// </summary>
        private static NancyHost nancyHost;

        public static void Init()
        {
            Log.Info("RestApiUploaderService.Init(). Setting up rest api server.");

            // Any failure, from port lookup through Start, is logged and swallowed, so callers get
            // no exception and the server is simply not running.
            try
            {
                var port = GetFreeTcpPort();
                Log.Info("RestApiUploaderService.Init(). Resolve tcp port '{0}' for rest server.", port);
                nancyHost = new NancyHost(new Uri(string.Format("http://localhost:{0}", port)));
                nancyHost.Start();

            }
            catch (Exception e)
            {
                Log.Error("RestApiUploaderService.Init(). Failed to set up rest api server. Message '{0}'", e.Message);
            }
        }

        public static void Stop()
        {
            // The null-conditional makes this a no-op when Init never assigned a host.
            nancyHost?.Stop();
        }

        //https://stackoverflow.com/questions/130617/how-do-you-find-a-random-open-tcp-port-in-net-c
        private static int GetFreeTcpPort()
        {
            Log.Info("RestApiUploaderService.GetFreeTcpPort(). Attempting to get free tcp port.");

            // Tried only when the registry holds no port; for example, if 9664 is free it is used
            // and stored, otherwise an OS-chosen port is stored instead.
            const int DefaultPort = 9664;
            // -1 means the key or value could not be read.
            var port = ReadPortFromTheRegistry();
            if (port == -1)
            {
                Log.Info("RestApiUploaderService.GetFreeTcpPort(). Port does not yet exist in registry.");

                var resolvedPort = IsPortOpen(DefaultPort) ? DefaultPort : GetOpenPort();
                WritePortIntoRegistry(resolvedPort);
                Log.Info("RestApiUploaderService.GetFreeTcpPort(). Resolved port '{0}'.", resolvedPort);
                return resolvedPort;
            }

            // A stored port now held by another process is replaced and the replacement is
            // persisted, so the next run tries it first.
            if (!IsPortOpen(port))
            {
                Log.Info("RestApiUploaderService.GetFreeTcpPort(). Previous port is not available.");

                port = GetOpenPort();
                WritePortIntoRegistry(port);
                Log.Info("RestApiUploaderService.GetFreeTcpPort(). New port is '{0}'.", port);

            }

            return port;
        }

        private static int GetOpenPort()
        {
            // Binding to port 0 makes the OS pick a free ephemeral port on loopback.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            // Stopping releases the port so the Nancy host can bind it right after.
            l.Stop();
            return port;
        }

        /// <summary>
        /// Returns true only if no active connection uses the port locally and no listener is bound
        /// to it, on any local address.
        /// </summary>
        private static bool IsPortOpen(int port)
        {
            // Evaluate current system tcp connections. This is the same information provided
            // by the netstat command line application, just in .Net strongly-typed object
            // form.  We will look through the list, and if our port we would like to use
            // in our TcpClient is occupied, we will set isAvailable to false.
            var isAvailable = true;
            var ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            foreach (var tcpI in ipGlobalProperties.GetActiveTcpConnections())
            {
                if (tcpI.LocalEndPoint.Port == port)
                {
                    isAvailable = false;
                    break;
                }
            }

            if (isAvailable)
            {
                foreach (var listener in ipGlobalProperties.GetActiveTcpListeners())
                {
                    if (listener.Port == port)
                    {
                        isAvailable = false;
                        break;
                    }
                }
            }

            return isAvailable;
        }

        private static int ReadPortFromTheRegistry()
        {
            //https://www.codeproject.com/articles/1044947/settings-in-registry-using-csharp
            try
            {
                using (var hklm64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    using (var rk = hklm64.OpenSubKey(@"SOFTWARE\SelsaRix\SelsaRixWindowsService"))
                    {
                        // If the subkey is missing rk is null, and if the value is missing the
                        // unboxing cast gets null; both throw and end in the catch, which yields
                        // -1.
                        return (int)rk.GetValue("SelsaRix_Port");
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("RestApiUploaderService.WritePortIntoRegistry(). Failed to read port from registry, message '{0}'", e.Message);
            }

            return -1;
        }

        private static void WritePortIntoRegistry(int port)
        {
            try
            {
                using (var hklm64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    // If the subkey does not exist OpenSubKey returns null and SetValue throws;
                    // the error is only logged, so the chosen port is used this run but not
                    // remembered.
                    using (var rk = hklm64.OpenSubKey(@"SOFTWARE\SelsaRix\SelsaRixWindowsService", true))
                    {
                        // Write a new value
                        rk.SetValue("SelsaRix_Port", port);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("RestApiUploaderService.WritePortIntoRegistry(). Failed to write port into registry, message '{0}'", e.Message);
            }
        }
    }

}
