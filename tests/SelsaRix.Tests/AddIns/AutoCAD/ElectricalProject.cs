using System;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.Electrical.Project;
using Xunit;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace SelsaRix.Tests.AddIns.AutoCAD
{
    /// <summary>
    /// The AutoCAD stand-in is one static host, so the 004 tests run one after another.
    /// </summary>
    [CollectionDefinition("AutoCAD host")]
    public class AutoCADHostCollection
    {
    }

    /// <summary>
    /// What the host holds for a test: a project folder (uniquely named .wdp listing Sheet1 and
    /// Sheet2), Sheet1 open as the active document and the project active.
    /// Parts (tags end in -Id): K1 on both sheets, Q1 on Sheet1, S1 on Sheet2; terminal strip X1 on both sheets with
    /// links L1, L1 and L2 (described 24V DC, 24V and 24V); H1 has a CAT but no MFG, and the last block of Sheet1 has no attributes.
    /// </summary>
    internal sealed class ElectricalProject : IDisposable
    {
        /// <summary>Ends the tags and the project name, so the parts are new to the shared API replacement.</summary>
        public readonly string Id = Guid.NewGuid().ToString("N").Substring(0, 8);
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "selsarix-acad-" + Guid.NewGuid().ToString("N"));
        public readonly string Wdp;
        public readonly Document Document;

        public ElectricalProject()
        {
            Directory.CreateDirectory(Folder);
            Wdp = Path.Combine(Folder, "P" + Id + ".wdp");
            File.WriteAllLines(Wdp, new[] { "+[1]Test machine", "Sheet1.dwg", "Sheet2.dwg" });
            File.WriteAllLines(Sheet(1), new[]
            {
                "AUTHOR\tAnn",
                "PROPERTY\tRevision\tA",
                $"BLOCK\tTAG1=K1-{Id}\tMFG=ABB\tCAT=AF09\tDESC1=Contactor",
                $"BLOCK\tTAG1=Q1-{Id}\tMFG=ABB\tCAT=MS116\tPart Number=OLD-{Id}",
                $"BLOCK\tTAGSTRIP=X1-{Id}\tMFG=PHOENIX\tCAT=UT25\tLINKTERM=L1\tDESC1=24V DC",
                $"BLOCK\tTAG1=H1-{Id}\tCAT=LAMP\tDESC2=Pilot lamp",
                "BLOCK"
            });
            File.WriteAllLines(Sheet(2), new[]
            {
                $"BLOCK\tTAG1=K1-{Id}\tMFG=ABB\tCAT=AF09\tDESC1=Contactor",
                $"BLOCK\tTAG1=S1-{Id}\tMFG=SCHNEIDER\tCAT=XB4",
                $"BLOCK\tTAGSTRIP=X1-{Id}\tMFG=PHOENIX\tCAT=UT25\tLINKTERM=L1\tDESC1=24V",
                $"BLOCK\tTAGSTRIP=X1-{Id}\tMFG=PHOENIX\tCAT=UT25\tLINKTERM=L2\tDESC1=24V"
            });
            Document = Application.DocumentManager.Open(Sheet(1));
            ProjectManager.GetInstance().SetActiveProject(Wdp);
        }

        public string Sheet(int number) => Path.Combine(Folder, $"Sheet{number}.dwg");

        public void Dispose()
        {
            ProjectManager.GetInstance().SetActiveProject(null);
            Application.DocumentManager.MdiActiveDocument = null;
            Directory.Delete(Folder, true);
        }
    }
}
