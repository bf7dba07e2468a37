/*
 * Gives the serializer fixed AutoCAD Electrical product details, takes each entity's source ID
 * from the entity itself, and returns BOM document names as given.
 */
using SelsaRix.AutoCADElectrical.Models;
using SelsaRix.Serializer;
using SelsaRix.Serializer.Model;

namespace SelsaRix.AutoCADElectrical.Models
{
    public class AutoCADElectricalSerializerContext : SerializerContext
    {
        public override string SourceProductVersion => "1.0.0.0";

        public override string SourceProductName => "AutoCAD Electrical";

        public override string GetSourceID(ICADEntity curDocument)
        {
            // A null entity falls back to the base context's ID; otherwise the entity's own
            // SourceId is used, such as an assembly's lowercased file name.
            return curDocument != null ? curDocument.SourceId : base.GetSourceID(curDocument);        
        }

        public override string GetBoMDocumentName(string bomDocumentName)
        {
            return (int?)this.Configuration?.BOMtype == 0 ? $"{bomDocumentName}" : bomDocumentName;
        }
    }
}
