/*
 * Library backed by a file that the integrated library manager reads directly. It reports every
 * non-empty parameter name of every component in the file, de-duplicated ignoring case. Its id is
 * the lower-cased path, so the same file reached with different casing counts once.
 */
using System;
using System.Collections.Generic;
using EDP;
using SCH;

namespace GalroZo.Source_Code
{
    class SchematicLibrary : IAltiumLibrary
    {
        private readonly string libraryFullFileName;

        public SchematicLibrary(string libraryFullFileName)
        {
            this.libraryFullFileName = libraryFullFileName;
        }

        public IEnumerable<string> GetAllPropertiesFromAllComponents()
        {
            var properties = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            var libManager = EDP.Utils.LoadIntegratedLibraryManager();

            // Unlike DatabaseLibrary, nothing is installed first; the manager is queried with the
            // path as given.
            var componentCount = libManager.GetComponentCount(libraryFullFileName);
            for (var i = 0; i < componentCount; i++)
            {
                var parameterCount = libManager.GetParameterCount(libraryFullFileName, i);
                for (var j = 0; j < parameterCount; j++)
                {
                    var paramName = libManager.GetParameterName(libraryFullFileName, i, j);
                    if (!string.IsNullOrEmpty(paramName))
                    {
                        properties.Add(paramName);
                    }
                }
            }

            return properties;
        }

        public string GetId()
        {
            return libraryFullFileName.ToLower();
        }
    }
}
