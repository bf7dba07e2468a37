/*
 * Presents an NX part, and the assembly component it sits in, as a CAD entity for the serializer.
 * The public constructor starts from a part's root component. GetItems builds child adapters
 * through the private constructor, so the tree is walked one level per Items read. Identity comes
 * from the lowercased file name plus the fixed configuration "Default". Items, Properties,
 * Thumbnail and FileReferences are rebuilt on each read, and the file references pair the native
 * file with exporters that write their files only when asked.
 */
using NXOpen;
using NXOpen.Assemblies;
using SelsaRix.InternalLogger;
using SelsaRix.Serializer.Model;
using ZalroFen.Exporters;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;

namespace ZalroFen.Models
{
    internal class NXEntityCADAdapter : ICADEntity
    {
        private readonly Component component;
        private readonly Part part;

        private NXEntityCADAdapter(Part part, Component component)
        {
            this.part = part;
            this.component = component;
        }

        public NXEntityCADAdapter(Part part)
        {
        
            this.part = part;
            // RootComponent may be null for a part with no assembly; Type and GetItems treat that
            // as a plain part with no children.
            this.component = this.part.ComponentAssembly.RootComponent;
        }
        /// <summary>
        /// For example, C:\Parts\Bracket.PRT with Default gives bracket.prt_Default. The directory
        /// is dropped, so same-named files in different folders share an id.
        /// </summary>
        private string GetSourceId(string filePath,string configurationName)
        {
            return string.Format("{0}_{1}"
                                  , Path.GetFileName(filePath).ToLower().Trim()
                                  , configurationName
                                  );
        }
        public string SourceId => GetSourceId(this.FilePath, this.ConfigurationName);
        public string Name { get => Path.GetFileNameWithoutExtension(FilePath); }

        public string FilePath => part.FullPath;

        public CADEntityType Type
        {
            get
            {
                // No component or no children means Part; any child makes it an Assembly.
                if (component == null) { return CADEntityType.Part; }
                if (component.GetChildren().Length == 0) { return CADEntityType.Part; }
                return CADEntityType.Assembly;
            }
        }

        public string ConfigurationName { get => "Default"; }

        public bool IsVirtual { get => false; }

        public bool IsPurchased => false;

        public bool IsExcludedFromBOM => false;

        public string BOMExcludReason => null;

        public string CreatedBy => GetCreatedBy(FilePath);

        /// <summary>
        /// Returns the current clock time at each read, not a time taken from the file.
        /// </summary>
        public DateTime CreationTime => DateTime.Now; 

        public IEnumerable<CADEntityInstance> Items { get => GetItems(); }

        public IEnumerable<CADProperty> Properties { get => GetProperties(); }

        public CADReferenceData Thumbnail
        {
            get
            {
                return new NXThumbnailExporter(part, SourceId);
            }
        }

        public IEnumerable<CADFileReference> FileReferences
        {
            get
            {
                // New exporter instances are made on each read. The STEP exporter gets Type so
                // that assemblies are marked as complex files.
                return new List<CADFileReference>
                {
                    new CADFileReference(FilePath,CADReferenceDataType.NativeCAD,isTemporary:false),
                    new CADFileReference(FilePath,CADReferenceDataType.BomViewer,isTemporary:false),
                    new NXModelPDFAdapter(Session.GetSession(), part),
                    new NXStepExporter(Session.GetSession(),part,StepCreator.ExportAsOption.Ap214,Type),
                    new NXStlExporter(Session.GetSession(),part,Type),
                    new NXDrawingDWGExporter(Session.GetSession(),part),
                    new NXDrawingPDFExporter(Session.GetSession(), part)
                };
            }
        }

        public Part GetNativeObject()
        {
            return part;
        }

        private List<CADEntityInstance> GetItems()
        {
            List<CADEntityInstance> items = new List<CADEntityInstance>();

            if (component==null) { return items; }
            // Inside this loop, part is the child Component, shadowing the field.
            foreach (Component part in component.GetChildren())
            {
                // Suppressed components, and those whose prototype is not a Part, are skipped.
                if (part.Prototype is Part subPart && !part.IsSuppressed)
                {
                    string strPartDocSourceKey = GetSourceId(subPart.FullPath, "Default");
                    // Occurrences of the same file are merged by SourceId, ignoring case; three
                    // occurrences of bolt.prt give one item with quantity 3.
                    CADEntityInstance partInstance = items.Find(x => string.Equals(x.Entity.SourceId, strPartDocSourceKey, StringComparison.OrdinalIgnoreCase));
                    if (partInstance != null)
                    {
                        // already there
                        partInstance.Quantity++;
                    }
                    else
                    {
                        // The first occurrence's component is kept, so the child's own Type and
                        // Items follow that occurrence.
                        NXEntityCADAdapter itemEntity = new NXEntityCADAdapter(subPart, part);
                        partInstance = new CADEntityInstance(itemEntity, 1);
                        items.Add(partInstance);
                    }
                }
            }

            return items;
        }

        private List<CADProperty> GetProperties()
        {
            List<CADProperty> properties = new List<CADProperty>();

            // Only user attributes are read. Each becomes a property with its title as both name
            // and title and its text form as the value.
            NXOpen.NXObject.AttributeInformation[] attributes = this.part.GetUserAttributes();

            foreach (var attr in attributes)
            {
                properties.Add
                    (
                        new CADProperty
                        (name:attr.Title,
                        title:attr.Title,
                        value:attr.StringValue,
                        type: NxPropTypeToSelsaRixType(attr.Type)
                        )
                    );
            }
            return properties;
        }

        private string GetCreatedBy(string filePath)
        {
            string createdBy = string.Empty;
            try
            {
                // A missing file or any failure yields an empty string; failures are logged at
                // info level.
                if (!File.Exists(filePath)) { return createdBy; }
                // The owner comes from the file's Windows access control list as an account name.
                createdBy = File.GetAccessControl(filePath).GetOwner(typeof(NTAccount)).ToString();
            }
            catch (Exception ex)
            {
                Log.Info("CreoEntityCADAdapter.GetCreatedBy(). Failed to get file owner name with message " + ex.Message);
            }

            return createdBy;
        }

        private SelsaRix.Serializer.Model.CADPropertyType NxPropTypeToSelsaRixType(NXOpen.NXObject.AttributeType nxType)
        {
            CADPropertyType propType = CADPropertyType.String;
            // Boolean maps to YesNo, Integer and Real map to Number, and every other type maps to
            // String.
            switch (nxType)
            {
                case NXObject.AttributeType.Boolean:
                    propType = CADPropertyType.YesNo;
                    break;
                case NXObject.AttributeType.Integer:
                case NXObject.AttributeType.Real:
                    propType = CADPropertyType.Number;
                    break;
                case NXObject.AttributeType.String:
                    propType = CADPropertyType.String;
                    break;
                default:
                    propType = CADPropertyType.String;
                    break;
            }
            return propType;
        }
    }
}
