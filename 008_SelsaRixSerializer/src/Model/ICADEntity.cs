using System;
using System.Collections.Generic;

namespace SelsaRix.Serializer.Model
{
    /// <summary>
    /// A document or component read from a CAD program, as the serializer and the importer see it.
    /// </summary>
    public interface ICADEntity
    {
        string SourceId { get; }
        string Name { get; }
        string FilePath { get; }
        CADEntityType Type { get; }
        string ConfigurationName { get; }
        bool IsVirtual { get; }
        bool IsPurchased { get; }
        bool IsExcludedFromBOM { get; }
        string BOMExcludReason { get; }
        string CreatedBy { get; }
        DateTime CreationTime { get; }
        CADReferenceData Thumbnail { get; }
        IEnumerable<CADFileReference> FileReferences { get; }
        IEnumerable<CADEntityInstance> Items { get; }
        IEnumerable<CADProperty> Properties { get; }
    }

    public enum CADEntityType
    {
        Unknown,
        Part,
        Assembly,
        Product,
        AltiumComponent
    }

    /// <summary>
    /// One child of an assembly with how many times it is used there.
    /// </summary>
    public class CADEntityInstance
    {
        public CADEntityInstance(ICADEntity entity, int quantity = 1)
        {
            Entity = entity;
            Quantity = quantity;
        }

        public ICADEntity Entity { get; }
        public int Quantity { get; set; }
    }
}
