/*
 * Writes a parameter onto one component inside a schematic library file, found by the library's
 * path and the component's library reference. WriteProperty gets the library from a component
 * entity's parent document and hands off to WritePropertyHelper, which PropertyWriter also calls
 * directly for libraries that are not database libraries. Each failure along the way is logged as
 * a warning and returned as false: wrong entity type, missing parent document, missing file,
 * failed load or unknown library reference. The library is changed in memory through the schematic
 * server; no save happens here.
 */
using EDP;
using SCH;
using GalroZo.Source_Code.Models;
using SelsaRix.ConfigurationStore.Enums;
using SelsaRix.Importer.GeneratePartNumber;
using SelsaRix.Serializer.Model;
using System;
using System.Linq;
using static SelsaRix.InternalLogger.Log;
using static SCH.GlobalVars;

namespace GalroZo.Source_Code.GeneratePartNumber
{
    internal class SchLibPropertyWriter : IPropertyWriter
    {
        public bool BoMPropertyExist(ICADEntity entity, out string propVal)
        {
            propVal = string.Empty;
            return false;
        }

        public bool PropertyExist(ICADEntity entity, string propName, string configName, out string propValue)
        {
            // Gives null when no name matches (ignoring case) or the value is not a string; the
            // return value only says whether the name matched.
            var prop = entity.Properties.FirstOrDefault(p => string.Equals(propName, p.Name, StringComparison.InvariantCultureIgnoreCase));
            propValue = prop?.Value as string;
            return prop != null;
        }

        public bool WriteProperty(ICADEntity entity, string propName, string propValue, PartNumberStorage storage)
        {
            var altiumComponent = entity as AltiumComponentEntity;

            if (altiumComponent == null)
            {
                Warn("PropertyWriter.WriteProperty(). Failed to cast to component entity.");
                return false;
            }

            var library = altiumComponent.GetParentDocument();

            if (library == null)
            {
                Warn("PropertyWriter.WriteProperty(). Failed to resolve library object.");
                return false;
            }

            // Exceptions from the helper are logged with the property name and turned into false.
            try
            {
                return WritePropertyHelper(library.DM_FullPath(), entity.Name, propName, propValue);
            }
            catch (System.Exception ex)
            {
                Warn("PropertyWriter.WriteProperty(). Failed to write property '{0}' with message '{1}'", propName, ex.Message);
            }

            return false;
        }

        public bool WritePropertyHelper(string libraryFullFileName,
            string componentEntityName,
            string propName,
            string propValue)
        {
            // The file must exist on disk before the schematic server is asked to load it.
            if (!System.IO.File.Exists(libraryFullFileName))
            {
                Warn("PropertyWriter.WriteProperty(). Cannot find library at location '{0}'.", libraryFullFileName);
                return false;
            }

            // A loaded document that is not a schematic library becomes null after the cast and is
            // rejected below.
            ISch_Lib schDocumentByPath = SchServer.LoadSchDocumentByPath(libraryFullFileName) as ISch_Lib;

            if (schDocumentByPath == null)
            {
                Warn("PropertyWriter.WriteProperty(). Failed to load library from path '{0}'.", libraryFullFileName);
                return false;
            }

            // The entity name is used as the library reference to find the component.
            ISch_Component state_SchComponentByLibRef = schDocumentByPath.GetState_SchComponentByLibRef(componentEntityName);

            if (state_SchComponentByLibRef == null)
            {
                Warn("PropertyWriter.WriteProperty(). Cannot find component with lib ref'{0}'.", componentEntityName);
                return false;
            }

            // A missing parameter is added as a visible, enabled, editable text parameter. An
            // existing one keeps its flags. The text is set in both cases, and then true is
            // returned.
            ISch_Parameter sch_Parameter = state_SchComponentByLibRef.GetState_SchParameterByName(propName);
            if (sch_Parameter == null)
            {
                sch_Parameter = state_SchComponentByLibRef.AddSchParameter();
                sch_Parameter.SetState_Name(propName);
                sch_Parameter.SetState_IsHidden(false);
                sch_Parameter.SetState_ParamType(TParameterType.eTextParameter);
                sch_Parameter.SetState_Disabled(false);
                sch_Parameter.SetState_ReadOnlyState(TParameter_ReadOnlyState.eParameterReadOnlyState_None);
            }
            sch_Parameter.SetState_Text(propValue);

            return true;
        }
    }
}
