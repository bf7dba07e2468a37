/*
 * Wraps an AutoCAD block reference as a part entity for the serializer, identified by catalog and
 * tag; most of the interface members return fixed defaults. Properties are read lazily from the
 * block's attribute references inside a transaction and then cached. ConcatProperties merges
 * another property set into that cache, so Properties read afterwards returns the merged list.
 * Text values that differ are joined into a comma list sorted naturally, except for Part Number.
 */
using Autodesk.AutoCAD.DatabaseServices;
using SelsaRix.InternalLogger;
using SelsaRix.Serializer.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelsaRix.AutoCADElectrical.Models
{
    internal class ACadPartEntity : ICADEntity
    {
        private readonly BlockReference component;
        private readonly Database database;
        private readonly string tag;
        private readonly string catalog;
        private List<CADProperty> properties;

        /// <summary>
        /// For catalog "C1" and tag "K2" this gives "C1\K2"; FilePath returns the same string.
        /// </summary>
        public string SourceId => catalog + "\\" + tag;

        public string Name => tag;

        public string FilePath => SourceId;

        public CADEntityType Type => CADEntityType.Part;

        public string ConfigurationName => null;

        public bool IsVirtual => false;

        public bool IsPurchased => false;

        public bool IsExcludedFromBOM => false;

        public string BOMExcludReason => null;

        public string CreatedBy => null;

        public DateTime CreationTime => DateTime.MinValue;

        public IEnumerable<CADEntityInstance> Items => null;

        public IEnumerable<CADProperty> Properties => GetProperties();

        public CADReferenceData Thumbnail => null;

        public IEnumerable<CADFileReference> FileReferences => null;

        public ACadPartEntity(BlockReference component, Database database, string tag, string catalog)
        {
            this.component = component;
            this.database = database;
            this.tag = tag;
            this.catalog = catalog;
        }

        public BlockReference GetNativeObject()
        {
            return component;
        }

        /// <summary>
        /// Union yields its first sequence first and drops later items the comparer treats as
        /// equal, so for a name already present this entity's own property object is kept and
        /// updated in place.
        /// </summary>
        public void ConcatProperties(IEnumerable<CADProperty> properties)
        {
            if (properties == null)
            {
                return;
            }

            var result = this.Properties
                .Union(properties, new CadPropertyComparer())
                .ToList();

            foreach (var property in result)
            {
                // Matches by exact, case-sensitive name and takes the first match in the incoming
                // set.
                var otherProperty = properties.FirstOrDefault(p => string.Equals(p.Name, property.Name));
                // Only Text properties that have a counterpart in the incoming set are merged;
                // every other property keeps its value.
                if (otherProperty == null || property.Type != CADPropertyType.Text)
                {
                    continue;
                }

                // A null or blank own value is simply replaced by the incoming value, even when
                // that value is also null.
                if (property.Value == null)
                {
                    property.Value = otherProperty.Value;
                }
                else if (string.IsNullOrWhiteSpace(property.Value.ToString()))
                {
                    property.Value = otherProperty.Value;
                }
                else if (otherProperty.Value != null && !property.Name.Equals("Part Number") && !string.IsNullOrWhiteSpace(otherProperty.Value.ToString()))
                {
                    // don't try to add property if it equals the current property value
                    if (!string.Equals(property.Value.ToString(), otherProperty.Value.ToString()))
                    {
                        // don't try to add property if it already exists in the value of comma separated values
                        string[] values = property.Value.ToString().Split(',');
                        // Compares the exact pieces produced by splitting on commas; for example,
                        // "-23,-26" plus "-24" becomes "-23,-24,-26" once sorted and joined
                        // without spaces.
                        if (!values.Contains(otherProperty.Value.ToString()))
                        {
                            // Add item to the property value, example: '-23' to '-23, -24, -26'
                            string[] newValues = new string[values.Length + 1];
                            Array.Copy(values, newValues, values.Length);
                            newValues[newValues.Length - 1] = otherProperty.Value.ToString();

                            // we need a "natural" sort here, so -25 will come after -24
                            Array.Sort(newValues, new NaturalStringComparer());

                            property.Value = string.Join(",", newValues);
                        }
                    }
                }
            }

            // Replaces the cache, so properties that came only from the incoming set are now part
            // of this entity.
            this.properties = result;
        }

        /// <summary>
        /// Caches the list only after a successful read; after an exception it returns a new empty
        /// list and leaves the cache null, so the next call reads the attributes again.
        /// </summary>
        private List<CADProperty> GetProperties()
        {
            try
            {
                if (properties == null)
                {
                    properties = GetPropertiesInternal();
                }
                return properties;
            }
            catch (Exception e)
            {
                Log.Warn("ACadPartEntity.GetPropertiesInternal(). Failed to resolve properties, message: '{0}'", e.Message);
            }

            return new List<CADProperty>();
        }

        private List<CADProperty> GetPropertiesInternal()
        {
            List<CADProperty> properties = new List<CADProperty>();

            // The transaction only opens attributes for reading; Commit ends it.
            using (Transaction t = database.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in component.AttributeCollection)
                {
                    AttributeReference attRef = (AttributeReference)t.GetObject(id, OpenMode.ForRead);
                    string tag = attRef.Tag;

                    // Attributes with an empty tag are skipped; every other one becomes a Text
                    // property holding the attribute's TextString.
                    if (!string.IsNullOrEmpty(tag))
                    {
                        CADProperty property = new CADProperty(tag, tag, attRef.TextString, CADPropertyType.Text);
                        properties.Add(property);
                    }
                }

                t.Commit();
            }

            return properties;
        }
    }
}
