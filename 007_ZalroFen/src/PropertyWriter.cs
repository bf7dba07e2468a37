/*
 * Implements IPropertyWriter for NX parts. Lookups search the adapter's property list
 * case-insensitively, and writes set a string user attribute on the underlying NX part.
 */
using NXOpen;
using SelsaRix.ConfigurationStore;
using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.Importer.GeneratePartNumber;
using SelsaRix.InternalLogger;
using SelsaRix.Serializer.Model;
using System;
using System.Linq;

namespace ZalroFen
{
    class PropertyWriter : IPropertyWriter
    {
        /// <summary>
        /// Always false with an empty value, so a BOM property is never reported as existing.
        /// </summary>
        public bool BoMPropertyExist(ICADEntity entity, out string propVal)
        {
            propVal = string.Empty;
            return false;
        }

        public bool PropertyExist(ICADEntity entity, string propName, string configName, out string propValue)
        {
            // configName is ignored and the first culture-invariant, case-insensitive match wins;
            // a non-string value yields null but still returns true.
            var prop = entity.Properties.FirstOrDefault(p => string.Equals(p.Name, propName, StringComparison.InvariantCultureIgnoreCase));
            if (prop != null)
            {
                propValue = prop.Value as string;
                return true;
            }
            propValue = null;
            return false;
        }

        public bool WriteProperty(ICADEntity entity, string propName, string propValue, PartNumberStorage storage)
        {
            try
            {
                // storage is ignored; an entity that is not an NXEntityCADAdapter makes this call
                // run on null, and the catch turns the resulting exception into false.
                Part part = (entity as ZalroFen.Models.NXEntityCADAdapter).GetNativeObject();

                if (part == null)
                {
                    Log.Error("PropertyWriter.WriteProperty(). Failed to get native NX part object.");
                    return false;
                }

                // Update.Option.Now applies the attribute immediately instead of deferring it.
                part.SetUserAttribute(new NXObject.AttributeInformation()
                {
                    Title = propName,
                    StringValue = propValue,
                    Type = NXObject.AttributeType.String
                }, Update.Option.Now);
            }
            catch (Exception ex)
            {
                Log.Error("PropertyWriter.WriteProperty(). Failed to write property '{0}' with value '{1}' into '{2}' with message '{3}'", propName, propValue, entity.Name, ex.Message);
                return false;
            }
            // Returns true only when the attribute was written.
            return true;
        }
    }
}
