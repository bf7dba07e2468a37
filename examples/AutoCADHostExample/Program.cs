// Example of the host's part for the 004 add-in (SelsaRix.AutoCADElectrical) on the plain AutoCAD stand-in
// (stubs/AutoCAD): makes a small Electrical project, opens a drawing, points the add-in's configuration at the
// SelsaRix API replacement, loads the add-in and runs its commands the way AutoCAD would, printing what each did.
// Usage: xvfb-run -a mono AutoCADHostExample.exe [apiUrl] [projectFolder]   (apiUrl defaults to SELSARIX_API_URL)
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Electrical.Project;
using Autodesk.Windows;
using SelsaRix.AutoCADElectrical;
using SelsaRix.ConfigurationStore;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.InternalLogger;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace AutoCADHostExample
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            var apiUrl = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("SELSARIX_API_URL");
            if (string.IsNullOrEmpty(apiUrl))
            {
                Console.Error.WriteLine("usage: AutoCADHostExample.exe <SelsaRix API url> [project folder]  (or set SELSARIX_API_URL)");
                return 2;
            }

            var folder = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "AutoCADHostExample", "Demo"));
            var project = CreateProject(folder);
            Console.WriteLine("Project: " + project);

            // The user's settings: API address and sign-in, as the settings window would save them.
            var store = new ConfigurationStore<ConfigurationModelAutoCADElectrical>();
            var configuration = store.GetConfiguration();
            configuration.UrlApi = apiUrl;
            configuration.UserLogin = "host.example@selsarix.test";
            configuration.UserPassword = "example";
            configuration.LogLevel = 1;
            store.SaveConfiguration(configuration);
            Console.WriteLine("Configuration: " + store.ConfigurationFullFilePath);

            // AutoCAD opens a drawing and Electrical makes the project active.
            var document = Application.DocumentManager.Open(Path.Combine(folder, "Sheet1.dwg"));
            ProjectManager.GetInstance().SetActiveProject(project);

            // Message boxes are modal: a timer reads and closes them as a user would.
            using (var closer = new Timer { Interval = 200 })
            {
                closer.Tick += (s, e) =>
                {
                    foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList())
                    {
                        Console.WriteLine("  [dialog closed] " + form.Text + ": " + Texts(form));
                        form.Close();
                    }
                };
                closer.Start();

                var addIn = new AutoCADAddInApplicationServer();
                Step("Initialize", addIn.Initialize);
                Step("first Idle (ribbon)", Application.RaiseIdle);
                foreach (var tab in ComponentManager.Ribbon.Tabs)
                {
                    foreach (var panel in tab.Panels)
                    {
                        Console.WriteLine($"  ribbon tab '{tab.Title}' panel '{panel.Source.Title}': {panel.Source.Items.Count} button(s) " +
                                          string.Join(", ", panel.Source.Items.Select(b => $"'{b.Text}'->'{b.CommandParameter}'")));
                    }
                }

                foreach (var command in new[] { "LOCATE", "BOM", "GENERATE_PART_NUMBERS", "SETTINGS", "UPDATE" })
                {
                    Step(command, () => document.SendStringToExecute(command + " ", true, false, false));
                }

                // AutoCAD saves the open drawing when it closes, then unloads the add-in.
                document.Database.SaveAs(document.Name, DwgVersion.Current);
                Step("Terminate", addIn.Terminate);
            }

            Console.WriteLine("Sent to the command line: " + string.Join(" | ", document.SentStrings.Select(s => "'" + s + "'")));
            return 0;
        }

        /// <summary>
        /// Runs one host call and prints the log lines it wrote and how it ended.
        /// </summary>
        private static void Step(string name, Action action)
        {
            Console.WriteLine("== " + name);
            var start = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            try
            {
                action();
                Console.WriteLine("  returned");
            }
            catch (Exception e)
            {
                Console.WriteLine("  threw " + e.GetType().Name + ": " + e.Message);
                for (var inner = e.InnerException; inner != null; inner = inner.InnerException)
                {
                    Console.WriteLine("    inner " + inner.GetType().Name + ": " + inner.Message);
                }
                if (e is FileNotFoundException || e is TypeLoadException || e.InnerException is FileNotFoundException)
                {
                    Console.WriteLine("  (a WPF type on this path: WPF can't be loaded under Mono)");
                }
            }

            // The add-in's log lines written during the call (Initialize moves the log to the configuration folder).
            var log = Log.GetLogFilePath();
            var lines = File.Exists(log) ? File.ReadAllLines(log) : new string[0];
            foreach (var line in lines.Where(l => l.Length > 23 && l[4] == '-' && string.CompareOrdinal(l.Substring(0, 23), start) >= 0))
            {
                Console.WriteLine("  log: " + line);
            }
        }

        /// <summary>
        /// A project folder with its .wdp (header lines, then the drawings) and two drawings in the
        /// stand-in's format; X1 is a terminal strip, and the block without MFG is no part.
        /// </summary>
        private static string CreateProject(string folder)
        {
            Directory.CreateDirectory(folder);
            var project = Path.Combine(folder, "Demo.wdp");
            File.WriteAllLines(project, new[] { "+[1]Demo machine", "+[2]Control cabinet", "Sheet1.dwg", "Sheet2.dwg" });
            File.WriteAllLines(Path.Combine(folder, "Sheet1.dwg"), new[]
            {
                "AUTHOR\tAnn",
                "PROPERTY\tRevision\tA",
                "BLOCK\tTAG1=K1\tMFG=ABB\tCAT=AF09-30\tDESC1=Contactor",
                "BLOCK\tTAG1=Q1\tMFG=ABB\tCAT=MS116\tDESC1=Motor breaker",
                "BLOCK\tTAGSTRIP=X1\tMFG=PHOENIX\tCAT=UT2.5\tLINKTERM=L1",
                "BLOCK\tTAG1=H1\tDESC1=Lamp without catalog data",
                "BLOCK"
            });
            File.WriteAllLines(Path.Combine(folder, "Sheet2.dwg"), new[]
            {
                "AUTHOR\tBen",
                "BLOCK\tTAG1=K1\tMFG=ABB\tCAT=AF09-30\tDESC1=Contactor",
                "BLOCK\tTAG1=S1\tMFG=SCHNEIDER\tCAT=XB4-BA\tDESC1=Push button",
                "BLOCK\tTAGSTRIP=X1\tMFG=PHOENIX\tCAT=UT2.5\tLINKTERM=L2"
            });
            return project;
        }

        private static string Texts(Control control)
        {
            return string.Join(" ", control.Controls.Cast<Control>().Select(c => (c.Text + " " + Texts(c)).Trim()).Where(t => t.Length > 0));
        }
    }
}
