/*
 * Presents an Altium document as an assembly entity. Its identity, name and path come straight
 * from the wrapped document. Its children are built by compiling the document and wrapping each
 * component it then reports in an AltiumComponentEntity. It has no thumbnail and no properties of
 * its own.
 */
using EDP;
using SelsaRix.Serializer.Model;
using System.Collections.Generic;

namespace GalroZo.Source_Code.Models
{
    internal class AltiumDocumentEntity : AbstractAltiumEntity
    {
        private IDocument _document;
        public override CADEntityType Type => CADEntityType.Assembly;

        public AltiumDocumentEntity(IDocument document)
        {
            _document = document;
        }
        protected override string GetSourceId()
        {
            return _document.DM_DocumentID();
        }

        protected override string GetName()
        {
            return _document.DM_FileName();
        }

        protected override string GetFilePath()
        {
            return _document.DM_FullPath();
        }

        protected override CADFileReference GetThumbnail()
        {
            return null;
        }

        protected override List<CADEntityInstance> GetItems()
        {
            List<CADEntityInstance> items = new List<CADEntityInstance>();

            // DM_Compile runs on every GetItems call and before the count is read, so the loop
            // below sees the components as they stand after compiling.
            _document.DM_Compile();
            int numOfComponents = _document.DM_ComponentCount();
            for (int i = 0; i < numOfComponents; i++)
            {
                var component = _document.DM_Components(i);
                var subEntity = new AltiumComponentEntity(component);
                items.Add(new CADEntityInstance(subEntity));
            }
            return items;
        }

        protected override List<CADProperty> GetProperties()
        {
            return new List<CADProperty>();
        }
    }
}
