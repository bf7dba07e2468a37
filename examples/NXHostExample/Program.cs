// Example host of the 007 add-in (ZalroFen): does the NX host's part in the NXOpen stand-in. It builds an
// assembly of two parts, adds the menu buttons NX would read from SelsaRix .men/.rtb files, points the NX
// configuration at a SelsaRix API, calls NXSelsaRixAddIn.Startup, makes the assembly the work part, fires
// each registered menu action (then LOCATE and UPDATE_PROPERTIES again with a single part as work part) and asks
// GetUnloadOption.
//
//   NXHostExample.exe [API URL]        (else env SELSARIX_API_URL; run from the repository root)
//
// Message boxes the actions show are closed after a moment (their text is printed). Under Mono an action
// whose path names a WPF type stops with FileNotFoundException before it starts; that is printed as such.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NXOpen;
using NXOpen.Assemblies;
using NXOpen.MenuBar;
using NXOpen.UF;
using SelsaRix.ConfigurationStore;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.InternalLogger;
using ZalroFen;

namespace NXHostExample
{
    public static class Program
    {
        private static readonly string[] Actions =
        {
            "SELSARIX_LOCATE_ACTION", "SELSARIX_BOM_ACTION", "SELSARIX_SAVE_ITEM_ACTION", "SELSARIX_GENERATE_PART_NUMBER_ACTION",
            "SELSARIX_UPDATE_PROPERTIES_ACTION", "SELSARIX_WM_ACTION", "SELSARIX_SETTINGS_ACTION", "SELSARIX_UPDATE_ACTION"
        };

        [STAThread]
        public static int Main(string[] args)
        {
            var apiUrl = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("SELSARIX_API_URL");
            if (string.IsNullOrEmpty(apiUrl))
            {
                Console.WriteLine("Give the SelsaRix API URL as argument or in SELSARIX_API_URL.");
                return 2;
            }

            // The host: its version, main window, and a design of one assembly with two parts.
            Environment.SetEnvironmentVariable("UGII_FULL_VERSION", "v2212");
            var folder = Path.Combine(Path.GetTempPath(), "NXHostExample");
            Directory.CreateDirectory(folder);
            var assembly = MakePart(folder, "Gearbox", "GB-100", "Gearbox assembly");
            var shaft = MakePart(folder, "Shaft", "SH-200", "Drive shaft");
            var housing = MakePart(folder, "Housing", "HS-300", "Cast housing");
            assembly.ComponentAssembly.RootComponent = new Component(assembly);
            assembly.ComponentAssembly.RootComponent.AddChild(shaft);
            assembly.ComponentAssembly.RootComponent.AddChild(housing);

            // The buttons SelsaRix's menu and ribbon files declare.
            var menuBar = NXOpen.UI.GetUI().MenuBarManager;
            menuBar.AddButton("SELSARIX_BOM_BUTTON");
            menuBar.AddButton("SELSARIX_UPDATE_BUTTON");

            // The add-in's configuration points at the API and holds the sign-in.
            var store = new ConfigurationStore<ConfigurationModelNX>();
            var configuration = store.GetConfiguration();
            configuration.UrlApi = apiUrl;
            configuration.UserLogin = "nx-host@example.org";
            configuration.UserPassword = "example";
            store.SaveConfiguration(configuration);
            Console.WriteLine($"Configuration {store.ConfigurationFullFilePath}: API {configuration.UrlApi}, user {configuration.UserLogin}");

            // Message boxes are modal: a timer in their message loop prints and closes them.
            var closer = new Timer { Interval = 1500 };
            closer.Tick += (s, e) =>
            {
                foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                {
                    Console.WriteLine($"  closing window '{form.Text}': {Texts(form)}");
                    form.Close();
                }
            };
            closer.Start();

            Console.WriteLine("Startup() = " + NXSelsaRixAddIn.Startup());
            Console.WriteLine("Registered applications: " + string.Join(", ", menuBar.Applications));
            Console.WriteLine("Registered actions: " + string.Join(", ", menuBar.ActionNames));

            Session.GetSession().Parts.Work = assembly;
            Console.WriteLine($"Work part {assembly.Name}: ribbons [{string.Join(", ", UFSession.GetUFSession().Ui.Ribbons.Values)}], " +
                $"BOM button {menuBar.GetButtonFromName("SELSARIX_BOM_BUTTON").ButtonAvailability}, update button {menuBar.GetButtonFromName("SELSARIX_UPDATE_BUTTON").ButtonAvailability}");

            foreach (var action in Actions)
            {
                Fire(menuBar, action);
            }

            // The user makes a single part the work part: the part branches of LOCATE and UPDATE_PROPERTIES.
            Session.GetSession().Parts.Work = shaft;
            Console.WriteLine($"Work part {shaft.Name}: BOM button {menuBar.GetButtonFromName("SELSARIX_BOM_BUTTON").ButtonAvailability}");
            Fire(menuBar, "SELSARIX_LOCATE_ACTION");
            Fire(menuBar, "SELSARIX_UPDATE_PROPERTIES_ACTION");

            Console.WriteLine("Attributes of " + assembly.Name + ": " + string.Join("; ", assembly.GetUserAttributes().Select(a => a.Title + "=" + a.StringValue)));
            Console.WriteLine("GetUnloadOption() = " + NXSelsaRixAddIn.GetUnloadOption(""));
            closer.Stop();
            return 0;
        }

        /// <summary>
        /// Fires a menu action as NX does on a click, and prints its outcome and what the add-in logged meanwhile.
        /// </summary>
        private static void Fire(MenuBarManager menuBar, string action)
        {
            Console.WriteLine(action + ":");
            var log = Log.GetLogFilePath();
            var logged = File.Exists(log) ? new FileInfo(log).Length : 0;
            try
            {
                Console.WriteLine("  returned " + menuBar.Fire(action));
            }
            catch (Exception ex) when (ex is FileNotFoundException || ex is TypeLoadException)
            {
                Console.WriteLine("  stopped at a WPF type (no WPF under Mono): " + ex.GetType().Name + ": " + ex.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine("  threw " + ex.GetType().Name + ": " + ex.Message);
            }

            if (File.Exists(log))
            {
                using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    reader.BaseStream.Seek(logged, SeekOrigin.Begin);
                    foreach (var line in reader.ReadToEnd().Split('\n').Where(l => l.Contains("[INFO]") || l.Contains("[WARN]") || l.Contains("[ERROR]")))
                    {
                        Console.WriteLine("  log: " + (line.Length > 220 ? line.Substring(24, 196) + "..." : line.Substring(Math.Min(24, line.Length))).TrimEnd());
                    }
                }
            }
        }

        /// <summary>
        /// A part file on disk with a part number and description, a solid body, a drawing sheet and a
        /// 4x4 preview image.
        /// </summary>
        private static Part MakePart(string folder, string name, string partNumber, string description)
        {
            var path = Path.Combine(folder, name + ".prt");
            File.WriteAllText(path, "NX part " + name);
            var part = new Part(path);
            part.SetUserAttribute(new NXObject.AttributeInformation { Title = "Part Number", StringValue = partNumber, Type = NXObject.AttributeType.String }, Update.Option.Now);
            part.SetUserAttribute(new NXObject.AttributeInformation { Title = "Description", StringValue = description, Type = NXObject.AttributeType.String }, Update.Option.Now);
            part.AddBody(name + " body");
            part.DrawingSheets.Add("Sheet 1");
            part.SetPreviewImage(4, 4, Enumerable.Repeat(unchecked((int)0xFF3366CC), 16).ToArray());
            return part;
        }

        private static string Texts(Control control) =>
            string.Join(" | ", control.Controls.Cast<Control>().SelectMany(c => new[] { c.Text, Texts(c) }).Where(t => !string.IsNullOrWhiteSpace(t)));
    }
}
