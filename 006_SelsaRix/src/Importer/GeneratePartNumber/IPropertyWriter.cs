using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.Serializer;
using SelsaRix.Serializer.Model;

namespace SelsaRix.Importer.GeneratePartNumber
{
    /// <summary>
    /// Describes API for writing properties to different storages.
    /// Requires serializer context to get access to underlying native element.
    /// </summary>
    public interface IPropertyWriter
    {
        /// <summary>
        /// Returns whether the value was written to the given storage.
        /// </summary>
        bool WriteProperty(ICADEntity entity, string propName, string propValue, PartNumberStorage storage);
        /// <summary>
        /// The current value is returned through propValue when the property exists in the named
        /// configuration.
        /// </summary>
        bool PropertyExist(ICADEntity entity, string propName, string configName, out string propValue);
        bool BoMPropertyExist(ICADEntity entity, out string propVal);
    }
}
