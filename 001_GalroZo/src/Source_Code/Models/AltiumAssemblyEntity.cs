/*
 * Builds the BOM assembly for an Altium project or schematic from what the info reader supplies.
 * Items are assembled in three steps: the document tree is flattened, every schematic component is
 * indexed by unique id and by library reference, and each eligible design component becomes a part
 * entity, merged with earlier parts that have the same source id. Properties come from the project
 * parameters or from the first document's top-level schematic parameters, depending on the
 * reader's type. Items are computed once and cached, while properties are recomputed on every
 * read.
 */
using GalroZo.Source_Code.InfoReader;

using SelsaRix.ConfigurationStore.Models;
using SelsaRix.InternalLogger;
using SelsaRix.Serializer.Model;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GalroZo.Source_Code.Models
{
    internal class AltiumAssemblyEntity : ICADEntity
    {
        private readonly ConfigurationModelAltium _configuration;
        private readonly IInfoReader _infoReader;
        private readonly EDP.IProjectVariant _projectVariant;
        private readonly SCH.ISch_ServerInterface _server;

        public AltiumAssemblyEntity(ConfigurationModelAltium configuration, IInfoReader infoReader)
        {
            _configuration = configuration;
            _infoReader = infoReader;
            // The current variant is resolved once, at construction, and may be null; in that case
            // no component is ever skipped as not fitted.
            _projectVariant = EDP.IProjectHelper.DM_CurrentProjectVariant(infoReader.GetProject());
            _server = SCH.GlobalVars.SchServer;
        }

        //The id of the assembly as it is represented in the source CAD
        public string SourceId { get => _infoReader.GetSourceId(); }

        //The name of the assembly as it is represented in the source CAD
        public string Name { get => _infoReader.GetName(); }

        public string FilePath { get => _infoReader.GetFilePath(); }

        public CADEntityType Type => CADEntityType.Assembly;

        public string ConfigurationName => _infoReader.GetConfigurationName();

        //Altium does not support this property
        public bool IsVirtual => false;

        //Altium does not support this property
        public bool IsPurchased => false;

        //Altium does not support this property
        public bool IsExcludedFromBOM => false;

        //Altium does not support this property
        public string BOMExcludReason => null;

        /// <summary>
        /// Environment.UserName is the operating-system account running the process, not a value
        /// read from the design.
        /// </summary>
        public string CreatedBy => Environment.UserName;

        /// <summary>
        /// Read from the file system through FilePath on every access; nothing is cached.
        /// </summary>
        public DateTime CreationTime => File.GetCreationTime(FilePath);

        //No Thumbnail
        public CADReferenceData Thumbnail => null;

        public IEnumerable<CADFileReference> FileReferences => null;

        private List<CADEntityInstance> _items;
        public IEnumerable<CADEntityInstance> Items
        {
            get
            {
                if (_items == null)
                {
                    _items = GetItems();
                }
                return _items;
            }
        }

        /// <summary>
        /// Not cached: every read of Properties reruns GetAssemblyProperties and walks the project
        /// or schematic again.
        /// </summary>
        public IEnumerable<CADProperty> Properties => GetAssemblyProperties();

        /// <summary>
        /// Returns the assembly parent document together with the project variant and the project.
        /// For project reader the document will be always the first document
        /// For document reader the document will be the sch document the extractor is running on
        /// </summary>
        public Tuple<EDP.IDocument, EDP.IProjectVariant, EDP.IProject> GetNativeObject() => new Tuple<EDP.IDocument, EDP.IProjectVariant, EDP.IProject>(_infoReader.GetDocuments().FirstOrDefault(), _projectVariant, _infoReader.GetProject());

        /// <summary>
        /// Gets the items that are part of this entity
        /// </summary>
        /// <returns>Items belonging to this entity</returns>
        private List<CADEntityInstance> GetItems()
        {
            // Order matters. The optional board part-number entry comes first, then parts in
            // document order, and quantities accumulate on the first entry created for each source
            // id.
            var items = new List<CADEntityInstance>();

            //Add the PCB part files (if relevant)
            string boardPartNumber = DataManager.GetBoardPartNumber();
            // The board entry is added only when the configuration enables it and the data manager
            // reports a non-empty board part number; it always has quantity 1.
            if (_configuration.ExportBoardPartNumber && !string.IsNullOrEmpty(boardPartNumber))
            {
                Log.Info("Exporting board part number for project for schematic:\t'{0}'", Name);

                var projectPartNumberEntity = new ProjectPartNumberEntity(_infoReader.GetProject());
                items.Add(new CADEntityInstance(projectPartNumberEntity, 1));
            }

            // ParseTree lists each root followed depth-first by its descendants.
            // InitSchematicsCollection must run before the loop because GetEmbededItemsRecursive
            // reads the lookup tables it fills.
            var documents = Utils.ParseTree(_infoReader.GetDocuments());
            InitSchematicsCollection(documents);

            foreach (var doc in documents)
            {
                GetEmbededItemsRecursive(doc, items);
            }

            return items;
        }

        /// <summary>
        /// Schematic components grouped by library reference; each key collects every placed
        /// component that shares that reference.
        /// </summary>
        private readonly Dictionary<string, List<SCH.ISch_Component>> components = new Dictionary<string, List<SCH.ISch_Component>>();
        /// <summary>
        /// Schematic components keyed by unique id; when an id repeats, the first component seen is
        /// kept.
        /// </summary>
        private readonly Dictionary<string, SCH.ISch_Component> schematicComponentIds = new Dictionary<string, SCH.ISch_Component>();

        /// <summary>
        /// Gets the documents recursive by diving inside the current doc the data is taken from
        /// It will collect the properties that are part of each schematic component document
        /// </summary>
        /// <param name="document"></param>
        /// <param name="instances"></param>
        private void GetEmbededItemsRecursive(EDP.IDocument document, List<CADEntityInstance> instances)
        {
            // Handles one document only; nested sheets are reached because the caller passes the
            // already flattened tree.
            int compCount = document.DM_ComponentCount();

            if (compCount > 0)
            {
                // Document parameters are read once per document and shared by every part created
                // from it.
                IEnumerable<CADProperty> documentProperty = GetDocumentProperties(document);

                for (int i = 0; i < compCount; i++)
                {
                    //Ignore NoBOM markers (not relevant for the BOM export)
                    EDP.IComponent component = EDP.IDocumentHelper.DM_Components(document, i);
                    // The kind is matched through its enum text, so any kind whose name contains
                    // NoBOM is dropped, such as the standard and net-tie no-BOM kinds. Components
                    // whose unique id contains "@" are dropped as well.
                    if (component.DM_ComponentKind().ToString().Contains("NoBOM") || component.DM_UniqueId().Contains("@"))
                        continue;

                    EDP.IComponentVariation variation = null;
                    // With a project variant, a component found by physical designator and marked
                    // not fitted is dropped; without one, variation stays null and the component
                    // is kept.
                    if (_projectVariant != null)
                    {
                        variation = _projectVariant.DM_FindComponentVariationByDesignator(component.DM_PhysicalDesignator());
                        if (variation != null && variation.DM_VariationKind() == EDP.TVariationKind.eVariation_NotFitted)
                        {
                            continue;
                        }
                    }

                    string libRef = component.DM_LibraryReference();
                    // A library reference with no indexed schematic components yields an empty
                    // candidate list rather than an exception.
                    var matchingComps = components.ContainsKey(libRef) ? components[libRef] : new List<SCH.ISch_Component>();

                    string uniqueIdName = component.DM_UniqueIdName();
                    // An exact match on the unique id name overrides the library-reference
                    // candidates and narrows the list to that single schematic component.
                    if (schematicComponentIds.ContainsKey(uniqueIdName))
                    {
                        SCH.ISch_Component schComponent = schematicComponentIds[uniqueIdName];
                        matchingComps = new List<SCH.ISch_Component> { schComponent };
                    }

                    AltiumPartEntity partComponent = new AltiumPartEntity(component, variation, documentProperty, matchingComps);
                    // Parts are merged when their source ids match, ignoring case. For example,
                    // two placements of one library part give one instance whose Quantity goes
                    // from 1 to 2.
                    CADEntityInstance itemInstance = instances.Find(p => string.Equals(p.Entity.SourceId, partComponent.SourceId, StringComparison.InvariantCultureIgnoreCase));
                    if (itemInstance != null)
                    {
                        itemInstance.Quantity++;

                        // Merged properties leave out the configured part-number property,
                        // compared here with default case-sensitive equality, whereas
                        // GetDocumentProperties compares it ignoring case.
                        var propertiesToCancat = partComponent.Properties.Where(p => !p.Name.Equals(_configuration.PartNumberProperty));

                        //Set schematic components
                        AltiumPartEntity altiumPart = itemInstance.Entity as AltiumPartEntity;
                        altiumPart?.ConcantProperties(propertiesToCancat);

                        // If the existing entity is not an AltiumPartEntity, only its quantity
                        // changes and no properties or schematic components are merged.
                        if (altiumPart == null)
                            continue;

                        altiumPart.ConcatSchematics(matchingComps);
                    }
                    else
                    {
                        // The first occurrence of a source id becomes a new instance with quantity
                        // 1, and later matches are folded into it.
                        instances.Add(new CADEntityInstance(partComponent, 1));
                    }
                }
            }
        }

        private IEnumerable<CADProperty> GetDocumentProperties(EDP.IDocument document)
        {
            // Names are deduplicated case-sensitively, so the first parameter with a given name
            // wins; the part-number check below ignores case.
            HashSet<string> processedProperties = new HashSet<string>();
            List<CADProperty> properties = new List<CADProperty>();
            int paramCount = document.DM_ParameterCount();
            for (int i = 0; i < paramCount; i++)
            {
                var parameter = document.DM_Parameters(i);

                var name = parameter.DM_Name();

                //Part number is used as an internal identifier for the part hence we don't want to export it
                if (string.Equals(name, _configuration.PartNumberProperty, StringComparison.InvariantCultureIgnoreCase))
                    continue;

                var value = parameter.DM_Value();
                if (processedProperties.Contains(name))
                {
                    continue;
                }

                // The id gets the "partProperty_" prefix while the display name stays raw. For
                // example, "Value" becomes the id "partProperty_Value".
                properties.Add(new CADProperty("partProperty_" + name, name, value, parameter.GetCADType()));
                processedProperties.Add(name);
            }
            return properties;
        }

        private void InitSchematicsCollection(List<EDP.IDocument> documents)
        {
            foreach (var document in documents)
            {
                string path = document.DM_FullPath();

                // Uses the schematic already open on the server for this path, or asks the server
                // to load it.
                var schDoc = SCH.ISch_ServerInterfaceHelper.GetSchDocumentByPath(_server, path);
                if (schDoc == null)
                {
                    schDoc = SCH.ISch_ServerInterfaceHelper.LoadSchDocumentByPath(_server, path);
                }

                var sheet = schDoc as SCH.ISch_Sheet;

                var iterator = sheet.SchIterator_Create();

                // The filter limits the walk to component objects, so parameters and other
                // primitives are not visited.
                iterator.AddFilter_ObjectSet(new SCH.TObjectSet(SCH.TObjectId.eSchComponent));

                var component = iterator.FirstSchObject() as SCH.ISch_Component;
                while (component is object)
                {
                    string uniqueId = component.GetState_UniqueId();
                    if (!schematicComponentIds.ContainsKey(uniqueId))
                    {
                        schematicComponentIds.Add(uniqueId, component);
                    }

                    string lib_ref = component.GetState_LibReference();
                    if (components.ContainsKey(lib_ref))
                    {
                        components[lib_ref].Add(component);
                    }
                    else
                    {
                        components.Add(lib_ref, new List<SCH.ISch_Component> { component });
                    }

                    component = iterator.NextSchObject() as SCH.ISch_Component;
                }

                SCH.ISch_BasicContainerHelper.SchIterator_Destroy(sheet, ref iterator);
            }
        }

        /// <summary>
        /// Gets the properties of the current schematic being processed or the altium project
        /// </summary>
        /// <returns>A collection of properties</returns>
        private IEnumerable<CADProperty> GetAssemblyProperties()
        {
            // This set ignores case and is used only by the schematic branch; the project branch
            // adds every parameter without deduplication.
            HashSet<string> processedProperties = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            List<CADProperty> properties = new List<CADProperty>();

            //Get search for the properties in the project
            if (_infoReader is ProjectInfoReader)
            {
                // Project reader: each project parameter becomes a property whose id equals its
                // name, with the value trimmed when not null.
                EDP.IProject project = _infoReader.GetProject();

                int paramCount = project.DM_ParameterCount();
                for (int i = 0; i < paramCount; i++)
                {
                    EDP.IParameter parameter = project.DM_Parameters(i);

                    string name = parameter.DM_Name();
                    string value = parameter.DM_Value()?.Trim();

                    properties.Add(new CADProperty(name, name, value, parameter.GetCADType()));
                }

                return properties;
            }

            if (_infoReader is DocumentInfoReader)
            {
                // Document reader: only the first document is read, and with no documents the
                // result is empty.
                EDP.IDocument document = _infoReader.GetDocuments().FirstOrDefault();
                if (document == null)
                {
                    return Enumerable.Empty<CADProperty>();
                }

                string path = document.DM_FullPath();

                var schDoc = SCH.ISch_ServerInterfaceHelper.GetSchDocumentByPath(SCH.GlobalVars.SchServer, path);
                if (schDoc == null)
                {
                    schDoc = SCH.ISch_ServerInterfaceHelper.LoadSchDocumentByPath(SCH.GlobalVars.SchServer, path);
                }

                var schEnumerator = schDoc.SchIterator_Create();
                schEnumerator.AddFilter_ObjectSet(new SCH.TObjectSet(SCH.TObjectId.eParameter));
                schEnumerator.SetState_IterationDepth(IterationDepth: SCH.TIterationDepth.eIterateFirstLevel); //<-- Magic happens here, do not iterate parameters belonging to sch components inside the schematic.

                try
                {
                    var component = schEnumerator.FirstSchObject() as SCH.ISch_Parameter;
                    while (component is object)
                    {
                        string name = component.GetState_Name();
                        string value = component.GetState_CalculatedValueString();
                        // A parameter is skipped if its name is empty, its calculated value is
                        // exactly "*", or its name is already taken in any casing. For example,
                        // "Title" and "TITLE" produce one property, from the first seen.
                        if (!string.IsNullOrEmpty(name) && !string.Equals(value, "*") && !processedProperties.Contains(name))
                        {
                            properties.Add(new CADProperty("partProperty_" + name, name, value, component.GetCADType()));
                            processedProperties.Add(name);
                        }

                        component = schEnumerator.NextSchObject() as SCH.ISch_Parameter;
                    }
                }
                catch (Exception ex)
                {
                    // A failure mid-iteration keeps the properties gathered so far and only logs a
                    // warning; the finally block still destroys the iterator.
                    Log.Warn("AltiumAssemblyEntity.GetProperties(). Failed to retrieve properties from sch component '{0}', message '{1}'", Name, ex.Message);
                }
                finally
                {
                    schDoc.SchIterator_Destroy(ref schEnumerator);
                }

                return properties;
            }

            return Enumerable.Empty<CADProperty>();
        }
    }
}
