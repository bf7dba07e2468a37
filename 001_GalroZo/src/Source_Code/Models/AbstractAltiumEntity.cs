/*
 * Base for Altium CAD entities that turns each ICADEntity member into a lazily computed value:
 * subclasses supply the abstract Get* factories, and the getters call them on first access and
 * keep the result. Some members are fixed here for every subclass: not virtual, not purchased, and
 * no file references. Configuration name, BOM exclusion, author and creation time are virtual
 * defaults that subclasses may override.
 */
using SelsaRix.Serializer.Model;

using System;
using System.Collections.Generic;

namespace GalroZo.Source_Code.Models
{
    internal abstract class AbstractAltiumEntity : ICADEntity
    {
        public abstract CADEntityType Type { get; }

        private string _sourceId;
        public string SourceId
        {
            get
            {
                // The cache test is IsNullOrEmpty, so a factory that returns null or "" is called
                // again on every access; Name and FilePath below follow the same rule.
                if(string.IsNullOrEmpty(_sourceId))
                {
                    _sourceId = GetSourceId();
                }

                return _sourceId;
            }
        }

        private string _name;
        public string Name
        {
            get
            {
                if (string.IsNullOrEmpty(_name))
                {
                    _name = GetName();
                }

                return _name;
            }
        }

        private string _filePath;
        public string FilePath
        {
            get
            {
                if (string.IsNullOrEmpty(_filePath))
                {
                    _filePath = GetFilePath();
                }

                return _filePath;
            }
        }

        public virtual string ConfigurationName => null;

        public bool IsVirtual => false;

        public bool IsPurchased => false;

        public virtual bool IsExcludedFromBOM => false;

        public virtual string BOMExcludReason => null;

        public virtual string CreatedBy => null;

        public virtual DateTime CreationTime => DateTime.MinValue;

        private CADFileReference _thumbnail;
        public CADReferenceData Thumbnail
        {
            get
            {
                // Only a non-null thumbnail is cached; a null result makes the next read call
                // GetThumbnail again.
                if (_thumbnail == null)
                {
                    _thumbnail = GetThumbnail();
                }
                return _thumbnail;
            }
        }

        public IEnumerable<CADFileReference> FileReferences => null;

        private List<CADEntityInstance> _items;
        public IEnumerable<CADEntityInstance> Items
        {
            get
            {
                // For Part types GetItems is never called and null is returned, so parts have no
                // children.
                if (CADEntityType.Part == Type)
                {
                    return null;
                }

                if (_items == null)
                {
                    _items = GetItems();
                }
                return _items;
            }
        }

        private List<CADProperty> _properties;
        public IEnumerable<CADProperty> Properties
        {
            get
            {
                // Built once on first access; later reads return the same list instance.
                if (_properties == null)
                {
                    _properties = GetProperties();
                }
                return _properties;
            }
        }

        protected abstract string GetSourceId();
        protected abstract string GetName();
        protected abstract string GetFilePath();
        protected abstract CADFileReference GetThumbnail();
        protected abstract List<CADEntityInstance> GetItems();
        protected abstract List<CADProperty> GetProperties();
    }
}
