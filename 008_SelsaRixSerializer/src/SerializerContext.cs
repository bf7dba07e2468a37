/*
 * Builds the serializable BoM output for one CAD entity: the document header, the item record and
 * the filtered list of item properties. Derived classes must supply the source product name and
 * version, and they can override any other step. Both the header name and the item name come from
 * GetPartNumber, which reads the configured part-number property and otherwise uses the file name.
 * GetBoMProperties merges three core properties with the entity's own properties, then emits only
 * the names listed in the BoM template or, for other types, the catalog template. Configuration is
 * shared state that the caller sets; GetBoMProperties reads Configuration.BOMtype without a null
 * check whenever no bomType is passed.
 */
using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.InternalLogger;
using SelsaRix.Serializer.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SelsaRix.Serializer
{
    public abstract class SerializerContext
    {
        #region Constants
        /// <summary>
        /// GetBoMProperty drops any property with this name, compared case-insensitively, and
        /// GetPartNumber uses it as the default and fallback property name.
        /// </summary>
        protected const string PROPERTY_PARTNUMBER_NAME = "Part Number";
        /// <summary>
        /// Id and display-name pairs for the three core properties that GetBoMProperties adds in
        /// front of the entity's own properties.
        /// </summary>
        protected const string PROPERTY_FILENAME_ID = "fileName";
        protected const string PROPERTY_FILENAME_NAME = "File Name";
        protected const string PROPERTY_TYPE_ID = "type";
        protected const string PROPERTY_TYPE_NAME = "Type";
        protected const string PROPERTY_CONFIGURATION_ID = "configuration";
        protected const string PROPERTY_CONFIGURATION_NAME = "Configuration Name";
        #endregion

        #region Public properties
        /// <summary>
        /// Recomputed on every access rather than cached, and null while Configuration is unset.
        /// </summary>
        public BOMTemplate BOMTemplate => Configuration == null ? null : ConfigurationHelper.GetActiveTemplate(Configuration);
        public ConfigurationModel Configuration { get; set; }
        public abstract string SourceProductVersion { get; }
        public abstract string SourceProductName { get; }
        public virtual string DefaultConfiguration => string.Empty;
        /// <summary>
        /// GetExecutingAssembly resolves to the assembly holding this base class, so a derived
        /// class in another assembly still reports this assembly's version unless it overrides the
        /// property.
        /// </summary>
        public virtual string ExtractorVersion => Assembly.GetExecutingAssembly().GetName().Version.ToString();
        #endregion

        #region Public Methods
        /// <summary>
        /// For example, sourceId "42" and path "C:\parts\bracket.prt" give "42_bracket.prt"; the
        /// directory is dropped.
        /// </summary>
        public virtual string GetSourceID(string sourceId, string filePath) => $"{sourceId}_{Path.GetFileName(filePath)}";
        public virtual string GetSourceID(ICADEntity curDocument) => $"{curDocument.SourceId}_{Path.GetFileName(curDocument.FilePath)}";
        public virtual string GetName(ICADEntity curDocument) => GetPartNumber(curDocument);
        public virtual string GetBoMDocumentName(ICADEntity curDocument)
        {
            var bomDocumentName = GetPartNumber(curDocument);
            return GetBoMDocumentName(bomDocumentName);
        }
        /// <summary>
        /// For example, "A-100" becomes "A-100-Parts" only when the BOM type is PartList; with no
        /// Configuration the name is returned unchanged.
        /// </summary>
        public virtual string GetBoMDocumentName(string bomDocumentName)
        {
            if (Configuration?.BOMtype == EBOMType.PartList)
                return $"{bomDocumentName}-Parts";
            else
                return bomDocumentName;
        }
        public virtual BoMStructure GetBoMStructure(ICADEntity curDocument)
        {
            return new BoMStructure();
        }
        public virtual BoMDocument GetBoMDocument(ICADEntity curDocument)
        {
            // The creation time is converted to UTC text, and templateId stays null when no
            // Configuration is set.
            var bomDocument = new BoMDocument
            {
                extractorVersion = this.ExtractorVersion,
                sourceProduct = this.SourceProductName,
                sourceProductVersion = this.SourceProductVersion,
                sourceId = this.GetSourceID(curDocument),
                name = this.GetBoMDocumentName(curDocument),
                configurationName = curDocument.ConfigurationName,
                createdBy = curDocument.CreatedBy,
                created = this.GetTimeAsISO8601String(curDocument.CreationTime),
                templateId = Configuration?.SelsaRixTemplate.Value
            };
            return bomDocument;
        }
        public virtual BoMDocumentItem GetBoMDocumentItem(ICADEntity curDocument)
        {
            return new BoMDocumentItem
            {
                sourceId = GetSourceID(curDocument),
                name = GetName(curDocument),
                configurationName = curDocument.ConfigurationName,
                type = curDocument.Type.ToString()
            };
        }
        /// <summary>
        /// Returns null for the part-number property, and both loops in GetBoMProperties skip null
        /// results. A null value is sent as an empty string.
        /// </summary>
        public virtual BoMDocumentItemProperty GetBoMProperty(ICADEntity curDocument, CADProperty property)
        {
            // Make sure we do not handle Part number
            if (string.Equals(property.Name, PROPERTY_PARTNUMBER_NAME, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            // Get the value for this item
            var value = property.Value == null ? string.Empty : property.Value.ToString();

            // Construct the output
            var bomDocument = new BoMDocumentItemProperty
            (
                id: property.Id,
                name: property.Name,
                value: value,
                type: property.Type.ToString()
            );
            return bomDocument;
        }
        public BOMTemplate GetPropertyTemplateForCategory(string categoryName)
        {
            try
            {
                // The category is matched case-sensitively on column 0, and column 2 of the
                // matching row holds the catalog name.
                var categoryMapping = Configuration.PropertyCatalogMapping.FirstOrDefault(c => string.Equals(c[0], categoryName));
                if (categoryMapping == null)
                {
                    return null;
                }
                var catalogName = categoryMapping[2];

                // The catalog row is matched on column 0, and its column 1 names the template to
                // look up.
                var filterMapping = Configuration.CatalogPropertyFilterMapping.FirstOrDefault(c => string.Equals(c[0], catalogName));
                if (filterMapping == null)
                {
                    return null;
                }
                return Configuration.Templates.FirstOrDefault(t => string.Equals(t.Name, filterMapping[1]));
            }
            catch (Exception ex)
            {
                // Any failure, such as a null Configuration or a row too short for the index, is
                // logged here and the method returns null.
                Log.Warn("SerializerContext.GetPropertyTemplateForCategory(). Failed to get property template '{0}'", ex.Message);
            }
            return null;
        }
        /// <summary>
        /// This is an iterator, so none of the body runs, and none of its exceptions surface, until
        /// the caller enumerates the result.
        /// </summary>
        public virtual IEnumerable<BoMDocumentItemProperty> GetBoMProperties(ICADEntity curDocument, EBOMType? bomType = null, bool catalogOrSaveItemContext = false, string category = null)
        {
            if (curDocument == null)
            {
                yield break;
            }
            // BOM or catalog type
            EBOMType? type = bomType ?? Configuration.BOMtype;

            // Core properties
            var fileName = new CADProperty(PROPERTY_FILENAME_ID, PROPERTY_FILENAME_NAME, Path.GetFileName(curDocument.FilePath), CADPropertyType.@string);
            var configurationName = new CADProperty(PROPERTY_CONFIGURATION_ID, PROPERTY_CONFIGURATION_NAME, curDocument.ConfigurationName, CADPropertyType.@string);
            // Starts with the entity's Type, but a "Type" property on the entity replaces that
            // value just below.
            var itemType = new CADProperty(PROPERTY_TYPE_ID, PROPERTY_TYPE_NAME, curDocument.Type, CADPropertyType.@string);

            var curProperties = curDocument?.Properties ?? Enumerable.Empty<CADProperty>();

            // Get the latest Type property value 
            var curProperty = curProperties.FirstOrDefault(p => p.Name.Equals(PROPERTY_TYPE_NAME, StringComparison.InvariantCultureIgnoreCase));
            if (curProperty != null) itemType.Value = curProperty.Value;

            // for item and boms
            var cadProperties = (new List<CADProperty> { fileName, itemType, configurationName }).Concat(curProperties);

            // Get selsaRix template
            var template = ConfigurationHelper.GetBoMTemplate(Configuration);

            BOMTemplate catalogTemplate = ConfigurationHelper.GetCatalogTemplate(Configuration);

            // Names are compared case-insensitively, the first occurrence wins, and items with a
            // null name are skipped.
            Dictionary<string, CADProperty> cadPropertyMap = new Dictionary<string, CADProperty>(StringComparer.OrdinalIgnoreCase);

            foreach (var item in cadProperties)
            {
                string name = item?.Name;

                if (name != null && !cadPropertyMap.ContainsKey(name))
                {
                    cadPropertyMap.Add(name, item);
                }
            }

            // BoM types emit the BoM template columns; any other type falls through to the catalog
            // branch.
            if (EBOMType.MultiLevelBOM == type ||
                EBOMType.SingleLevelBOM == type ||
                EBOMType.PartList == type)
            {
                if (template == null)
                {
                    yield break;
                }
                // if same template appears for BoM, andd for catalog - no needed to send it for BoM - getting only from catalog
                if (BOMTemplate.Default == template)
                {
                    yield break;
                }

                foreach (var propertyName in template)
                {
                    // A property also listed in the catalog template is left out here, because the
                    // catalog output carries it.
                    if (BOMTemplate.Default == catalogTemplate || !catalogTemplate.ContainsProperty(propertyName))
                    {
                        CADProperty property;
                        if (cadPropertyMap.ContainsKey(propertyName))
                        {
                            property = cadPropertyMap[propertyName];
                        }
                        else
                        {
                            // A template column missing from the entity is still emitted, with a
                            // null value that GetBoMProperty turns into an empty string.
                            property = new CADProperty(propertyName, propertyName, null, CADPropertyType.@string);
                        }

                        var propertyBoM = GetBoMProperty(curDocument, property);
                        if (propertyBoM != null)
                        {
                            yield return propertyBoM;
                        }
                    }
                }
                yield break;
            }
            // Unlike the BoM branch, this branch leaves out template names that the entity lacks.
            if (catalogTemplate != null)
            {
                if (BOMTemplate.Default == catalogTemplate)
                {
                    yield break;
                }

                // Output the properties which are part of catalog template as properties
                foreach (var propertyName in catalogTemplate)
                {
                    if (cadPropertyMap.ContainsKey(propertyName))
                    {
                        CADProperty property = cadPropertyMap[propertyName];
                        var propertyBoM = GetBoMProperty(curDocument, property);
                        if (propertyBoM != null)
                        {
                            yield return propertyBoM;
                        }
                    }
                }
            }
        }

        public virtual string GetTimeAsISO8601String(DateTime dateTime)
        {
            // The value is converted to UTC first, so the "K" specifier writes "Z"; the invariant
            // culture keeps the digits and separators fixed.
            return dateTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssK", CultureInfo.InvariantCulture);
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Used for both the header name and the item name, so a change here affects both.
        /// </summary>
        protected virtual string GetPartNumber(ICADEntity curDocument)
        {
            var partNumber = Configuration?.PartNumberProperty ?? SerializerContext.PROPERTY_PARTNUMBER_NAME;
            // If the entity has no property list, partProperty stays null and the result falls
            // through to the file name.
            var partProperty = curDocument.Properties?.SingleOrDefault(prop => string.Equals(prop.Name, partNumber, StringComparison.OrdinalIgnoreCase));
            // This falls back to the standard "Part Number" name only when a custom name is set
            // and was not found. SingleOrDefault throws if two properties match the name.
            if (partProperty == null && Configuration?.PartNumberProperty != null && !Configuration.PartNumberProperty.Equals(Configuration.PartNumberDefault))
            {
                partProperty = curDocument.Properties?.SingleOrDefault(prop => string.Equals(prop.Name, SerializerContext.PROPERTY_PARTNUMBER_NAME, StringComparison.InvariantCultureIgnoreCase));
            }

            var partNumberValue = partProperty?.Value?.ToString();
            if (!string.IsNullOrWhiteSpace(partNumberValue))
            {
                return partNumberValue;
            }
            // Return filename if partproperty is whitespace
            return Path.GetFileNameWithoutExtension(curDocument.FilePath);
        }
        #endregion
    }
}
