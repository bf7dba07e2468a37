using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SelsaRix.InternalLogger;
using SelsaRix.Serializer.Model;
using ApplicationServices = Autodesk.AutoCAD.ApplicationServices;
using DatabaseServices = Autodesk.AutoCAD.DatabaseServices;

namespace SelsaRix.AutoCADElectrical.Models
{
    using Application = ApplicationServices.Core.Application;

    /// <summary>
    /// Exposes a drawing, or a whole electrical project, as one assembly whose items are the tagged
    /// components found in model space.
    /// </summary>
    public class ACadAssemblyEntity : ICADEntity
    {
        /* ********************************************************
         * Private fields
         * ********************************************************/
        private readonly DatabaseServices.Database acadDatabase;
        /// <summary>
        /// When true, names, file path, properties and the native object come from the project file
        /// rather than the drawing database, and items are read from every drawing in dbsList.
        /// </summary>
        private readonly bool exportForProject;
        private readonly string projectFullFileName;

        private List<CADEntityInstance> items;
        private List<CADProperty> properties;

        #region ICADEntity members

        /// <summary>See interface docs</summary>
        public string SourceId => exportForProject ? Path.GetFileName(projectFullFileName).ToLower() : Path.GetFileName(acadDatabase.Filename).ToLower();

        /// <summary>See interface docs</summary>
        public string Name => exportForProject ? Path.GetFileName(projectFullFileName).ToLower() : Path.GetFileName(acadDatabase.Filename).ToLower();

        /// <summary>See interface docs</summary>
        public string FilePath => exportForProject ? projectFullFileName : acadDatabase.Filename;

        /// <summary>See interface docs</summary>
        public CADEntityType Type => CADEntityType.Assembly;

        /// <summary>See interface docs</summary>
        public string ConfigurationName => "Default";

        /// <summary>See interface docs</summary>
        public bool IsVirtual => false;

        /// <summary>See interface docs</summary>
        public bool IsPurchased => false;

        /// <summary>See interface docs</summary>
        public bool IsExcludedFromBOM => false;

        /// <summary>See interface docs</summary>
        public string BOMExcludReason => null;

        /// <summary>See interface docs</summary>
        public string CreatedBy => exportForProject ? null : acadDatabase.SummaryInfo.Author;

        /// <summary>See interface docs</summary>
        public DateTime CreationTime => DateTime.MinValue;

        /// <summary>See interface docs</summary>
        public IEnumerable<CADEntityInstance> Items => this.GetItems();

        /// <summary>See interface docs</summary>
        public IEnumerable<CADProperty> Properties => this.GetProperties();
        /// <summary>
        /// Only read for project exports; when null or empty, the current project's databases are
        /// fetched instead.
        /// </summary>
        private readonly List<DatabaseServices.Database> dbsList;

        /// <summary>See interface docs</summary>
        public CADReferenceData Thumbnail => null;

        /// <summary>See interface docs</summary>
        public IEnumerable<CADFileReference> FileReferences => null;

        #endregion

        /* ********************************************************
         * Construtors
         * ********************************************************/
        public ACadAssemblyEntity(ApplicationServices.Document acadDocument, bool exportForProject, string projectFullFileName)
        {
            this.acadDatabase = acadDocument.Database;
            this.exportForProject = exportForProject;
            this.projectFullFileName = projectFullFileName;
        }

        public ACadAssemblyEntity(ApplicationServices.Document acadDocument, bool exportForProject, string projectFullFileName,
            List<DatabaseServices.Database> dbsList) : this(acadDocument, exportForProject, projectFullFileName)
        {
            this.dbsList = dbsList;
        }

        #region ICADEntity members

        /// <summary>See interface docs</summary>
        public object GetNativeObject()
        {
            return exportForProject ? (object) projectFullFileName : acadDatabase;
        }

        #endregion

        
        /// <summary>
        /// Asks the Electrical LISP layer for the project data and picks the first string entry
        /// starting with "SELSARIX;". Returns null if the call gives nothing, no such entry exists
        /// or the entry is malformed.
        /// </summary>
        private Tuple<string, string> GetPropertyFromProject()
        {
            var resultBuffer = new DatabaseServices.ResultBuffer();
            // Type code 5005 marks a plain text value; the first entry names the LISP function to
            // invoke.
            resultBuffer.Add(new DatabaseServices.TypedValue(5005, "c:wd_proj_wdp_data"));
            var result = Application.Invoke(resultBuffer);

            if (result == null)
            {
                Log.Info("ACadAssemblyEntity.ReadPropertyFromProject(). Call to lisp function result did not return response.");
                return null;
            }

            var typedValue = result.AsArray().FirstOrDefault(t =>
            {
                if (t.TypeCode != 5005)
                {
                    return false;
                }

                var value = t.Value as string;
                if (string.IsNullOrEmpty(value))
                {
                    return false;
                }

                return value.StartsWith("SELSARIX;");
            });

            // FirstOrDefault on a TypedValue struct gives a default value with a null Value when
            // nothing matches, so Value is tested instead of the result itself.
            if (typedValue.Value == null)
            {
                Log.Info("ACadAssemblyEntity.ReadPropertyFromProject(). SelsaRix attribute does not exists.");
                return null;
            }

            // Expects "SELSARIX;key=value". For example, "SELSARIX;a%3Db=c" gives key "a=b" and
            // value "c" after unescaping. Anything after a second ';' is ignored. An extra '='
            // makes the length differ from 2, and the entry is rejected.
            var attribute = typedValue.Value.ToString().Split(';')[1].Split('=');
            if (attribute.Length != 2)
            {
                Log.Info("ACadAssemblyEntity.ReadPropertyFromProject(). Unexpected attribute format.");
                return null;
            }

            var key = Uri.UnescapeDataString(attribute.FirstOrDefault());
            var value1 = Uri.UnescapeDataString(attribute.LastOrDefault());

            return new Tuple<string, string>(key, value1);
        }

        #region Private methods

        /// <summary>Gets the AutoCAD electrical database properties.</summary>
        /// <returns>A <see cref="List{T}"/> of custom file properties.</returns>
        private List<CADProperty> GetProperties()
        {
            // Built once and cached, so later reads return the same list, even if the drawing's
            // properties change.
            if (this.properties == null)
            {
                this.properties = new List<CADProperty>();

                if (exportForProject)
                {
                    var result = GetPropertyFromProject();
                    if (result != null)
                    {
                        properties.Add(new CADProperty(result.Item1, result.Item1, result.Item2));
                    }

                    // A project export carries at most the single SelsaRix attribute and never the
                    // drawing's custom properties.
                    return this.properties;
                }

                System.Collections.IDictionaryEnumerator propellerhead = this.acadDatabase.SummaryInfo.CustomProperties;
                while (propellerhead.MoveNext())
                {
                    var key = propellerhead.Key as string;
                    var value = propellerhead.Value as string;
                    this.properties.Add(new CADProperty(key, key, value));
                }

                // Rewinds the enumerator after the loop.
                propellerhead.Reset();
            }

            return this.properties;
        }

        private List<CADEntityInstance> GetItems()
        {
            // Items are resolved on first access only; repeated enumeration does not rescan the
            // drawings.
            if (this.items == null)
            {
                this.items = this.GetChildComponents();
            }

            return this.items;
        }

        /// <summary>Makes a <see cref="List{T}"/> of child components suitable to the serialize to SelsaRix.</summary>
        /// <returns>A <see cref="List{T}"/> of child components.</returns>
        private List<CADEntityInstance> GetChildComponents()
        {
            var acadChildIEntities = new List<CADEntityInstance>(); // stores acad electrical AutoCAD parts only (exluding any macros)

            // Any failure stops the scan but keeps the instances already gathered, so a partial
            // list may be returned and only a warning is logged.
            try
            {
                var dbList = exportForProject ? dbsList : new List<DatabaseServices.Database>
                {
                    acadDatabase
                };

                if (exportForProject)
                {
                    if (dbsList == null || dbsList.Any() == false)
                    {
                        dbList = ACadHelper.GetDatabasesForCurrentProject();
                    }
                }

                foreach (var acadDb in dbList)
                {
                    // Each database gets its own read transaction, committed after the scan.
                    using (var tr = acadDb.TransactionManager.StartTransaction())
                    {
                        var bt = (DatabaseServices.BlockTable) tr.GetObject(acadDb.BlockTableId, DatabaseServices.OpenMode.ForRead);
                        var modelSpace = (DatabaseServices.BlockTableRecord) tr.GetObject(bt[DatabaseServices.BlockTableRecord.ModelSpace], DatabaseServices.OpenMode.ForRead);

                        Log.Info("ACadAssemblyEntity.GetChildComponents(). Attempting to retrieve component from '{0}'", Path.GetFileNameWithoutExtension(acadDb.Filename));

                        // The same list is passed for every drawing, so parts repeated across a
                        // project's drawings are merged into one instance.
                        this.ResolveChildComponents(acadDb, modelSpace, tr, acadChildIEntities);

                        tr.Commit();
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warn("ACadAssemblyEntity.GetChildComponents(). Failed to resolve child components, message '{0}'", e.Message);
            }

            return acadChildIEntities;
        }

        /// <summary>Resolve AutoCAD electrical parts from the AutoCAD database.</summary>
        /// <param name="acadDb">        The AutoCAD database.</param>
        /// <param name="modelSpace">    The model space of the AutoCAD DWG database.</param>
        /// <param name="transactionManager">An active AutoCAD database transaction.</param>
        /// <param name="instances">     [in,out] The list of instances where the parts are stored after resolving.</param>
        private void ResolveChildComponents(DatabaseServices.Database acadDb, DatabaseServices.BlockTableRecord modelSpace, DatabaseServices.Transaction transactionManager, List<CADEntityInstance> instances)
        {
            // open each BlockReference found within the drawing database and use it to resolve an AutoCAD electrical component
            foreach (DatabaseServices.ObjectId acadObjId in modelSpace)
            {
                // If blocks contain attributes (that include components' details as below)
                // it means that block is, most certainly, an AutoCAD electrical part
                if (acadObjId.ObjectClass.IsDerivedFrom(Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(DatabaseServices.BlockReference))))
                {
                    // Only block references with attributes, a component tag and a manufacturer
                    // value become parts; all others are skipped.
                    var acadBlkRef = (DatabaseServices.BlockReference) transactionManager.GetObject(acadObjId, DatabaseServices.OpenMode.ForRead);

                    // if there are no attributes, just skip.
                    // This should be a regular, plain block reference. Not our business
                    if (acadBlkRef.AttributeCollection.Count == 0)
                    {
                        continue;
                    }

                    var acadECompTag = ACadHelper.GetElectricComponentTag(acadBlkRef, transactionManager);

                    if (string.IsNullOrEmpty(acadECompTag))
                    {
                        continue;
                    }

                    var manufacturerAttr = ACadHelper.GetParameterValue(acadBlkRef.AttributeCollection, transactionManager, "MFG");

                    if (string.IsNullOrEmpty(manufacturerAttr))
                    {
                        continue;
                    }

                    // Check for "LINKTERM" attribute
                    var linkTermAttrib = ACadHelper.GetParameterValue(acadBlkRef.AttributeCollection, transactionManager, "LINKTERM");
                    // A non-empty LINKTERM value makes the part a terminal, so its links can be
                    // merged with matching terminals.
                    var hasTerminalAttribute = !string.IsNullOrEmpty(linkTermAttrib);

                    // Detect catalog attribute
                    var catalogAttr = ACadHelper.GetParameterValue(acadBlkRef.AttributeCollection, transactionManager, "CAT");

                    // Prepare an AutoCAD electrical component
                    var acadComponent = !hasTerminalAttribute
                        ? new ACadPartEntity(acadBlkRef, acadDb, acadECompTag, catalogAttr)
                        : new ACadPartTerminalEntity(acadBlkRef, acadDb, acadECompTag, catalogAttr, linkTermAttrib) as ACadPartEntity;

                    // Check instance list: if the part already exists, then just increase quantity property of it
                    var instance = instances.Find(p => string.Equals(p.Entity.SourceId, acadComponent.SourceId, StringComparison.InvariantCultureIgnoreCase));

                    // Matching uses SourceId without regard to case; the first occurrence becomes
                    // the stored entity, and later ones only add quantity and properties.
                    if (instance != null)
                    {
                        // For terminals, modify the terminals and apply the quantity.
                        if (instance.Entity is ACadPartTerminalEntity terminalEntity && hasTerminalAttribute)
                        {
                            // A link value already recorded means this terminal was counted
                            // before, so it adds neither quantity nor properties.
                            if (terminalEntity.LinkTerminals.Contains(linkTermAttrib))
                            {
                                continue;
                            }

                            // The duplicate check only runs when the stored entity and the new
                            // block are both terminals. Otherwise every repeat raises the
                            // quantity.
                            terminalEntity.LinkTerminals.Add(linkTermAttrib);
                        }

                        // increase quantity for the item
                        instance.Quantity++;

                        // Concat properties
                        var properties = acadComponent.Properties.ToList();
                        (instance.Entity as ACadPartEntity)?.ConcatProperties(properties);
                    }
                    else
                    {
                        // add new part entity to the list and continue
                        instances.Add(new CADEntityInstance(acadComponent));
                    }
                }
            }
        }

        #endregion
    }
}
