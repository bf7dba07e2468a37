// Example host of the add-in 001 GalroZo on the plain host stand-in (stubs/AltiumHost): it does the host's
// part only. It builds a small design in the stand-in, points the add-in's configuration at a SelsaRix API,
// then asks the add-in's Commands for the state of each menu command per focused document kind and runs
// each command, as the host does from its menu, and finally raises the host's shutdown notification.
//
//   AltiumHostExample.exe [API URL]          (default: env SELSARIX_API_URL)
//
// Run it under Xvfb (`MONO_IOMAP=all xvfb-run -a mono AltiumHostExample.exe http://127.0.0.1:PORT/`):
// message boxes the add-in shows are printed and closed after a moment. Under Mono a command whose code
// names a WPF type (a WPF window or a class holding one) stops with FileNotFoundException before it starts;
// the example prints that.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SelsaRix.ConfigurationStore;
using SelsaRix.ConfigurationStore.Models;

namespace AltiumHostExample
{
    public static class Program
    {
        private static readonly string[] CommandNames =
            { "LocateBOM", "CreateBOM", "CreateCatalog", "GeneratePartNumber", "Configure", "WorkspaceManager", "UpdateExtractorAddIn" };

        [STAThread]
        public static int Main(string[] args)
        {
            var apiUrl = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("SELSARIX_API_URL");
            if (string.IsNullOrEmpty(apiUrl))
            {
                Console.Error.WriteLine("usage: AltiumHostExample.exe <SelsaRix API URL>   (or set SELSARIX_API_URL)");
                return 2;
            }

            // The add-in reads its configuration from the store, and the login/password it holds sign it in.
            var store = new ConfigurationStore<ConfigurationModelAltium>();
            var configuration = store.GetConfiguration();
            configuration.UrlApi = apiUrl;
            configuration.UserLogin = "altium-host@example.com";
            configuration.UserPassword = "example";
            store.SaveConfiguration(configuration);
            Console.WriteLine($"Configuration {store.ConfigurationFullFilePath}: API {apiUrl}, user {configuration.UserLogin}");

            var design = BuildDesign(Path.Combine(Path.GetTempPath(), "AltiumHostExample"));

            // What the host's menu shows: each command's enabled state for each focused document kind.
            Console.WriteLine();
            Console.WriteLine("Enabled per focused document (GetState_X):");
            Console.WriteLine("  " + "command".PadRight(22) + string.Join("", design.Select(d => d.Item1.PadRight(12))));
            foreach (var name in CommandNames)
            {
                var row = "  " + name.PadRight(22);
                foreach (var focus in design)
                {
                    DXP.GlobalVars.DXPWorkSpace.FocusedDocument = focus.Item2;
                    row += Call("GetState_" + name, out var enabled, out var error) ? (enabled ? "on" : "off").PadRight(12) : error.PadRight(12);
                }
                Console.WriteLine(row);
            }

            // Each command run as the host runs it from the menu, with a document of the kind it is for in focus.
            Console.WriteLine();
            Run("LocateBOM", design, "SCH");
            Run("CreateBOM", design, "SCH");
            Run("CreateCatalog", design, "SCHLIB");
            Run("CreateCatalog", design, "DATABASELIB");
            Run("CreateCatalog", design, "INTLIBRARY");
            Run("GeneratePartNumber", design, "SCH");
            Run("Configure", design, "SCH");
            Run("WorkspaceManager", design, "SCH");
            Run("UpdateExtractorAddIn", design, "SCH");

            var handlers = DXP.GlobalVars.Client.Handlers.Count;
            DXP.GlobalVars.Client.Notify("altium.dxp.shutdown");
            Console.WriteLine($"Shutdown notification delivered to {handlers} handler(s) of the add-in.");
            return 0;
        }

        /// <summary>
        /// The design: a project with two sheets (the second a sub-sheet of the first) whose components carry
        /// part numbers, a variant with a not fitted part, a schematic library, an integrated library and a
        /// database library. Returns the documents the host can focus, by kind ("none" for no document).
        /// </summary>
        private static Tuple<string, EDP.IDocument>[] BuildDesign(string folder)
        {
            Directory.CreateDirectory(folder);
            // The host names files by Windows paths; MONO_IOMAP=all lets the add-in reach them.
            string File(string name)
            {
                var path = Path.Combine(folder, name);
                System.IO.File.WriteAllText(path, string.Empty);
                return path.Replace('/', '\\');
            }

            DXP.GlobalVars.Client = new DXP.Client { MainWindowHandle = 0, ProductVersion = "Version 23.1" };
            var ws = DXP.GlobalVars.DXPWorkSpace = new DXP.Workspace();
            var server = new SCH.SchematicServer();
            SCH.GlobalVars.SchServer = server;
            var libraries = (SCH.IntegratedLibraryManager)EDP.Utils.LibraryManager;

            var schLib = libraries.AddLibrary(server.AddDocument(new SCH.SchLib(File("Passives.SchLib"))));
            var res = schLib.AddComponent(new SCH.SchComponent("RES", "Passives.SchLib"));
            res.AddParameter("Value", "10k");
            var cap = schLib.AddComponent(new SCH.SchComponent("CAP", "Passives.SchLib"));
            cap.AddParameter("Value", "100n");
            var schLibDocument = new EDP.Document(schLib.FullPath, "SCHLIB");
            schLibDocument.AddComponent(EDP.Component.FromSch(res, "RES"));
            schLibDocument.AddComponent(EDP.Component.FromSch(cap, "CAP"));

            var intLib = libraries.AddLibrary(server.AddDocument(new SCH.SchLib(File("Connectors.IntLib"))), SCH.TLibraryType.eLibrary_IntLib);
            intLib.AddComponent(new SCH.SchComponent("HDR2", "Connectors.IntLib")).AddParameter("Pitch", "2.54mm");
            var intLibDocument = new EDP.Document(intLib.FullPath, "INTLIBRARY");

            var dbLibPath = File("Parts.DbLib");
            var dbLib = new EDP.DatabaseLibDocument("Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + File("Parts.accdb"));
            libraries.AddLibrary(dbLibPath, dbLib);
            dbLib.AddTable("Resistors", "Part Number", "Value", "Footprint").AddRow("DB-R1", "1k", "0603").AddRow("DB-R2", "2k2", "0603");
            dbLib.AddTable("Capacitors", "Part Number", "Value").AddRow("DB-C1", "1u");
            var dbLibDocument = new EDP.Document(dbLibPath, "DATABASELIB");

            var project = ws.AddProject(new EDP.Project(File("Board.PrjPcb")));
            project.AddParameter("Board Part Number", "BRD-100");
            var sheet1 = project.AddDocument(new EDP.Document(File("Main.SchDoc"), "SCH"));
            var sheet2 = project.AddDocument(sheet1.AddChild(new EDP.Document(File("Power.SchDoc"), "SCH")));
            var pcb = project.AddDocument(new EDP.Document(File("Board.PcbDoc"), "PCB"));
            var sch1 = server.AddDocument(new SCH.SchSheet(sheet1.FullPath));
            var sch2 = server.AddDocument(new SCH.SchSheet(sheet2.FullPath));
            sch1.AddParameter("Title", "Main");
            Place(sheet1, sch1, "R1", "RES", "PN-RES-10K", "U1");
            Place(sheet1, sch1, "R2", "RES", "PN-RES-10K", "U2");
            Place(sheet2, sch2, "C1", "CAP", "PN-CAP-100N", "U3");
            Place(sheet2, sch2, "R3", "RES", "PN-RES-10K", "U4");
            project.AddVariant("Low cost").AddVariation("R3", EDP.TVariationKind.eVariation_NotFitted);

            ws.Documents.AddRange(new EDP.IDocument[] { schLibDocument, intLibDocument, dbLibDocument });
            return new[]
            {
                Tuple.Create("none", (EDP.IDocument)null), Tuple.Create("SCH", (EDP.IDocument)sheet1), Tuple.Create("PCB", (EDP.IDocument)pcb),
                Tuple.Create("SCHLIB", (EDP.IDocument)schLibDocument), Tuple.Create("DATABASELIB", (EDP.IDocument)dbLibDocument),
                Tuple.Create("INTLIBRARY", (EDP.IDocument)intLibDocument)
            };
        }

        private static void Place(EDP.Document sheet, SCH.SchSheet schematic, string designator, string libReference, string partNumber, string uniqueId)
        {
            var component = schematic.AddComponent(new SCH.SchComponent(libReference, "Passives.SchLib", uniqueId));
            component.AddParameter("Part Number", partNumber);
            sheet.AddComponent(EDP.Component.FromSch(component, designator));
        }

        private static void Run(string name, Tuple<string, EDP.IDocument>[] design, string focusKind)
        {
            DXP.GlobalVars.DXPWorkSpace.FocusedDocument = design.First(d => d.Item1 == focusKind).Item2;
            Console.WriteLine($"Command_{name} ({focusKind} in focus):");
            var closed = DialogCloser.Run(() =>
            {
                if (Call("Command_" + name, out _, out var error))
                {
                    Console.WriteLine("  ran to its end");
                }
                else
                {
                    Console.WriteLine("  stopped: " + error);
                }
            });
            foreach (var dialog in closed)
            {
                Console.WriteLine("  dialog shown and closed: " + dialog);
            }
        }

        /// <summary>
        /// Calls Commands' method by name with the host's arguments, as the host does for a menu entry. For
        /// GetState_ methods, enabled is the flag after the call (the host passes it in as true).
        /// </summary>
        private static bool Call(string method, out bool enabled, out string error)
        {
            var commands = new Commands();
            var info = typeof(Commands).GetMethod(method);
            var arguments = info.GetParameters().Length == 2
                ? new object[] { null, string.Empty }
                : new object[] { null, string.Empty, true, false, true, string.Empty, string.Empty };
            enabled = false;
            error = null;
            try
            {
                info.Invoke(commands, arguments);
                enabled = arguments.Length > 2 && (bool)arguments[2];
                return true;
            }
            catch (Exception ex)
            {
                var inner = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                // The WPF assemblies are missing under Mono: a method naming a WPF type fails to compile
                // (FileNotFoundException), one naming a class with a WPF-typed field fails to load it (TypeLoadException).
                var wpf = (inner is FileNotFoundException || inner is TypeLoadException) && inner.Message.Contains("PresentationFramework");
                error = wpf ? $"WPF is not available under Mono ({inner.GetType().Name}: {inner.Message})" : inner.GetType().Name + ": " + inner.Message;
                return false;
            }
        }

        /// <summary>
        /// Runs an action while a timer prints and closes the message boxes and forms it opens, as a user would.
        /// </summary>
        private static class DialogCloser
        {
            public static System.Collections.Generic.List<string> Run(Action action)
            {
                var seen = new System.Collections.Generic.List<string>();
                using (var timer = new Timer { Interval = 500 })
                {
                    timer.Tick += (s, e) =>
                    {
                        foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList())
                        {
                            seen.Add(form.Text + ": " + Texts(form));
                            form.Close();
                        }
                    };
                    timer.Start();
                    action();
                }
                return seen;
            }

            private static string Texts(Control control) =>
                string.Join(" ", control.Controls.Cast<Control>().Select(c => (c.Text + " " + Texts(c)).Trim()).Where(t => t.Length > 0));
        }
    }
}
