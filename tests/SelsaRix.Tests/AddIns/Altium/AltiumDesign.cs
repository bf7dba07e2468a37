using System;
using System.Collections.Generic;
using System.IO;
using SelsaRix.ConfigurationStore.Models;

namespace SelsaRix.Tests.AddIns.Altium
{
    /// <summary>
    /// A small design in the host stand-in, as the host holds it when a command runs: project Board with
    /// sheet Main and its sub-sheet Power, whose parts carry part numbers (R1, R2: RES; C1: CAP; D1: LED,
    /// not fitted in the current variant), a schematic library, an integrated library and a database
    /// library (tables Resistors and Capacitors keyed on Part Number). Names (files included: a library
    /// is a catalog row named by its file) carry a unique prefix so documents exported to the API
    /// replacement don't meet earlier ones. Paths are host paths
    /// (backslashes, reached through MONO_IOMAP=all); the schematic library is also a real file.
    /// </summary>
    internal class AltiumDesign
    {
        public readonly string Prefix = "A" + Guid.NewGuid().ToString("N").Substring(0, 6);
        public readonly string Folder;
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "selsarix-altium-designs");
        private static bool runStarted;
        public readonly EDP.Project Project;
        public readonly EDP.Document Main, Power, SchLibDocument, IntLibDocument, DbLibDocument;
        public readonly SCH.SchSheet MainSheet, PowerSheet;
        public readonly SCH.SchLib SchLib;
        public readonly EDP.DatabaseLibDocument DbLib;

        public AltiumDesign()
        {
            // The files of one test run's designs; the first design of a run removes the previous run's.
            if (!runStarted && Directory.Exists(Root))
            {
                Directory.Delete(Root, true);
            }
            runStarted = true;
            Folder = Path.Combine(Root, Prefix);
            var folder = Folder;
            Directory.CreateDirectory(folder);
            string HostPath(string name)
            {
                File.WriteAllText(Path.Combine(folder, name), string.Empty);
                return Path.Combine(folder, name).Replace('/', '\\');
            }

            DXP.GlobalVars.Client = new DXP.Client { ProductVersion = "Version 23.1" };
            var workspace = DXP.GlobalVars.DXPWorkSpace = new DXP.Workspace();
            var server = new SCH.SchematicServer();
            SCH.GlobalVars.SchServer = server;
            var libraries = new SCH.IntegratedLibraryManager();
            EDP.Utils.LibraryManager = libraries;
            EDP.Utils.VaultManager = new DXP.VaultManager();

            SchLib = libraries.AddLibrary(server.AddDocument(new SCH.SchLib(HostPath(Prefix + "Passives.SchLib"))));
            SchLibDocument = new EDP.Document(SchLib.FullPath, "SCHLIB");
            foreach (var part in new[] { "RES", "CAP", "LED" })
            {
                var component = SchLib.AddComponent(new SCH.SchComponent(Prefix + part, Prefix + "Passives.SchLib"));
                component.AddParameter("Description", "A " + part);
                SchLibDocument.AddComponent(EDP.Component.FromSch(component, Prefix + part));
            }

            var intLib = libraries.AddLibrary(server.AddDocument(new SCH.SchLib(HostPath(Prefix + "Connectors.IntLib"))), SCH.TLibraryType.eLibrary_IntLib);
            intLib.AddComponent(new SCH.SchComponent(Prefix + "HDR2", Prefix + "Connectors.IntLib")).AddParameter("Pitch", "2.54mm");
            IntLibDocument = new EDP.Document(intLib.FullPath, "INTLIBRARY");

            DbLib = new EDP.DatabaseLibDocument("Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + HostPath("Parts.accdb"));
            DbLibDocument = new EDP.Document(HostPath(Prefix + "Parts.DbLib"), "DATABASELIB");
            libraries.AddLibrary(DbLibDocument.FullPath, DbLib);
            DbLib.AddTable("Resistors", "Part Number", "Value").AddRow(Prefix + "-DB-R1", "1k").AddRow(Prefix + "-DB-R2", "2k2");
            DbLib.AddTable("Capacitors", "Part Number", "Value").AddRow(Prefix + "-DB-C1", "1u");

            Project = workspace.AddProject(new EDP.Project(HostPath(Prefix + "Board.PrjPcb")));
            Project.AddParameter("Board Part Number", Prefix + "-BRD");
            Main = Project.AddDocument(new EDP.Document(HostPath(Prefix + "Main.SchDoc"), "SCH"));
            Power = Project.AddDocument(Main.AddChild(new EDP.Document(HostPath(Prefix + "Power.SchDoc"), "SCH")));
            MainSheet = server.AddDocument(new SCH.SchSheet(Main.FullPath));
            PowerSheet = server.AddDocument(new SCH.SchSheet(Power.FullPath));
            MainSheet.AddParameter("Title", "Main sheet");
            Place(Main, MainSheet, "R1", "RES");
            Place(Main, MainSheet, "R2", "RES");
            Place(Power, PowerSheet, "C1", "CAP");
            Place(Power, PowerSheet, "D1", "LED");
            Project.AddVariant("Low cost").AddVariation("D1", EDP.TVariationKind.eVariation_NotFitted);

            workspace.Documents.AddRange(new EDP.IDocument[] { SchLibDocument, IntLibDocument, DbLibDocument });
            workspace.Focus(Main);
        }

        public string PartNumber(string part) => Prefix + "-PN-" + part;

        private void Place(EDP.Document sheet, SCH.SchSheet schematic, string designator, string part)
        {
            var component = schematic.AddComponent(new SCH.SchComponent(Prefix + part, Prefix + "Passives.SchLib", Prefix + designator));
            component.AddParameter("Part Number", PartNumber(part));
            component.AddParameter("Description", "A " + part);
            sheet.AddComponent(EDP.Component.FromSch(component, designator));
        }

        /// <summary>
        /// The add-in's configuration pointed at the API replacement, with a catalog template sending the
        /// description and a catalog of its own.
        /// </summary>
        public ConfigurationModelAltium Configuration(SelsaRix.ConfigurationStore.Enums.EBOMType bomType)
        {
            var catalogTemplate = new BOMTemplate("Catalog");
            catalogTemplate.Value.Add("Description");
            return new ConfigurationModelAltium
            {
                BOMtype = bomType,
                UrlApi = ApiServer.Url,
                UserLogin = "altium@tests.example",
                UserPassword = "secret",
                WMEnableSettings = false,
                SendThumbnails = false,
                CatalogTemplate = "Catalog",
                Templates = new List<BOMTemplate> { catalogTemplate },
                SelsaRixCatalog = new NameValuePair<string>(Prefix + " Items", null),
                SelsaRixTemplate = new NameValuePair<string>("Default", "tpl-1")
            };
        }
    }
}
