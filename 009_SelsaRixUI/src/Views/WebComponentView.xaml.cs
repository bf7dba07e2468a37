/*
 * Hosts a WebView2 control and, when the configuration allows browser selection, relays part
 * selections between the page and the host through a highlight manager. On the first Loaded event
 * the WebView2 runtime is created with configFolderPath as its user-data folder, and a URL set
 * before then is cached and replayed once the core exists. Initialization failures go to
 * errorViewSetter. New-window requests open http and https links in the default browser instead.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.GarmeTia;
using System.Linq;
using System.Windows.Controls;
using System.Collections.Generic;
using SelsaRix.UI.Properties;

namespace SelsaRix.UI.Views
{
    public partial class WebComponentView : IDisposable
    {
        private readonly string configFolderPath;
        private readonly Action<string> errorViewSetter;
        private readonly ConfigurationModel configuration;
        private readonly IHighlighManager highlighManager;

        /// <summary>
        /// isLoaded records that initialization ran once, whether it succeeded or not.
        /// isLoadedSuccesfully holds the result, which Dispose checks before touching CoreWebView2.
        /// </summary>
        private bool isLoaded;
        private bool isLoadedSuccesfully;
        /// <summary>
        /// Exception message from a failed initialization, reported again on every later Loaded
        /// event.
        /// </summary>
        private string loadStatus;
        /// <summary>
        /// The URL requested before CoreWebView2 existed. InitializeWebView replays it and then
        /// clears it.
        /// </summary>
        private string cachedUrl;

        public WebComponentView(string configFolderPath, Action<string> errorViewSetter, IHighlighManager highlighManager,
            ConfigurationModel configuration)
        {
            InitializeComponent();
            this.highlighManager = highlighManager;
            this.configuration = configuration;
            this.configFolderPath = configFolderPath;
            this.errorViewSetter = errorViewSetter;

            Loaded += OnWebComponentViewLoaded;
        }

        public void Dispose()
        {
            // NewWindowRequested is removed only after a successful initialization, when
            // CoreWebView2 is known to exist.
            if (isLoadedSuccesfully)
            {
                selsaRixWebComponent.CoreWebView2.NewWindowRequested -= OnCoreWebView2NewWindowRequested;
            }

            selsaRixWebComponent.WebMessageReceived -= OnWebMessageReceived;
            selsaRixWebComponent.Dispose();
            Loaded -= OnWebComponentViewLoaded;
        }

        public void SetUrl(string url, bool isDirty = false)
        {
            // Before WebView2 is ready, only the latest URL is kept. A second early call
            // overwrites the first, and isDirty is dropped.
            if (selsaRixWebComponent.CoreWebView2 == null)
            {
                cachedUrl = url;
                return;
            }

            selsaRixWebComponent.Source = new Uri(url);

            if (configuration.AllowBrowserSelection)
            {
                // Refresh receives a callback that runs selection scripts in the page.
                highlighManager?.Refresh(s => ExecuteScript(s));
            }

            // Uri.Equals accepts a string and compares it as a URI. Setting Source to an equal Uri
            // raises no property change, so isDirty forces a reload through Navigate.
            if (selsaRixWebComponent.Source.Equals(url) && isDirty)
            {
                selsaRixWebComponent.CoreWebView2.Navigate(url);
            }
        }

        private async void OnWebComponentViewLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Initialization runs once. Later Loaded events only re-report a stored failure.
                // Errors are passed to errorViewSetter rather than thrown from this async void
                // handler.
                if (!isLoaded)
                {

                    var isLoaded = await InitializeWebView();
                    this.isLoaded = true;
                    isLoadedSuccesfully = isLoaded;
                }

                if (!isLoadedSuccesfully)
                {
                    errorViewSetter(loadStatus);
                }
            }
            catch (Exception exception)
            {
                errorViewSetter?.Invoke(exception.Message);
            }
        }

        private async Task<bool> InitializeWebView()
        {
            try
            {
                if (selsaRixWebComponent.CoreWebView2 == null)
                {
                    // ConfigureAwait(true) keeps the continuations on the UI thread, where
                    // WebView2 must be accessed.
                    var environment = await CoreWebView2Environment.CreateAsync(null, configFolderPath).ConfigureAwait(true);
                    await selsaRixWebComponent.EnsureCoreWebView2Async(environment).ConfigureAwait(true);
                    selsaRixWebComponent.CoreWebView2.NewWindowRequested += OnCoreWebView2NewWindowRequested;
                    // CoreWebView2 now exists, so this replayed SetUrl navigates instead of
                    // caching again.
                    if (!string.IsNullOrEmpty(cachedUrl))
                    {
                        SetUrl(cachedUrl);
                        cachedUrl = null;
                    }
                }

                return true;
            }
            catch (Exception exception)
            {
                // A failure discards any cached URL, and its message is kept for
                // OnWebComponentViewLoaded to report.
                cachedUrl = null;
                loadStatus = exception.Message;
                return false;
            }
        }

        private void OnCoreWebView2NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            // Only absolute http and https URIs are opened, through the shell's default handler. A
            // mailto or file link, for example, is ignored.
            if (Uri.TryCreate(e.Uri, UriKind.Absolute, out var uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                var startInfo = new ProcessStartInfo
                {
                    FileName = uri.AbsoluteUri,
                    UseShellExecute = true
                };

                var process = new Process
                {
                    StartInfo = startInfo
                };

                process.Start();
            }

            // Marked handled in every case, so WebView2 never opens its own window.
            e.Handled = true;
        }

        private void OnWebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            if (configuration.AllowBrowserSelection)
            {
                // The page posts JSON whose Value array of strings is passed to HighlightItem.
                var wrapper = JsonConvert.DeserializeObject<JsonObject>(e.WebMessageAsJson);
                highlighManager.HighlightItem(wrapper.Value);
            }
        }

        private async void ExecuteScript(List<string> partNumbers)
        {
            if (configuration.AllowBrowserSelection)
            {
                // The first entry is the selected part and the rest are its parents, so the list
                // needs at least one entry. For example, ["A","B","C"] produces
                // __selectRow({"PartNumber":"A","ParentPartNumbers":["B","C"]}).
                var parsed = new JsonArratWrapper
                {
                    PartNumber = partNumbers.First(),
                    ParentPartNumbers = partNumbers.Skip(1).ToList()
                };

                var json = JsonConvert.SerializeObject(parsed);
                var script = $"__selectRow({json})";
                await selsaRixWebComponent.CoreWebView2.ExecuteScriptAsync(script);
            }
        }

        private async void ExecuteScript(string partNumber)
        {
            if (configuration.AllowBrowserSelection)
            {
                // Serializing the string yields a quoted, escaped JavaScript literal. For example,
                // ab"c becomes "ab\"c".
                var script = $"selectRow({JsonConvert.SerializeObject(partNumber)})";
                await selsaRixWebComponent.CoreWebView2.ExecuteScriptAsync(script);
            }
        }

        public class JsonArratWrapper
        {
            public string PartNumber { get; set; }

            public List<string> ParentPartNumbers { get; set; }
        }

        public class JsonObject
        {
            public List<string> Value { get; set; }
        }

        /// <summary>
        /// With browser selection on, this loads the app URL derived from the API URL. It also
        /// registers the grid-events script to run in every document created afterwards.
        /// </summary>
        private async void selsaRixWebComponent_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            if (configuration.AllowBrowserSelection)
            {
                var url = Utils.GetAppUrlByApiUrl(configuration.UrlApi);
                selsaRixWebComponent.Source = new Uri(url);
                var scrtipt = Properties.Resources.GridEventsHandler;
                await selsaRixWebComponent.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(scrtipt);
            }
        }
    }
}
