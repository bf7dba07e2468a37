/*
 * Models one part in a compiled design as a BOM-ready entity. It pairs a design component with a
 * list of schematic components, an optional variation and properties inherited from a parent.
 * Identity, name, thumbnail and vault status come from the first schematic component, and
 * SourceId, Name, Properties and Thumbnail are computed on first read and cached. Properties come
 * from that component's parameters with variant overrides, then component-level fields, then
 * parent properties not yet named. ConcatSchematics and ConcantProperties fold further placements
 * of the same part into this entity.
 */
using DXP;
using EDP;
using System;
using System.Collections.Generic;
using System.Linq;

using SelsaRix;
using SelsaRix.InternalLogger;
using SelsaRix.Serializer.Model;

using SCH;
using static DXP.GlobalVars;

namespace GalroZo.Source_Code.Models
{
    class AltiumPartEntity : ICADEntity
    {
        private IComponent _component;
        /// <summary>
        /// The list passed to the constructor is stored as is. ConcatSchematics adds to that same
        /// list object, so the caller's list grows too.
        /// </summary>
        private List<ISch_Component> _schematicComponents;
        private IComponentVariation _variation;
        private IEnumerable<CADProperty> _parentProperties;


        private string _sourceId;
        private string _name;
        private List<CADProperty> _properties;
        private CADReferenceData _thumbnail;

        public AltiumPartEntity(IComponent component, IComponentVariation variation, IEnumerable<CADProperty> parentProperties, List<ISch_Component> schematicComponents)
        {
            this._component = component;
            this._parentProperties = parentProperties;
            this._variation = variation;
            this._schematicComponents = schematicComponents;
        }

        public string SourceId
        {
            get
            {
                if (string.IsNullOrEmpty(this._sourceId))
                {
                    // Built from the source library name and the first schematic component's
                    // design item id, for example Lib.SchLib\R0603. An empty result is not cached
                    // and is rebuilt on the next read.
                    this._sourceId = $"{this._component.DM_SourceLibraryName()}\\{this._schematicComponents.FirstOrDefault().GetState_DesignItemId()}";
                }
                return this._sourceId;
            }
        }

        public string Name
        {
            get
            {
                if (string.IsNullOrEmpty(this._name))
                {
                    // This is the same design item id that forms the second half of SourceId.
                    this._name = this._schematicComponents.FirstOrDefault().GetState_DesignItemId();
                }

                return this._name;
            }
        }

        public string FilePath => this.SourceId;

        public CADEntityType Type => CADEntityType.AltiumComponent;

        public string ConfigurationName => null;

        public bool IsVirtual => false;

        public bool IsPurchased => false;

        public bool IsExcludedFromBOM => false;

        public string BOMExcludReason => null;

        public string CreatedBy => null;

        public DateTime CreationTime => DateTime.MinValue;

        public IEnumerable<CADEntityInstance> Items => null;

        public IEnumerable<CADProperty> Properties
        {
            get
            {
                // Computed once; ConcantProperties later replaces this cache with the merged list.
                if (this._properties == null)
                {
                    this._properties = GetProperties();
                }

                return this._properties;
            }
        }

        public CADReferenceData Thumbnail
        {
            get
            {
                if (this._thumbnail == null)
                {
                    // With no schematic component, null is returned and nothing is cached, so the
                    // check repeats on every later read.
                    var schComponent = this._schematicComponents.FirstOrDefault();
                    if (schComponent == null)
                    {
                        return null;
                    }
                    this._thumbnail = new Adapters.AltiumSchDocThumbnailAdapter(this._schematicComponents.FirstOrDefault());
                }

                return this._thumbnail;
            }
        }

        public IEnumerable<CADFileReference> FileReferences => null;

        /// <summary>
        /// Exposes the wrapped component and the live schematic list. AltiumSerializerContext reads
        /// the first entry of Item2 to look up vault data.
        /// </summary>
        public Tuple<IComponent, List<ISch_Component>> GetNativeObject()
        {
            return new Tuple<IComponent, List<ISch_Component>>(this._component, this._schematicComponents);
        }

        public bool IsVaultItem
        {
            get
            {
                // Vault membership is judged from the first schematic component only, and both its
                // vault GUID and its item GUID must be non-empty.
                var sch = this._schematicComponents.FirstOrDefault();
                if (sch == null)
                {
                    return false;
                }

                var vaultGuid = sch.GetState_VaultGUID();
                var itemGuid = sch.GetState_ItemGUID();
                return !string.IsNullOrEmpty(vaultGuid) && ! string.IsNullOrEmpty(itemGuid);
            }
        }

        /// <summary>
        /// Only the first entry of the given list is appended; any others are ignored, and an empty
        /// list adds nothing.
        /// </summary>
        public void ConcatSchematics(List<ISch_Component> schematics)
        {
            var schC = schematics.FirstOrDefault();
            if (schC != null)
            {
                this._schematicComponents.Add(schC);
            }
        }

        /// <summary>
        /// Merges another placement's properties into this one. Reading Properties first builds the
        /// cache if needed. Union with CadPropertyComparer keeps items in first-seen order, with
        /// this entity's own items first. Each Default-type item whose name exists in the incoming
        /// set is then reconciled: empty values are filled, Part Number is never combined,
        /// designators form a sorted comma list, and other differing values are appended.
        /// </summary>
        public void ConcantProperties(IEnumerable<CADProperty> properties)
        {
            if (properties == null)
            {
                return;
            }

            var mergedProps = this.Properties.Union(properties, new CadPropertyComparer())
                                              .ToList();
            foreach (var prop in mergedProps)
            {
                // Matching is by exact, case-sensitive name and uses the first hit only.
                // Properties with no counterpart keep their value.
                var againstProp = properties.FirstOrDefault(p => string.Equals(p.Name, prop.Name));
                if ( againstProp != null && prop.Type == CADPropertyType.Default)
                {
                    if (prop.Value==null)
                    {
                        prop.Value = againstProp.Value;
                    }
                    else if ( string.IsNullOrWhiteSpace(prop.Value.ToString()))
                    {
                        prop.Value = againstProp.Value;
                    }
                    else if (againstProp.Value != null && 
                        prop.Name.Equals("Part Number") == false &&
                        !string.IsNullOrWhiteSpace(againstProp.Value.ToString()))
                    {
                        //In the case of Designator, separated by commas
                        //Otherwise, just append the prop value.
                        if (prop.Name.Equals("Designator", StringComparison.InvariantCultureIgnoreCase) == true)
                        {
                            // For example, an existing R1,R3 with incoming R2 becomes R1,R2,R3
                            // after sorting with NaturalStringComparer. An incoming R3 is already
                            // present and changes nothing.
                            var refValueArray = prop.Value.ToString().Split(',');
                            if (!refValueArray.Contains(againstProp.Value.ToString()))
                            {
                                var dest = new string[refValueArray.Length + 1];
                                refValueArray.CopyTo(dest, 0);
                                dest[dest.Length-1]= againstProp.Value.ToString();
                                Array.Sort(dest, new NaturalStringComparer());
                                prop.Value = string.Join(",", dest);
                            }
                        }
                        else if (!string.Equals(prop.Value.ToString(), againstProp.Value.ToString()) && !prop.Value.ToString().Split(',').Contains(againstProp.Value.ToString()))
                        {
                            // Other values are appended unsorted, for example 10k then 4.7k gives
                            // 10k,4.7k. A value that is already equal, or already one of the comma
                            // parts, is not repeated.
                            prop.Value += "," + againstProp.Value.ToString();
                        }
                    }
                }
            }
            this._properties = mergedProps;
        }

        private List<CADProperty> GetProperties()
        {
            // Tracks names already taken, ignoring case, so the first occurrence of a name wins
            // and later fallbacks never overwrite it.
            HashSet<string> propNameSet = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            List<CADProperty> propList = new List<CADProperty>();

            //ISch_Component is item in Sch, which has a Parameters property as ISch_Iterator.
            //Get parameters from schematic-based component.
            var representComp = this._schematicComponents.FirstOrDefault();
            // The iterator is destroyed in finally whatever happens. If reading the parameters
            // throws, a warning is logged and the properties gathered so far are kept.
            var iter = representComp.SchIterator_Create();
            try
            {
                iter.AddFilter_ObjectSet(new TObjectSet(TObjectId.eParameter));
                var param = iter.FirstSchObject() as ISch_Parameter;

                while (param != null)
                {
                    var name = param.GetState_Name();
                    var value = param.GetState_CalculatedValueString();
                    //Skip
                    if (string.IsNullOrEmpty(name) || string.Equals(value, "*"))
                    {
                        // The loop has to advance before continue; without that it would read the
                        // same parameter again indefinitely.
                        param = iter.NextSchObject() as ISch_Parameter;
                        continue;
                    }

                    //Part Level
                    var defaultValue = (this._variation != null &&
                                            this._variation.DM_VariationKind() == TVariationKind.ePartVariation)
                                        ? string.Empty
                                        : value;
                    // Under a part variation the schematic value is not used as the default, so a
                    // parameter with no varied value becomes empty. Otherwise the schematic value
                    // is the fallback.
                    var variedValue = GetVariantParameter(name, defaultValue);

                    if (propNameSet.Contains(name) == false)
                    {
                        propList.Add(new CADProperty($"partProperty_{name}", name, variedValue));
                        propNameSet.Add(name);
                    }

                    param = iter.NextSchObject() as ISch_Parameter;
                }
            }
            catch (Exception ex)
            {
                Log.Warn("AltiumPartEntity.GetProperties(). Failed to retrieve properties from sch component '{0}', message '{1}'", this.Name, ex.Message);
            }
            finally
            {
                representComp.SchIterator_Destroy(ref iter);
            }

            //Part properties, such as Description, Comment and the name.
            if (propNameSet.Contains("LogicalDesignator")==false)
            {
                // Each component-level field is added only when no schematic parameter already
                // supplied that name, compared case-insensitively.
                propList.Add(new CADProperty("partProperty_LogicalDesignator", "LogicalDesignator", this._component.DM_LogicalDesignator()));
            }

            if (propNameSet.Contains("Designator")==false)
            {
                propList.Add(new CADProperty("partProperty_Designator", "Designator", this._component.DM_PhysicalDesignator()));
            }

            if (propNameSet.Contains("Description") == false)
            {
                propList.Add(new CADProperty("partProperty_Description", "Description", this._component.DM_Description()));
            }

            if (propNameSet.Contains("Comment") == false)
            {
                propList.Add(new CADProperty("partProperty_Comment", "Comment", this._component.DM_Comment()));
            }

            if (propNameSet.Contains("Component Kind") == false)
            {
                propList.Add(new CADProperty("partProperty_ComponentKind", "Component Kind", Utils.GetComponentKind(this._component.DM_ComponentKind())));
            }

            if (propNameSet.Contains("Source") == false)
            {
                propList.Add(new CADProperty("partProperty_Source", "Source", this._component.DM_SourceLibraryName()));
            }


            //Finally, add the parent properties that are not defined yet.
            propNameSet.UnionWith(propList.Select(p => p.Name));
            // The fallback names have just been merged into the set, so parent properties only
            // fill names that are still missing. Parent objects are added by reference, so later
            // merges in ConcantProperties can change their values.
            if (this._parentProperties != null)
            {
                foreach (CADProperty property in this._parentProperties)
                {
                    if (propNameSet.Contains(property.Name)==false)
                    {
                        propNameSet.Add(property.Name);
                        propList.Add(property);
                    }
                }
            }


            return propList;
        }

        /// <summary>
        /// Returns empty for a nameless parameter. It returns the default when there is no
        /// variation, or when the variation has no entry for this name. Otherwise it returns the
        /// varied value.
        /// </summary>
        private string GetVariantParameter(string name, string defaultValue)
        {
            //Only consider for name
            if (string.IsNullOrEmpty(name))
            {
                return string.Empty;
            }

            if (this._variation == null)
            {
                return defaultValue;
            }

            var paramVariation = this._variation.DM_FindParameterVariation(name);
            if (paramVariation == null)
            {
                return defaultValue;
            }


            return paramVariation.DM_VariedValue();
        }
    }
}
