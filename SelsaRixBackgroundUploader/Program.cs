// Start of the background uploader service SelsaRixBackgroundUploader: opens UploaderServiceHost and keeps
// it running. Started by the service manager it is a Windows service; from a console, or under Mono, it
// runs until Ctrl+C.
using System;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using Microsoft.Win32;
using SelsaRix.InternalLogger;
using SelsaRix.UploaderWcfServiceLibrary;
using SelsaRix.UploaderWcfServiceLibrary.Session;

namespace SelsaRixBackgroundUploader
{
    public class UploaderWindowsService : ServiceBase
    {
        private UploaderServiceHost host;

        public UploaderWindowsService()
        {
            ServiceName = "SelsaRixBackgroundUploader";
        }

        static void Main()
        {
            var service = new UploaderWindowsService();
            if (!Environment.UserInteractive && Type.GetType("Mono.Runtime") == null)
            {
                Run(service);
                return;
            }

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            service.OnStart(null);
            stop.WaitOne();
            service.OnStop();
        }

        protected override void OnStart(string[] args)
        {
            var dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SelsaRix");
            Directory.CreateDirectory(dataFolder);
            Log.Init(Path.Combine(dataFolder, "BackgroundUploader"), 1);
            Log.Info("SelsaRixBackgroundUploader. Starting.");
            // The service's key, made when missing as the installer would: the REST route publishes its port there.
            using (var hklm64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                hklm64.CreateSubKey(@"SOFTWARE\SelsaRix\SelsaRixWindowsService").Close();
            }

            try
            {
                host = new UploaderServiceHost();
                host.Open();
            }
            catch (Exception e)
            {
                // Under Mono the named-pipe WCF host cannot be built; the queue, the worker and the
                // REST route start without it.
                Log.Error(e, "SelsaRixBackgroundUploader. The WCF host cannot open; the REST route and the worker run without it.");
                if (host == null)
                {
                    UploaderService.Init();
                    RestApiUploaderService.Init();
                }
            }
        }

        protected override void OnStop()
        {
            try
            {
                host?.Close();
            }
            catch (Exception e)
            {
                Log.Warn(e, "SelsaRixBackgroundUploader. The WCF host did not close cleanly.");
            }

            RestApiUploaderService.Stop();
            UploaderService.DisposeResources();
            CommandManager.DisposePusherService();
            ServiceWorker.StopUploadingProcess();
            Log.Info("SelsaRixBackgroundUploader. Stopped.");
        }
    }
}
