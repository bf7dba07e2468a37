/*
 * Writes a named property back to CAD data. For an assembly, the native object is either a project
 * file path or a drawing database. A path gets the property in a single SELSARIX line of the text
 * file, and a database gets it in the drawing's custom summary properties. For a part, the native
 * object is a block reference: an attribute with that tag is updated, or a new one is appended.
 * PropertyExist reads the entity's cached property list, not the drawing, and also decides between
 * updating and appending.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using SelsaRix.AutoCADElectrical.Models;
using SelsaRix.Importer.GeneratePartNumber;
using SelsaRix.InternalLogger;
using SelsaRix.Serializer.Model;
using SelsaRix.ConfigurationStore.Enums;

namespace SelsaRix.AutoCADElectrical
{
    internal class ACadPropertyWriter : IPropertyWriter
    {
        /// <summary>
        /// Always reports that no BOM property exists.
        /// </summary>
        public bool BoMPropertyExist(ICADEntity entity, out string propVal)
        {            
            propVal = null;
            return false;
        }

        /// <summary>
        /// Takes the first property whose name matches, ignoring case. configName is not consulted.
        /// When the value is not a string, propValue is null but the result is still true.
        /// </summary>
        public bool PropertyExist(ICADEntity entity, string propName, string configName, out string propValue)
        {
            var property = entity?.Properties?.FirstOrDefault(p => string.Equals(p.Name, propName, StringComparison.InvariantCultureIgnoreCase));
            
            propValue = property?.Value as string;
            return property != null;
        }

        public bool WriteProperty(ICADEntity entity, string propName, string propValue, PartNumberStorage storage)
        {
            if (entity is ACadAssemblyEntity assembly)
            {
                var writeNativeObject = assembly.GetNativeObject();
               

                // A string native object is taken as a project file path. An empty path or a
                // read-only file returns false without writing.
                if (writeNativeObject is string projectName)
                {
                    if(string.IsNullOrEmpty(projectName))
                    {
                        return false;
                    }

                    // Cannot write to read only files
                    if (IsReadOnly(projectName))
                    {
                        return false;
                    }
                    
                    return this.WriteProjectProperty(projectName, propName, propValue);
                }

                var db = writeNativeObject as Database;
                if (db == null)
                {
                    return false;
                }

                var summaryInfo = new DatabaseSummaryInfoBuilder(db.SummaryInfo);

                // Removing the key first means an existing value is replaced rather than
                // duplicated.
                if (summaryInfo.CustomPropertyTable.Contains(propName))
                {
                    summaryInfo.CustomPropertyTable.Remove(propName);
                }

                summaryInfo.CustomPropertyTable.Add(propName, propValue);

                // Assigning SummaryInfo updates the database in memory. Nothing here saves it to
                // disk.
                db.SummaryInfo = summaryInfo.ToDatabaseSummaryInfo();
                return true;
            }

            if (!(entity is ACadPartEntity part))
            {
                return false;
            }

            var writeNativeObject2 = part.GetNativeObject();
            if (writeNativeObject2 == null)
            {
                return false;
            }

            bool writeOk = false;
            using (Transaction tr = writeNativeObject2.Database.TransactionManager.StartTransaction())
            {
                tr.GetObject(writeNativeObject2.Id, OpenMode.ForWrite);

                // Existence comes from the entity's cached properties. If the cache lists a name
                // that the block has no attribute for, ModifyProperty matches nothing and the
                // result is false.
                if (this.PropertyExist(entity, propName, propValue, out string propVal))
                {
                    writeOk |= ModifyProperty(tr, writeNativeObject2, propName, propValue);
                }
                else
                {
                    // The new attribute takes its position from the block's transform.
                    // AddNewlyCreatedDBObject registers it with the transaction so Commit keeps
                    // it.
                    AttributeDefinition newDef = new AttributeDefinition
                    {
                        Tag = propName,
                        TextString = propValue
                    };

                    AttributeReference newRef = new AttributeReference();
                    newRef.SetAttributeFromBlock(newDef, writeNativeObject2.BlockTransform);

                    writeNativeObject2.AttributeCollection.AppendAttribute(newRef);
                    tr.AddNewlyCreatedDBObject(newRef, true);
                    writeOk = true;
                }
                tr.Commit();
            }
            return writeOk;
        }

        /// <summary>
        /// Sets the text of the first attribute whose tag matches, ignoring case, and returns true.
        /// Returns false when none match. Each attribute is opened for write while searching.
        /// </summary>
        private bool ModifyProperty(Transaction tr, BlockReference component, string propertyName, string newValue)
        {
            foreach (ObjectId attId in component.AttributeCollection)
            {
                var attReference = (AttributeReference)tr.GetObject(attId, OpenMode.ForWrite);

                if (attReference == null)
                {
                    continue;
                }

                if (!string.Equals(attReference.Tag, propertyName, StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }

                attReference.TextString = newValue;
                return true;
            }

            return false;
        }

        /// <summary>
        /// A missing file counts as not read-only. Errors are logged and also give false, so the
        /// write is then attempted.
        /// </summary>
        private bool IsReadOnly(string fullFileName)
        {
            try
            {
                if(!File.Exists(fullFileName))
                {
                    return false;
                }

                var fInfo = new FileInfo(fullFileName);
                if (fInfo.Attributes.HasFlag(FileAttributes.ReadOnly))
                {
                    return true;
                }
            }
            catch (System.Exception ex)
            {
                Log.Error("ACadPropertyWriter.IsReadOnly(). Failed to determine if file is readonly, message: '{0}'", ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Keeps a single SELSARIX line in the project file that holds only the latest property; a
        /// new key replaces any earlier one.
        /// </summary>
        private bool WriteProjectProperty(string project, string propertyName, string propertyValue)
        {
            // URL-encode them
            string encodedKey = Uri.EscapeDataString(propertyName);
            // Escaping keeps ';', '=' and spaces out of the stored line, so "Part No" becomes
            // "Part%20No". A null name or value throws.
            string encodedValue = Uri.EscapeDataString(propertyValue);

            // Combine into a key=value property
            string newProperty = $"{encodedKey}={encodedValue}";

            // Read all lines from the .wdp file
            var lines = File.ReadAllLines(project).ToList();

            // Simple check to see if there's a line that starts with +[ID]SELSARIX;
            int idx = lines.FindIndex(line => Regex.IsMatch(line, @"^\+\[([1-9]\d*)\]SELSARIX;"));
            // The pattern needs "+[n]SELSARIX;" at the start of a line, where n is positive with
            // no leading zeros. "+[7]SELSARIX;a=b" matches, but "+[0]SELSARIX;" does not. Only the
            // first match is rewritten, and the line written always carries [123].
            if (idx == -1)
            {
                // If not, just create a new one 
                lines.Add($"+[123]SELSARIX;{newProperty}");
            }
            else
            {                
                lines[idx] = $"+[123]SELSARIX;{newProperty}";
            }

            // Save back to file
            File.WriteAllLines(project, lines);

            // Returns true whenever the file is rewritten. Read and write errors are not caught
            // here and reach WriteProperty's caller.
            return true;
        }
    }
}
