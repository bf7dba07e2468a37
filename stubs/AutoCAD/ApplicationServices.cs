// Plain stand-in of the AutoCAD API (ApplicationServices) for running the add-in here; not the real host.
// A host opens a drawing file as the active document with Application.DocumentManager.Open(path), raises the
// Idle event with Application.RaiseIdle(), and sets the active Electrical project with
// ProjectManager.GetInstance().SetActiveProject(wdpPath).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using Autodesk.Electrical.Project;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; set; }

        // Reads the drawing file and makes it the active document.
        public Document Open(string fileName)
        {
            var database = new Database(false, false);
            database.ReadDwgFile(fileName, FileOpenMode.OpenForReadAndAllShare, false, "");
            database.CloseInput(true);
            MdiActiveDocument = new Document(database);
            return MdiActiveDocument;
        }
    }

    public class Document
    {
        public Document(Database database)
        {
            Database = database;
            Name = database.Filename;
        }

        public string Name { get; }
        public Database Database { get; }

        // Every string sent, in order (e.g. "BOM ", "quit ").
        public List<string> SentStrings { get; } = new List<string>();

        // Records the string, then runs the [CommandMethod] named by its first word if a loaded assembly has one.
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            SentStrings.Add(command);
            var name = (command ?? "").Trim().Split(' ')[0];
            var method = FindCommand(name);
            if (method == null)
            {
                return;
            }

            try
            {
                method.Invoke(method.IsStatic ? null : Activator.CreateInstance(method.DeclaringType), null);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        private static MethodInfo FindCommand(string name)
        {
            var stubName = typeof(Document).Assembly.GetName().Name;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    if (!assembly.GetReferencedAssemblies().Any(r => r.Name == stubName))
                    {
                        continue;
                    }

                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                catch (System.Exception)
                {
                    continue;
                }

                foreach (var type in types.Where(t => t != null))
                {
                    try
                    {
                        foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static))
                        {
                            if (method.GetCustomAttributes(typeof(CommandMethodAttribute), false).Cast<CommandMethodAttribute>()
                                .Any(a => string.Equals(a.GlobalName, name, StringComparison.OrdinalIgnoreCase)))
                            {
                                return method;
                            }
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }

            return null;
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
        public static Window MainWindow { get; } = new Window();
        public static Version Version { get; set; } = new Version(1, 0);

        public static event EventHandler Idle;

        public static void RaiseIdle() => Idle?.Invoke(null, EventArgs.Empty);

        // The only LISP function answered is c:wd_proj_wdp_data: one text value (type code 5005) for each
        // "+[n]text" line of the active project's .wdp file, holding the text after "+[n]". Anything else gives null.
        public static ResultBuffer Invoke(ResultBuffer args)
        {
            var values = args?.AsArray();
            if (values == null || values.Length == 0 || !string.Equals(values[0].Value as string, "c:wd_proj_wdp_data", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            var project = ProjectManager.GetInstance().GetActiveProject();
            if (project == null || !File.Exists(project.GetProjectID()))
            {
                return null;
            }

            var result = new ResultBuffer();
            foreach (var line in File.ReadAllLines(project.GetProjectID()))
            {
                var match = Regex.Match(line, @"^\+\[\d+\](.*)$");
                if (match.Success)
                {
                    result.Add(new TypedValue(5005, match.Groups[1].Value));
                }
            }

            return result;
        }
    }
}
