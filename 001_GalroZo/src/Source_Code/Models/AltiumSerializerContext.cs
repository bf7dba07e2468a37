/*
 * Supplies Altium-specific answers to the serializer: product name and version, source ids, part
 * numbers and the BOM property list for an entity. Part numbers go through a chain of fallbacks:
 * project variant properties for assemblies, then vault items for parts, then the configured
 * part-number property, then the file name. GetBoMProperties merges fixed fields with the entity's
 * trimmed, non-empty properties and filters them through the BOM or catalog templates from the
 * configuration.
 */
using DXP;
using EDP;
using GalroZo.Source_Code.Adapters;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.InternalLogger;
using SelsaRix.Serializer;
using SelsaRix.Serializer.Model;
using System;
using System.Collections.Generic;
using System.Linq;

using SelsaRix;
using System.IO;
using SCH;
using static DXP.GlobalVars;

namespace GalroZo.Source_Code.Models
{
    class AltiumSerializerContext : SerializerContext
    {
        public static string AltiumVersion { get; private set; }

        static AltiumSerializerContext()
        {
            // Computed once, in the static constructor. The product version is lowercased, the
            // word version is removed and the rest is trimmed. Any null along the chain gives 1.0.
            AltiumVersion = DXP.GlobalVars.Client?.GetProductVersion()?.ToLower()?.Replace("version", string.Empty)?.Trim() ?? "1.0";
        }

        public override string SourceProductVersion => AltiumVersion;

        public override string SourceProductName => Properties.Resources.SourceProductName;

        public override string GetSourceID(ICADEntity curDocument)
        {
            // The id is SourceId plus the last backslash-separated segment of the path. For
            // example, SourceId Lib.SchLib\R0603 with that same path gives Lib.SchLib\R0603_R0603.
            // A null or empty path leaves only a trailing underscore.
            var fileName=GetFileNameWithoutException(curDocument.FilePath);
            return string.Format("{0}_{1}", curDocument.SourceId, fileName);
        }

        public override string GetBoMDocumentName(string bomDocumentName)
        {
            if (this.Configuration?.BOMtype == SelsaRix.ConfigurationStore.Enums.EBOMType.Package)
            {
                return string.Format("{0}", bomDocumentName);
            }

            return bomDocumentName;
        }

        private string GetPartNumberForProjectWithVariant(ICADEntity entity)
        {
            try
            {
                // Takes the project's variant properties and picks the first whose name equals the
                // configured part-number property, ignoring case. A non-string value gives null,
                // and any exception gives null after a warning.
                return new PropertiesExtractor().GetVarintProperties(DataManager.GetCurrentProject())
                                             .FirstOrDefault(p => string.Equals(p.Name, this.Configuration.PartNumberProperty, StringComparison.OrdinalIgnoreCase))
                                             ?.Value as string;
            }
            catch(Exception ex)
            {
                Log.Warn("AltiumSerializerContext.GetPartNumberForProjectWithVariant(). Failed to retrieve variant part number, message: '{0}'", ex.Message);
            }        

            return null;
        }

        protected override string GetPartNumber(ICADEntity curDocument)
        {
            //If project-based with variant, just get properties
            if (curDocument.Type==CADEntityType.Assembly && DataManager.CurrentProjectHasVariant())
            {
                // Only assemblies in a project that has a variant take this path. An empty result
                // falls through to the next source.
                var variantPN = GetPartNumberForProjectWithVariant(curDocument);
                if ( !string.IsNullOrEmpty(variantPN))
                {
                    return variantPN;
                }
            }

            //Get from vault
            if (IsA365Component(curDocument))
            {
                // The vault lookup applies only to AltiumPartEntity instances that carry both a
                // vault GUID and an item GUID.
                var a365PN = GetA365PartNumber(curDocument);
                if (!string.IsNullOrEmpty(a365PN))
                {
                    return a365PN;
                }
            }

            // SingleOrDefault throws if two properties match the configured name ignoring case. A
            // missing or non-string value falls through to the file name.
            var pn =curDocument.Properties.SingleOrDefault(p => string.Equals(p.Name, this.Configuration.PartNumberProperty, StringComparison.InvariantCultureIgnoreCase))?.Value as string;
            if (!string.IsNullOrEmpty(pn))
            {
                return pn;
            }


            // The last resort is the file name without its extension; for example,
            // Lib.SchLib\R0603 gives R0603.
            return Path.GetFileNameWithoutExtension(curDocument.FilePath);
        }

        private string GetA365PartNumber(ICADEntity entity)
        {
            try { 
                // Needs an AltiumPartEntity with at least one schematic component. Any exception
                // in the cast, vault lookup or item lookup is swallowed, and the method returns
                // null.
                var sch = (entity as AltiumPartEntity).GetNativeObject().Item2.FirstOrDefault();
                var item = EDP.Utils.GetVaultManager()
                            .GetInstalledVaultByGUID(sch.GetState_VaultGUID())
                            .ItemByGUID(sch.GetState_ItemGUID());

                // When the configured property is the item id, the vault item's HRID is returned.
                // Otherwise the named parameter is returned, falling back to the configured
                // default property when that is empty.
                if (string.Equals(this.Configuration.PartNumberProperty, Utils.ItemID, StringComparison.OrdinalIgnoreCase))
                {
                    return item.GetHRID();
                }
                else
                {
                    var pn = item.GetParameterByName(this.Configuration.PartNumberProperty);
                    if (string.IsNullOrEmpty(pn))
                    {
                        pn = item.GetParameterByName(this.Configuration.PartNumberDefault);
                    }

                    return pn;
                }
            }
            catch (Exception)
            {

            }

            return null;
        }

        private bool IsA365Component(ICADEntity entity)
        {
            var e = entity as AltiumPartEntity;
            if (e == null)
            {
                return false;
            }

            return e.IsVaultItem;
        }

        public override IEnumerable<BoMDocumentItemProperty> GetBoMProperties(ICADEntity curDocument, SelsaRix.ConfigurationStore.Enums.EBOMType? bomType = null, bool catalogOrSaveItemContext = false, string category = null)
        {
            if (curDocument == null)
            {
                yield break;
            }

            // Nothing is yielded unless the configuration is the Altium model. Because this is an
            // iterator, none of this code runs until the result is enumerated.
            var projModel = this.Configuration as ConfigurationModelAltium;
            if (projModel == null)
            {
                yield break;
            }

            //Process the BoM type
            bomType = bomType ?? this.Configuration.BOMtype;

            //Additional properties (extra)
            var logicalDesign = new CADProperty("fileName", "File Name", GetFileNameWithoutException(curDocument.FilePath));
            var property_configuration = new CADProperty("configuration", "Configuration Name", curDocument.ConfigurationName);
            var property_type = new CADProperty("type", "Type", curDocument.Type);

            // Trims string values in place on the entity's own property objects, then drops
            // properties whose value is null or prints as empty. Both steps run lazily, while the
            // map below is filled.
            var otherProps = curDocument?.Properties?.Select(p =>
            {
                if (p.Value is string)
                {
                    p.Value = ((string)p.Value).Trim();
                }

                return p;
            })?.Where(t =>
            {
                var tv = t.Value?.ToString();

                return !string.IsNullOrEmpty(tv);
            })
            ?? Enumerable.Empty<CADProperty>();

            // The three fixed fields come first, so they win over any entity property with the
            // same name when the map is built.
            var combindCADProperties = new CADProperty[] { logicalDesign, property_type, property_configuration }
                                        .Concat(otherProps);


            var bomTemplate = this.Configuration.GetBoMTemplate();

            // A category selects its own catalog template. If that gives null, the general catalog
            // template is used instead.
            var catalogTemplate = category == null ? this.Configuration.GetCatalogTemplate() : GetPropertyTemplateForCategory(category);
            if (catalogTemplate == null)
            {
                catalogTemplate = this.Configuration.GetCatalogTemplate();
            }

            var cadPropertyMap = new Dictionary<string, CADProperty>(StringComparer.OrdinalIgnoreCase);

            foreach (var property in combindCADProperties)
            {
                string propName = property?.Name;
                // The map keeps the first property for each name, ignoring case, and skips null
                // names.
                if (propName != null && cadPropertyMap.ContainsKey(propName) == false)
                {
                    cadPropertyMap.Add(propName, property);
                }
            }

            //Support four types; General is the type CreateBOM exports with
            if (bomType == SelsaRix.ConfigurationStore.Enums.EBOMType.General
                || bomType == SelsaRix.ConfigurationStore.Enums.EBOMType.Flat
                || bomType == SelsaRix.ConfigurationStore.Enums.EBOMType.Standard
                || bomType == SelsaRix.ConfigurationStore.Enums.EBOMType.Package)
            {                
                //Return the library reference if configured
                if (projModel.IncludeLibRef)
                {
                    // The library reference is yielded before the template checks, so it appears
                    // even when no BOM template is set.
                    if (curDocument is AltiumPartEntity)
                    {
                        var libRef = new CADProperty("bomProperty", "Library Reference (Default)", (curDocument as AltiumPartEntity).Name);
                        yield return GetBoMProperty(curDocument, libRef);
                    }
                    
                }

                //Get BoM settings from the configuration.
                if ( bomTemplate == null)
                {
                    yield break;
                }

                if (BOMTemplate.Default == bomTemplate)
                {
                    yield break;
                }

                foreach (var property in bomTemplate)
                {
                    // A BOM entry is emitted only when the catalog template is the default or
                    // lacks that name. For example, with BOM Comment and Value and catalog Value,
                    // only Comment is yielded, and only if it is present.
                    if (BOMTemplate.Default == catalogTemplate || !catalogTemplate.ContainsProperty(property))
                    {
                        if (cadPropertyMap.ContainsKey(property))
                        {
                            var cadProperty = cadPropertyMap[property];
                            var bomProp = GetBoMProperty(curDocument, cadProperty);
                            if (bomProp != null)
                            {
                                yield return bomProp;
                            }
                        }
                    }
                }
                yield break;
            }

            //Only Catalog. From Designator and LogicalDesignator, no need.
            if (catalogTemplate != null)
            {
                if (BOMTemplate.Default == catalogTemplate)
                {
                    yield break;
                }

                foreach (var property in catalogTemplate)
                {
                    // Any other BOM type falls back to the catalog template, with Designator and
                    // LogicalDesignator always skipped.
                    if (property != null &&
                        !string.Equals("Designator", property, StringComparison.InvariantCultureIgnoreCase) &&                        
                        !string.Equals("LogicalDesignator", property, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (cadPropertyMap.ContainsKey(property))
                        {
                            var cadProperty = cadPropertyMap[property];
                            var bomProp = GetBoMProperty(curDocument, cadProperty);
                            if (bomProp != null)
                            {
                                yield return bomProp;
                            }
                        }
                    }
                }
                yield break;
            }
        }

        private string GetFileNameWithoutException(string fullFileName)
        {
            if (string.IsNullOrEmpty(fullFileName))
            {
                return null;
            }

            // Keeps the text after the last backslash. A path without backslashes is returned
            // whole, and forward slashes are not treated as separators.
            return fullFileName.Split('\\').Last();
        }
    }
}
