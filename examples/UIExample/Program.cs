// Example host of the SelsaRix UI library: opens the WinForms screens that no add-in in this
// repository opens (CategorySelectorForm, SemanticForm, the BoMSettings, ItemNumberControl and
// StepFormatSelector panels and FolderBrowserControl) on the Altium configuration loaded through
// ConfigurationStore.
//
//   UIExample.exe [--api URL] [--login NAME] [--close-after SECONDS]
//
// --api (or env SELSARIX_API_URL) points the configuration at a SelsaRix API, such as the
// replacement server in stubs/SelsaRixApi; --close-after closes each screen after that many seconds.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SelsaRix.ConfigurationStore;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.GarmeTia;
using SelsaRix.UI.Controls;
using SelsaRix.UI.Forms;

namespace UIExample
{
    public static class Program
    {
        private static int closeAfterMs;

        [STAThread]
        public static void Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                options[args[i]] = args[i + 1];
            }

            closeAfterMs = options.TryGetValue("--close-after", out var seconds) ? (int)(double.Parse(seconds) * 1000) : 0;
            Application.EnableVisualStyles();

            var store = new ConfigurationStore<ConfigurationModelAltium>();
            var configuration = store.GetConfiguration();
            var apiUrl = options.TryGetValue("--api", out var url) ? url : Environment.GetEnvironmentVariable("SELSARIX_API_URL");
            if (!string.IsNullOrEmpty(apiUrl))
            {
                configuration.UrlApi = apiUrl;
            }

            if (options.TryGetValue("--login", out var login))
            {
                configuration.UserLogin = login;
                configuration.UserPassword = "example";
            }

            configuration.Templates = configuration.Templates ?? new List<BOMTemplate>();
            Console.WriteLine($"Configuration {store.ConfigurationFullFilePath}, API {configuration.UrlApi}, user {configuration.UserLogin}");
            var api = new SelsaRixWebService(configuration.UserLogin, configuration.UserPassword, configuration.UrlApi);
            try
            {
                // A host signs in before it opens screens that read from SelsaRix.
                api.Authorize(configuration.UserLogin, configuration.UserPassword, configuration.UrlApi, "Name: UI example, Version: " + Utils.GetExtractorVersion());
            }
            catch (Exception ex)
            {
                Console.WriteLine("Sign-in failed: " + ex.Message);
            }

            // Category mapping: the properties are those a CAD document would offer.
            var properties = new List<string> { "Category", "Description", "Manufacturer", "Part Number" };
            Show(new CategorySelectorForm(configuration, api, properties));

            Show(new SemanticForm(0, configuration, "Altium", "[SelsaRix]", () => store.SaveConfiguration(configuration)));

            Show(SettingsForm(new BoMSettings(), configuration, api, () => store.SaveConfiguration(configuration)));

            Show(SettingsForm(new ItemNumberControl(), configuration, api, () => store.SaveConfiguration(configuration)));

            Show(SettingsForm(new StepFormatSelector(), configuration, api, () => store.SaveConfiguration(configuration)));

            // The folder tree opens at the user's folder; each folder chosen is printed.
            var folders = new FolderBrowserControl { Dock = DockStyle.Fill };
            folders.SelecttionChanged += (control, path) => Console.WriteLine("Selected folder: " + path);
            folders.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var browser = new Form { Text = "[SelsaRix]: Choose a folder", Size = new System.Drawing.Size(400, 500) };
            browser.Controls.Add(folders);
            Show(browser);
        }

        /// <summary>
        /// A settings window holding one settings panel; Save writes the panel back and saves the
        /// configuration.
        /// </summary>
        private static Form SettingsForm(BaseControl panel, ConfigurationModel configuration, SelsaRixWebService api, Action save)
        {
            panel.Configuration = configuration;
            panel.Api = api;
            panel.Dock = DockStyle.Fill;
            panel.setter = newApi => panel.Api = newApi;
            var form = new Form { Text = "[SelsaRix]: Settings", AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
            var btnSave = new Button { Text = "Save", Dock = DockStyle.Bottom };
            btnSave.Click += (s, e) =>
            {
                if (panel.SaveFormData())
                {
                    save();
                    form.Close();
                }
            };
            form.Controls.Add(panel);
            form.Controls.Add(btnSave);
            form.Shown += (s, e) => panel.FillFormData();
            return form;
        }

        private static void Show(Form form)
        {
            if (closeAfterMs > 0)
            {
                // Closes the screen and any message it opened, newest first.
                var timer = new Timer { Interval = closeAfterMs };
                timer.Tick += (s, e) =>
                {
                    foreach (var open in Application.OpenForms.Cast<Form>().Reverse().ToList())
                    {
                        // Ends the modal loop without a close request, which would validate
                        // (and so sign in again from) the settings panel.
                        open.DialogResult = DialogResult.Cancel;
                    }
                };
                // Started before ShowDialog: a screen may open a message while it loads.
                timer.Start();
                form.FormClosed += (s, e) => timer.Dispose();
            }

            form.Shown += (s, e) => Console.WriteLine($"Opened {form.GetType().Name}: {form.Text}");
            form.FormClosed += (s, e) => Console.WriteLine($"Closed {form.GetType().Name}");
            form.ShowDialog();
            form.Dispose();
        }
    }
}
