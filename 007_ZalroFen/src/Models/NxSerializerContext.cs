/*
 * Gives the serializer NX-specific identity: a fixed product name and the version read from the
 * UGII_FULL_VERSION session variable on each access. It also supplies the configuration name
 * "Default", which the entity adapter uses too, and each entity's own SourceId.
 */
using SelsaRix.Serializer;
using SelsaRix.Serializer.Model;
using NXOpen;

namespace ZalroFen.Models
{
    internal class NXSerializerContext : SerializerContext
    {
        private readonly Session session;

        public override string SourceProductVersion 
        {
            get => session.GetEnvironmentVariableValue("UGII_FULL_VERSION");
        }

        public override string SourceProductName 
        { 
            get => "Siemens_NX"; 
        }

        public override string DefaultConfiguration 
        {
            get => "Default";
        }

        public override string GetSourceID(ICADEntity curDocument)
        {
            return curDocument.SourceId;
        }

        public NXSerializerContext(Session session)
        {
            this.session = session;
        }
    }
}
