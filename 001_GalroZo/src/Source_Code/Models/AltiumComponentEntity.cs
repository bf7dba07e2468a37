/*
 * Wraps one Altium design component as a leaf part entity for the lazy base class. The source id
 * joins the source library name and the library reference with a backslash, and also serves as the
 * file path. The thumbnail adapter and the parameter properties are built from the same component.
 */
using GalroZo.Source_Code.Adapters;

using SelsaRix.Serializer.Model;

using System.Collections.Generic;

namespace GalroZo.Source_Code.Models
{
    internal class AltiumComponentEntity : AbstractAltiumEntity
    {
        public override CADEntityType Type => CADEntityType.Part;

        EDP.IComponent _component;

        public AltiumComponentEntity(EDP.IComponent component)
        {
            _component = component;
        }

        public EDP.IDocument GetParentDocument()
        {
            return _component.DM_OwnerDocument();
        }

        /// <summary>
        /// For example, library "Res.SchLib" with reference "RES" gives "Res.SchLib\RES".
        /// </summary>
        protected override string GetSourceId() => _component.DM_SourceLibraryName() + "\\" + _component.DM_LibraryReference();

        /// <summary>
        /// The item ID property in BOM preview is equivalent to the library reference in altium
        /// </summary>
        protected override string GetName() => _component.DM_LibraryReference();

        protected override string GetFilePath() => SourceId;

        protected override CADFileReference GetThumbnail() => new AltiumSchThumbnailAdapter(_component);

        protected override List<CADEntityInstance> GetItems() => null;

        /// <summary>
        /// Each component parameter becomes a property whose id and name are both the parameter
        /// name. Values are trimmed when not null, and duplicate names are kept.
        /// </summary>
        protected override List<CADProperty> GetProperties()
        {
            List<CADProperty> properties = new List<CADProperty>();
            int paramCount = _component.DM_ParameterCount();
            for (int j = 0; j < paramCount; j++)
            {
                var parameter = _component.DM_Parameters(j);

                string id = parameter.DM_UniqueId();

                string name = parameter.DM_Name();

                string value = parameter.DM_Value()?.Trim();

                CADPropertyType type = parameter.GetCADType();

                CADProperty cadProp = new CADProperty(name, name, value, type);

                properties.Add(cadProp);
            }
            return properties;
        }
    }
}
