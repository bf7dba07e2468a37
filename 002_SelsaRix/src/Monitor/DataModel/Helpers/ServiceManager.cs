using System;
using System.Threading.Tasks;
using System.Timers;
using System.ServiceModel;
using SelsaRix.Monitor.Properties;
using SelsaRix.Monitor.UploaderServiceReference;

namespace SelsaRix.Monitor.DataModel.Helpers
{
    public static class ServiceManager
    {
        private static readonly string serviceAddress;
        private static readonly Timer timer;
        private static UploaderServiceClient uploaderService;

        /// <summary>
        /// Runs on first use of the class and opens the pipe connection before any poll starts.
        /// </summary>
        static ServiceManager()
        {
            serviceAddress = Resources.ServiceAddress;
            timer = new Timer(1000);
            InitializeService();
        }

        private static void InitializeService()
        {
            try
            {
                // A client that is created, opening or opened is reused; only a closed or faulted
                // one is replaced.
                if (uploaderService != null)
                {
                    if (uploaderService.State == CommunicationState.Created ||
                        uploaderService.State == CommunicationState.Opening || 
                        uploaderService.State == CommunicationState.Opened)
                    {
                        return;
                    }
                }

                var binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                binding.MaxBufferSize = int.MaxValue;
                binding.MaxReceivedMessageSize = 2147483647;
                var endpoint = new EndpointAddress(serviceAddress);
                uploaderService = new UploaderServiceClient(binding, endpoint);
                uploaderService.Open();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Each call adds another Elapsed handler, so calling it twice makes every tick poll twice.
        /// </summary>
        public static void StartMonitoring(Func<GetUploadsState, Task> callback)
        {
            timer.Elapsed += async (sender, e) =>
            {
                // The timer is stopped while a poll runs and restarted in finally, so polls never
                // overlap even if a call takes over a second.
                StopTimer();
                try
                {
                    // Reconnects only after reporting null, so the window shows the service as
                    // unavailable before the next attempt.
                    if (uploaderService == null || uploaderService.State != CommunicationState.Opened)
                    {
                        await callback(null);
                        InitializeService();
                        return;
                    }

                    var state = await uploaderService.GetUploadsAsync();
                    // A reply with neither data nor files is dropped without calling back, so the
                    // window keeps its last shown state.
                    if (state == null || state.data == null && state.files == null)
                    {
                        return;
                    }

                    await callback(state);
                }
                catch (Exception ex)
                {
                    await callback(null);
                }
                finally
                {
                    StartTimer();
                }
            };
            StartTimer();
        }

        public static void SetActiveState(bool state, Action callback)
        {
            // Returns without calling back when the service is not connected, so callers cannot
            // tell it was skipped.
            if (uploaderService == null || uploaderService.State != CommunicationState.Opened)
            {
                return;
            }
            uploaderService.SetActiveState(state);

            callback?.Invoke();
        }

        public static async Task ClearAndUpdate()
        {
            if (uploaderService == null || uploaderService.State != CommunicationState.Opened)
            {
                return;
            }

            await uploaderService.ClearUploadsDataAsync();
        }

        public static void StartTimer()
        {
            timer.Start();
        }
        public static void StopTimer()
        {
            timer.Stop();
        }

        public static void CloseServiceConnection()
        {
            StopTimer();
            timer.Dispose();
            try
            {
                // Close is skipped on a faulted channel, and Abort in finally runs whatever Close
                // did.
                if (uploaderService?.State != CommunicationState.Faulted) { uploaderService?.Close(); }
            }
            catch { }
            finally
            {
                if (uploaderService?.State != CommunicationState.Faulted) { uploaderService?.Abort(); }
                // Cleared so later calls see no client and return early.
                uploaderService = null;
            }
        }
    }
}
