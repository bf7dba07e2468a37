using System;
using System.Collections.Generic;
using System.Linq;
using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.Serializer;
using SelsaRix.Serializer.Model;

namespace SelsaRix.Tests.Importer
{
    /// <summary>
    /// A CAD document or component as a CAD add-in would hand it to the importer.
    /// </summary>
    public class Entity : ICADEntity
    {
        public Entity(string name, CADEntityType type = CADEntityType.Part, string partNumber = null)
        {
            Name = name;
            SourceId = "src-" + name;
            FilePath = "/models/" + name + (type == CADEntityType.Assembly ? ".asm" : ".prt");
            Type = type;
            Properties = new List<CADProperty>
            {
                new CADProperty("pn", "Part Number", partNumber ?? "PN-" + name),
                new CADProperty("desc", "Description", "The " + name)
            };
        }

        public string SourceId { get; set; }
        public string Name { get; }
        public string FilePath { get; set; }
        public CADEntityType Type { get; }
        public string ConfigurationName => "Default";
        public bool IsVirtual => false;
        public bool IsPurchased { get; set; }
        public bool IsExcludedFromBOM { get; set; }
        public string BOMExcludReason { get; set; }
        public string CreatedBy => "tester";
        public DateTime CreationTime => new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
        public CADReferenceData Thumbnail { get; set; }
        public IEnumerable<CADFileReference> FileReferences { get; set; } = new List<CADFileReference>();
        public List<CADEntityInstance> Children { get; } = new List<CADEntityInstance>();
        public IEnumerable<CADEntityInstance> Items => Children;
        public IEnumerable<CADProperty> Properties { get; set; }

        public Entity Add(Entity child, int quantity = 1)
        {
            Children.Add(new CADEntityInstance(child, quantity));
            return this;
        }
    }

    public class Context : SerializerContext
    {
        public override string SourceProductVersion => "1.0";
        public override string SourceProductName => "TestCAD";
        public override string GetSourceID(ICADEntity curDocument) => curDocument.SourceId;
    }

    public static class CadModel
    {
        /// <summary>
        /// A BOM template with "Description" and a catalog template with "Description" and
        /// "Material"; the BoM sends only what the catalog does not.
        /// </summary>
        public static ConfigurationModel Configuration(EBOMType bomType)
        {
            var bomTemplate = new BOMTemplate("Bom");
            bomTemplate.Value.Add("Description");
            bomTemplate.Value.Add("Finish");
            var catalogTemplate = new BOMTemplate("Catalog");
            catalogTemplate.Value.Add("Description");
            return new ConfigurationModel
            {
                BOMtype = bomType,
                BomTemplate = "Bom",
                CatalogTemplate = "Catalog",
                Templates = new List<BOMTemplate> { bomTemplate, catalogTemplate },
                SelsaRixCatalog = new NameValuePair<string>("Test Items", null),
                SelsaRixTemplate = new NameValuePair<string>("Default", "tpl-1"),
                SendThumbnails = true
            };
        }

        /// <summary>
        /// Top (assembly) holds 2 Frame sub-assemblies and 4 Bolts; each Frame holds 3 Bolts and
        /// 1 Plate.
        /// </summary>
        public static Entity TwoLevelAssembly(string prefix = "")
        {
            var bolt = new Entity(prefix + "Bolt");
            var plate = new Entity(prefix + "Plate");
            var frame = new Entity(prefix + "Frame", CADEntityType.Assembly).Add(bolt, 3).Add(plate);
            return new Entity(prefix + "Top", CADEntityType.Assembly).Add(frame, 2).Add(bolt, 4);
        }

        public static BOMSerializer Serialize(EBOMType bomType, ICADEntity root, Func<IEnumerable<string>> catalogIds = null)
        {
            var serializer = new BOMSerializer(new List<ICADEntity> { root }, new Context { Configuration = Configuration(bomType) }, catalogIds);
            serializer.GetBoMObject(bomType);
            return serializer;
        }

        public static BoMDocumentItem Item(this IEnumerable<BoMDocumentItem> items, string name) => items.Single(i => i.name == "PN-" + name);
    }
}
