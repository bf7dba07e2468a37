/*
 * Scans AutoCAD Electrical drawings for component blocks and reads their attributes. When an
 * active Electrical project is found, every .dwg under the project file's folder is loaded as a
 * side database, and the active document's own database is reused for its file. Without a project,
 * only the active document's database is used. A model-space block reference counts as a component
 * when one of its TAG-style attributes has non-empty text. ExtractProperties gathers the attribute
 * tags of components that have a CAT value, and HasComponents looks for a component with an MFG
 * value. Side databases are disposed after use, and the active document's database is left open.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SelsaRix.AutoCADElectrical;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using InternalLog = SelsaRix.InternalLogger.Log;

namespace SelsaRix.AutoCADElectrical
{
    class ACadHelper
    {
        /// <summary>
        /// Adds each distinct attribute tag found on catalogued components to properties. A warning
        /// is logged and nothing is added when there is no active document or when scanning any
        /// database throws, because the copy step below is then skipped.
        /// </summary>
        public static void ExtractProperties(ICollection<String> properties)
        {                        
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
            {
                InternalLog.Warn("ACadHelper.ExtractProperties(). Unable to retrieve active document.");
                return;
            }

            // With no project, only the open document's database is scanned and nothing is read
            // from disk.
            List<Database> databasesForCurrentProject = string.IsNullOrEmpty(GetActiveProjectFullFileName()) ? new List<Database>{ doc.Database } : GetDatabasesForCurrentProject();

            // The case-insensitive set turns tags "Desc" and "DESC" from two drawings into one
            // entry, spelled as first seen.
            var uniqueProperties = new HashSet<String>(StringComparer.InvariantCultureIgnoreCase);
            try
            {
                foreach (Database database in databasesForCurrentProject)
                {
                    ProcessDatabase(database, uniqueProperties);
                }

                foreach (string uniqueProperty in uniqueProperties)
                {
                    properties.Add(uniqueProperty);
                }

                // The active document's database may be in this list too; it is kept open and
                // only the side databases opened from disk are disposed here.
                foreach (Database database in databasesForCurrentProject)
                {
                    if (false == database.IsDisposed && database != doc.Database)
                    {
                        database.Dispose();
                    }
                }
            }
            catch (System.Exception ex)
            {
                InternalLog.Warn("ACadHelper.ExtractProperties(). Failed to extract properties, message: '{0}'", ex.Message);                
            }
        }

        /// <summary>
        /// A TAG-style attribute whose text is empty counts as not a component.
        /// </summary>
        public static bool IsElectricComponent(BlockReference blockReference, Transaction transactionManager)
        {
            return string.IsNullOrEmpty(GetElectricComponentTag(blockReference, transactionManager)) == false;
        }

        /// <summary>
        /// Returns the text of the first attribute, in collection order, whose tag is TAG, TAG1,
        /// TAG1F, TAG2 or TAGSTRIP, ignoring case. Later matches are never examined, even when the
        /// first one is empty. Returns null when nothing matches or reading throws.
        /// </summary>
        public static string GetElectricComponentTag(BlockReference blockReference, Transaction transactionManager)
        {
            try
            {
                foreach (ObjectId attId in blockReference.AttributeCollection)
                {
                    var attReference = (AttributeReference)transactionManager.GetObject(attId, OpenMode.ForRead);

                    if (attReference == null)
                    {
                        continue;
                    }

                    if (string.Equals(attReference.Tag, "TAG", StringComparison.InvariantCultureIgnoreCase) ||
                        string.Equals(attReference.Tag, "TAG1", StringComparison.InvariantCultureIgnoreCase) ||
                        string.Equals(attReference.Tag, "TAG1F", StringComparison.InvariantCultureIgnoreCase) ||
                        string.Equals(attReference.Tag, "TAG2", StringComparison.InvariantCultureIgnoreCase) ||
                        string.Equals(attReference.Tag, "TAGSTRIP", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return attReference.TextString;
                    }
                }
            }
            catch (System.Exception ex)
            {
                InternalLog.Warn("ACadHelper.GetElectricComponentTag(). Failed to determine if electric component, message: '{0}'", ex.Message);                
            }

            return null;
        }

        /// <summary>
        /// Lists every attribute as a (tag, text) pair in collection order and skips null tags.
        /// Duplicate tags are all kept. Exceptions from reading attributes reach the caller.
        /// </summary>
        public static List<Tuple<string, string>> GetParameters(AttributeCollection attributesCollection, Transaction transaction)
        {
            var parameters = new List<Tuple<string, string>>();

            foreach (ObjectId attributeId in attributesCollection)
            {
                var attReference = (AttributeReference)transaction.GetObject(attributeId, OpenMode.ForRead);

                if (attReference == null)
                {
                    continue;
                }

                if (attReference.Tag is null)
                {
                    continue;
                }

                parameters.Add(new Tuple<string, string>(attReference.Tag, attReference.TextString));
            }

            return parameters;
        }

        /// <summary>
        /// Returns an empty string rather than null when no tag matches, so callers test the result
        /// with IsNullOrEmpty.
        /// </summary>
        public static string GetParameterValue(AttributeCollection attributesCollection, Transaction transaction, string parameterName)
        {
            foreach (ObjectId attributeId in attributesCollection)
            {
                var attReference = (AttributeReference)transaction.GetObject(attributeId, OpenMode.ForRead);

                if (string.Equals(attReference.Tag, parameterName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return attReference.TextString;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// The returned project ID is treated elsewhere as the project file's full path, since its
        /// folder is searched for drawings. Returns null when there is no active project or the
        /// lookup throws.
        /// </summary>
        public static string GetActiveProjectFullFileName()
        {            
            try
            {
                var currentProject = Autodesk.Electrical.Project.ProjectManager.GetInstance().GetActiveProject();
                if (currentProject is null)
                {
                    InternalLog.Info("ACadHelper.GetProjectPathForDrawing(). Active project does not exist");
                    return null;
                }

                return currentProject.GetProjectID();

            }
            catch (System.Exception ex)
            {
                InternalLog.Warn("ACadHelper.GetProjectPathForDrawing(). Failed to get project path for current drawing, message: '{0}'", ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Retrieves list of databases for all drawings in the folder of the current project.
        /// If there is no project, returns the database of the active document
        /// </summary>
        /// <returns>List of databases</returns>
        public static List<Database> GetDatabasesForCurrentProject()
        {
            var result = new List<Database>();
            string project = GetActiveProjectFullFileName();

            if (string.IsNullOrEmpty(project))
            {
                return new List<Database>{ Application.DocumentManager.MdiActiveDocument.Database };
            }

            // Subfolders are searched too, so every .dwg in the folder tree is included, whether
            // or not the project lists it.
            string[] drawingsList = Directory.GetFiles(Path.GetDirectoryName(project), "*.dwg", SearchOption.AllDirectories);

            foreach (var drawing in drawingsList)
            {
                // The open drawing is reused rather than read twice. Paths that differ only in
                // case still match.
                if (string.Equals(drawing, Application.DocumentManager.MdiActiveDocument.Database.Filename,
                        StringComparison.InvariantCultureIgnoreCase))
                {
                    result.Add(Application.DocumentManager.MdiActiveDocument.Database);
                    continue;
                }

                // Builds a side database with no default objects and no document. CloseInput(true)
                // loads it fully and releases the file. The caller owns and must dispose it.
                var database = new Database(false, true);
                database.ReadDwgFile(drawing, FileOpenMode.OpenForReadAndAllShare, false, "");
                database.CloseInput(true);
                result.Add(database);
            }

            // A folder with no drawings still yields the active document's database, so this
            // method never returns an empty list.
            if (!result.Any())
            {
                result.Add(Application.DocumentManager.MdiActiveDocument.Database);
            }

            return result;
        }

        /// <summary>
        /// Reports whether any drawing holds a component with a manufacturer value. The passed name
        /// only decides the path: if it is empty, only the active drawing is checked. Otherwise
        /// every project database is scanned until the first hit.
        /// </summary>
        public static bool HasComponents(string projectFullFileName, Document activeDocument)
        {
            if (activeDocument == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(projectFullFileName))
            {
                return DrawingHasComponents(activeDocument.Database);
            }

            var databasesForCurrentProject = GetDatabasesForCurrentProject();
            if (!databasesForCurrentProject.Any())
            {
                return false;
            }

            bool result = false;
            try
            {
                foreach (Database database in databasesForCurrentProject)
                {
                    if (DrawingHasComponents(database))
                    {
                        result = true;
                        break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                InternalLog.Warn("ACadHelper.HasComponents(). Failed to determine if active entity has components, message: '{0}'", ex.Message);
            }

            // Databases are compared by reference with the active document's, so the open drawing
            // is never disposed. This also runs after a scan failure.
            DisposeDatabases(databasesForCurrentProject.Where(d => d != Application.DocumentManager.MdiActiveDocument.Database).ToList());

            return result;
        }

        /// <summary>
        /// Compares each project-file line, ignoring case, with the drawing's bare file name. For
        /// example, drawing sub\A01.dwg matches a line "a01.dwg" but not a line that carries a
        /// path. Read failures give false.
        /// </summary>
        public static bool IsDrawingMemberOfActiveProject(string projectFullFileName, string drawingFullFileName)
        {
            try
            {
                string[] drawings = File.ReadAllLines(projectFullFileName);

                string drawingName = Path.GetFileName(drawingFullFileName);

                return drawings.Contains(drawingName, StringComparer.InvariantCultureIgnoreCase);
            }
            catch (System.Exception ex)
            {
                InternalLog.Warn("ACadHelper.IsDrawingMemberOfActiveProject(). Failed to retrieve project info, message: '{0}'", ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Opens only model space and returns on the first component with a non-empty MFG
        /// attribute. Nested blocks and other layouts are not visited.
        /// </summary>
        private static bool DrawingHasComponents(Database database)
        {           
            using (Transaction transaction = database.TransactionManager.StartTransaction())
            {
                var blockTable = (BlockTable)transaction.GetObject(database.BlockTableId, OpenMode.ForRead);
                foreach (ObjectId item in (BlockTableRecord)transaction.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForRead))
                {
                    if (item.ObjectClass.IsDerivedFrom(RXObject.GetClass(typeof(BlockReference))))
                    {
                        var br = (BlockReference)transaction.GetObject(item, OpenMode.ForRead);

                        if (br.AttributeCollection.Count > 0 && IsElectricComponent(br, transaction))
                        {
                            if (!string.IsNullOrEmpty(GetParameterValue(br.AttributeCollection, transaction, "MFG")))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// For each model-space component with a CAT value, adds the tag of every attribute whose
        /// tag and text are both non-empty. The values themselves are dropped.
        /// </summary>
        private static void ProcessDatabase(Database database, HashSet<String> uniqueProperties)
        {
            using (Transaction transaction = database.TransactionManager.StartTransaction())
            {
                var blockTable = (BlockTable)transaction.GetObject(database.BlockTableId, OpenMode.ForRead);

                foreach (ObjectId item in (BlockTableRecord)transaction.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForRead))
                {
                    if (item.ObjectClass.IsDerivedFrom(RXObject.GetClass(typeof(BlockReference))))
                    {
                        var br = (BlockReference)transaction.GetObject(item, OpenMode.ForRead);

                        if (br.AttributeCollection.Count > 0 &&
                            IsElectricComponent(br, transaction) &&
                            !string.IsNullOrEmpty(GetParameterValue(br.AttributeCollection, transaction, "CAT")))
                        {
                            foreach (ObjectId attId in br.AttributeCollection)
                            {
                                AttributeReference attributeReference = (AttributeReference)transaction.GetObject(attId, OpenMode.ForRead);

                                string tag = attributeReference.Tag;
                                string textString = attributeReference.TextString;

                                if (string.IsNullOrEmpty(tag) || string.IsNullOrEmpty(textString))
                                {
                                    continue;
                                }

                                uniqueProperties.Add($"{tag}");
                            }
                        }
                    }                   
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// Logs a failed dispose and moves on, so the remaining databases are still disposed.
        /// </summary>
        private static void DisposeDatabases(List<Database> databases)
        {
            foreach (Database database in databases)
            {
                try
                {
                    if (false == database.IsDisposed)
                    {
                        database.Dispose();
                    }
                }
                catch (System.Exception ex)
                {
                    InternalLog.Warn("ACadHelper.DisposeDatabases(). Failed to dispose db, message: '{0}'", ex.Message);
                }
            }
        }
    }
}
