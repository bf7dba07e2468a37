/*
 * Maps each component's UniqueIdName to its parameter dictionary from the Altium BOM engine for
 * the current project. The map is cached in a static instance shared by all callers.
 * GetBomEngineHelper rebuilds it whenever no cache exists, the current project is a different
 * object, or the project needs compiling, in which case it compiles first. Callers then look up
 * components by unique id with GetBomComponentByUniqueId.
 */
using System;
using EDP = Altium.SDK.Interfaces.EmbeddedDataProcessing;
using SelsaRix.InternalLogger;
using System.Collections.Generic;

namespace GalroZo.Source_Code
{
    public class BomEngineHelper
    {
        private readonly Dictionary<string, EDP.IBomParameterDictionary> components;
        private static BomEngineHelper bomEngineHelper = null;
        private static EDP.IProject cachedProject = null;

        public static BomEngineHelper GetBomEngineHelper()
        {
            var currentProject = DataManager.GetCurrentProject();

            // Projects are compared by reference, so any different project object triggers a
            // rebuild.
            if (bomEngineHelper == null || !ReferenceEquals(currentProject, cachedProject) || currentProject.DM_NeedsCompile())
            {
                if (currentProject.DM_NeedsCompile())
                {
                    var compileResult = currentProject.DM_Compile();
                    Log.Info("BomEngineHelper.GetBomEngineHelper(). Current project has been complled with status: '{0}'", compileResult);
                }

                var componentsMap = GetComponentsMap(currentProject);
                // On failure, an empty helper is returned without touching the cache, so the next
                // call tries again to build the map.
                if (componentsMap == null)
                {
                    return new BomEngineHelper(new Dictionary<string, EDP.IBomParameterDictionary>());
                }

                bomEngineHelper = new BomEngineHelper(componentsMap);
                cachedProject = currentProject;
            }

            return bomEngineHelper;
        }

        /// <summary>
        /// Lookup uses the dictionary's default case-sensitive key comparison. An unknown id
        /// returns null, as a null or empty id does, but only the latter is logged.
        /// </summary>
        public EDP.IBomParameterDictionary GetBomComponentByUniqueId(string uniqueIdName)
        {
            if (string.IsNullOrEmpty(uniqueIdName))
            {
                Log.Error("BomEngineHelper.GetBomComponentByUniqueId(). UniqueIdName cannot be null");
                return null;
            }

            components.TryGetValue(uniqueIdName, out var result);

            return result;
        }

        private BomEngineHelper(Dictionary<string, EDP.IBomParameterDictionary> components) 
        {
            this.components = components;
        }

        /// <summary>
        /// Turns any exception from the BOM engine into a logged null, which GetBomEngineHelper
        /// takes as a reason not to cache.
        /// </summary>
        private static Dictionary<string, EDP.IBomParameterDictionary> GetComponentsMap(EDP.IProject currentProject)
        {
            var resultDictionary = new Dictionary<string, EDP.IBomParameterDictionary>();
            try
            {
                resultDictionary = GetComponentsHelper(currentProject);
            }
            catch (Exception ex)
            {
                Log.Error("BomEngineHelper.GetComponentsMap(). Failed to retrieve properties from BOM Engine. error '{}'", ex.Message);
                return null;
            }

            return resultDictionary;
        }

        private static Dictionary<string, EDP.IBomParameterDictionary> GetComponentsHelper(EDP.IProject currentProject)
        {
            var resultDictionary = new Dictionary<string, EDP.IBomParameterDictionary>();
            var bomMenager = EDP.IBomManagerFactoryHelper.GetManagerForProject(EDP.Utils.GetBomManagerFactory(), currentProject);

            // The BOM manager is updated before its options are changed and its schema is read.
            bomMenager.Update(true, true);

            // Auto grouping is turned off and the group order is set to an empty string before the
            // schema is fetched.
            var bomMenagerOptions = EDP.IBomManagerHelper.GetOptions(bomMenager);
            bomMenagerOptions.SetAutoGroup(false);
            bomMenagerOptions.SetGroupOrder("");

            var componentList = EDP.IBomSchemaHelper.GetComponents(EDP.IBomManagerHelper.GetSchema(bomMenager));

            for (int index = 0; index < componentList.GetCount(); index++)
            {
                var currentComponent = EDP.IBomComponentListHelper.GetItem(componentList, index);
                var parameters = EDP.IBomComponentHelper.GetParameters(currentComponent);
                var uniqueIdName = parameters.GetStrValue("UniqueIdName");

                // Components without a UniqueIdName cannot be looked up, so they are skipped.
                if (string.IsNullOrEmpty(uniqueIdName))
                {
                    continue;
                }

                // With duplicate ids, the first component wins: ids A, B, A give a map of A to the
                // first component and B to the second.
                if (!resultDictionary.ContainsKey(uniqueIdName))
                {
                    resultDictionary.Add(uniqueIdName, parameters);
                }
            }

            return resultDictionary;
        }
    }
}
