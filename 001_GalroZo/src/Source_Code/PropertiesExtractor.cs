/*
 * Gathers property (parameter) names and related facts from projects, schematic sheets, integrated
 * libraries and database libraries. Most database-library queries go through InitDbLib, which
 * compiles the document and installs the library when its path is not yet installed. It then hands
 * the library document to a callback and uninstalls the library only if it installed it.
 * Project-wide lists walk each schematic sheet and its child sheets and skip components that are
 * excluded from the BOM or not fitted in the current variant. They also add a fixed set of extra
 * names. The BOM's visible columns are parsed from an outputer parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SelsaRix.InternalLogger;
using SelsaRix.Serializer.Model;


namespace GalroZo.Source_Code
{
    class PropertiesExtractor
    {
        /// <summary>
        /// Extra name that GetProperties(project, true) adds to the project property list.
        /// </summary>
        private const string _defaultPnProperty = "Library Reference (Default)";

        /// <summary>
        /// Turns each parameter of the project's current variant into a CADProperty, passing the
        /// parameter name as both of the first two arguments. No current variant gives an empty
        /// list. A variant with a null or empty description gives null. Errors are logged, and the
        /// parameters collected before the error are returned.
        /// </summary>
        public List<CADProperty> GetVarintProperties(EDP.IProject project)
        {
            var outputCollection = new List<CADProperty>();
            try
            {
                
                var currentVariant = EDP.IProjectHelper.DM_CurrentProjectVariant(project);
                if (currentVariant == null)
                {
                    return outputCollection;
                }

                if (string.IsNullOrEmpty(currentVariant.DM_Description()))
                {
                    return null;
                }
                
                for (int i = 0; i < ((EDP.IDMObject)currentVariant).DM_ParameterCount(); i++)
                {
                    var parameter = EDP.IDMObjectHelper.DM_Parameters((EDP.IDMObject)currentVariant, i);
                    var paramName = parameter.DM_Name();
                    var value     = parameter.DM_Value();
                    outputCollection.Add(new CADProperty(paramName, paramName, value));
                }
            }
            catch (Exception e)
            {
                Log.Warn("PropertiesExtractor.GetVarintProperties(). Failed to retrieve variant parameters. Message '{0}'", e.Message);
            }

            return outputCollection;
        }

        /// <summary>
        /// Lists the parameter names of every component in an integrated library document. A
        /// document whose kind is not INTLIBRARY (compared ignoring case) gives null, and so does a
        /// manager that fails to load.
        /// </summary>
        public ICollection<string> GetIntLibProperties(EDP.IDocument document)
        {
            var dbLibFullFileName = document.DM_FullPath();

            if (!String.Equals(document.DM_DocumentKind(), "INTLIBRARY", StringComparison.InvariantCultureIgnoreCase))
            {
                Log.Warn("PropertiesExtractor.GetDbLibProperties(). '{0}' is not Integrated Library", dbLibFullFileName);
                return null;
            }

            document.DM_Compile();

            SCH.IIntegratedLibraryManager libManager = EDP.Utils.LoadIntegratedLibraryManager();

            if (libManager == null)
            {
                Log.Warn("PropertiesExtractor.GetDbLibProperties(). Failed to load '{0}' database library", dbLibFullFileName);
                return null;
            }

            // The installed check is an exact, case-sensitive path match against
            // GetInstalledLibraries, unlike DatabaseLibrary, which ignores case.
            bool libraryAlreadyInstalled = GetInstalledLibraries(libManager).Contains(dbLibFullFileName);
            if (!libraryAlreadyInstalled)
            {
                Log.Warn("PropertiesExtractor.GetDbLibProperties(). Installing database library '{0}'", dbLibFullFileName);
                libManager.InstallLibrary(dbLibFullFileName);
            }

            var properties = new HashSet<string>();
            // The outer bound comes from GetComponentCount, so i indexes components and j indexes
            // each component's parameters.
            int numTables = libManager.GetComponentCount(dbLibFullFileName);
            for (var i = 0; i < numTables; i++)
            {
                var parameterCount = libManager.GetParameterCount(dbLibFullFileName, i);
                for (var j = 0; j < parameterCount; j++)
                {
                    var paramName = libManager.GetParameterName(dbLibFullFileName, i, j);
                    properties.Add(paramName);

                }
            }

            // only removing those libraries which we've installed
            if (!libraryAlreadyInstalled)
            {
                Log.Warn("PropertiesExtractor.GetDbLibProperties(). Uninstalling database library '{0}'", dbLibFullFileName);
                libManager.UninstallLibrary(dbLibFullFileName);
            }

            return properties;
        }

        /// <summary>
        /// Installs the document's library into the manager when its exact path is not in the
        /// installed set. It returns false only when the manager cannot be loaded. It returns true
        /// both when it has just installed the library and when the library was already installed.
        /// </summary>
        public bool InstallIntLibIfNotInstalled(EDP.IDocument document)
        {
            var dbLibFullFileName = document.DM_FullPath();

            SCH.IIntegratedLibraryManager libManager = EDP.Utils.LoadIntegratedLibraryManager();

            if (libManager == null)
            {
                Log.Warn("PropertiesExtractor.GetDbLibProperties(). Failed to load '{0}' database library", dbLibFullFileName);
                return false;
            }

            bool libraryAlreadyInstalled = GetInstalledLibraries(libManager).Contains(dbLibFullFileName);
            if (!libraryAlreadyInstalled)
            {
                Log.Warn("PropertiesExtractor.GetDbLibProperties(). Installing database library '{0}'", dbLibFullFileName);
                libManager.InstallLibrary(dbLibFullFileName);
                return true;
            }

            return true;
        }

        /// <summary>
        /// Maps each table name to the key field found by GetDbLibPartNumber, which opens the
        /// library again for every table. A repeated table name throws, because Dictionary.Add
        /// rejects duplicate keys.
        /// </summary>
        public Dictionary<string, string> GetDbLibPartNumbersForTables(EDP.IDocument document, IEnumerable<string> tableNames)
        {
            var outputDict = new Dictionary<string, string>();

            foreach (var tableName in tableNames)
            {
                var parameter = GetDbLibPartNumber(document, tableName);
                outputDict.Add(tableName, parameter);
            }

            return outputDict;
        }

        /// <summary>
        /// Returns the first name that the library marks as a database key for the named table.
        /// Candidates come from the sorted field names of all enabled tables. The result is null if
        /// no name matches or if the manager cannot be loaded.
        /// </summary>
        public string GetDbLibPartNumber(EDP.IDocument document, string tableName)
        {
            // This call runs its own InitDbLib pass, separate from the one below, so the library
            // may be installed and uninstalled twice.
            var parameters = GetDbLibProperties(document);

            string partNumber = null;

            InitDbLib(document, (dbLib) =>
            {
                var tableIndex = dbLib.GetTableIndex(tableName);

                foreach (var parameter in parameters)
                {
                    if (dbLib.IsParameterDatabaseKey(tableIndex, parameter))
                    {
                        partNumber = parameter;
                        break;
                    }
                }
            });

            return partNumber;
        }

        /// <summary>
        /// Runs the same key search as GetDbLibPartNumber, but on a library document that is
        /// already open. It checks only the named table's own fields and does no compiling or
        /// installing. A disabled table gives null, because its field set is empty.
        /// </summary>
        public string GetDbLibPartNumberWithoutIDocument(EDP.IDatabaseLibDocument dbLib, string tableName)
        {
            string partNumber = null;
            
            var parameters = GetDbLibParametersForCurrentTable(dbLib, tableName);
            var tableIndex = dbLib.GetTableIndex(tableName);

            foreach (var parameter in parameters)
            {
                if (dbLib.IsParameterDatabaseKey(tableIndex, parameter))
                {
                    partNumber = parameter;
                    break;
                }
            }
            return partNumber;
        }

        /// <summary>
        /// Returns the field names of one table as a set. A disabled table yields an empty set
        /// after a warning.
        /// </summary>
        private IEnumerable<string> GetDbLibParametersForCurrentTable(EDP.IDatabaseLibDocument dbLib, string tableName)
        {
            var outputSet = new HashSet<string>();
            var tableIndex = dbLib.GetTableIndex(tableName);
            var numTables = dbLib.GetTableCount();
            if (!dbLib.TableEnabled(tableIndex))
            {
                Log.Warn("PropertiesExtractor.GetDbLibProperties(). Skipping table '{0}' as it is not enabled.", tableName);
                return outputSet;
            }

            var numProps = dbLib.GetFieldCount(tableIndex);
            for (var j = 0; j < numProps; j++)
            {
                var paramName = dbLib.GetFieldNameAt(tableIndex, j);
                outputSet.Add(paramName);
            }
            
            return outputSet;
        }

        /// <summary>
        /// Asks the library document to fill the container with every component key of the named
        /// table, then returns the container's collection. The callback never runs if the manager
        /// cannot be loaded, so the container stays as created.
        /// </summary>
        public ICollection<string> GetDbAllComponentsKeys(EDP.IDocument document, string tableName)
        {
            var components = new StringsContainer();
            
            InitDbLib(document, (dbLib) =>
            {
                var tableIndex = dbLib.GetTableIndex(tableName);
                dbLib.GetAllComponentKeys(tableIndex, components);
            });

            return components.GetNativeCollection();
        }

        /// <summary>
        /// Returns the union of field names across all enabled tables, sorted by the default string
        /// comparer, so a field shared by several tables appears once.
        /// </summary>
        public ICollection<string> GetDbLibProperties(EDP.IDocument document)
        {
            var properties = new SortedSet<string>();

            InitDbLib(document, (dbLib) =>
            {
                var numTables = dbLib.GetTableCount();
                for (int i = 0; i < numTables; i++)
                {
                    if (!dbLib.TableEnabled(i))
                    {
                        Log.Warn("PropertiesExtractor.GetDbLibProperties(). Skipping table '{0}' as it is not enabled.", i);
                        continue;
                    }

                    var numProps = dbLib.GetFieldCount(i);
                    for (var j = 0; j < numProps; j++)
                    {
                        var paramName = dbLib.GetFieldNameAt(i, j);
                        properties.Add(paramName);
                    }
                }
            });

            return properties;
        }

        /// <summary>
        /// Counts component keys of the named table, filled the same way as in
        /// GetDbAllComponentsKeys.
        /// </summary>
        public int GetItemsCountForTable(EDP.IDocument document, string table)
        {
            var components = new StringsContainer();

            InitDbLib(document, (dbLib) =>
            {
                var tableIndex = dbLib.GetTableIndex(table);
                dbLib.GetAllComponentKeys(tableIndex, components);
            });

            return components.GetCount();
        }

        /// <summary>
        /// Returns the sorted names of enabled tables only. Disabled tables are logged by name and
        /// left out.
        /// </summary>
        public ICollection<string> GetDbLibTableNames(EDP.IDocument document)
        {
            var tables = new SortedSet<string>();

            InitDbLib(document, (dbLib) =>
            {
                var numTables = dbLib.GetTableCount();
                for (var i = 0; i < numTables; i++)
                {
                    var tableName = dbLib.GetTableNameAt(i);

                    if (!dbLib.TableEnabled(i))
                    {
                        Log.Warn("PropertiesExtractor.GetDbLibTableNames(). Skipping table '{0}' as it is not enabled.", tableName);
                        continue;
                    }

                    tables.Add(tableName);
                }
            });

            return tables;
        }

        /// <summary>
        /// Shared setup for database-library queries. The callback runs only when the manager
        /// loads, and it receives the library document found at the document's path. The uninstall
        /// runs after the callback and only when this call did the install.
        /// </summary>
        private void InitDbLib(EDP.IDocument document, Action<EDP.IDatabaseLibDocument> propsExtractor)
        {
            document.DM_Compile();

            SCH.IIntegratedLibraryManager libManager = EDP.Utils.LoadIntegratedLibraryManager();

            if (libManager == null)
            {
                Log.Warn("PropertiesExtractor.GetDbLibProperties(). Failed to load '{0}' database library", document.DM_FullPath());
                return;
            }

            // Exact path match against the installed paths, so a path differing only in case is
            // treated as not installed and gets installed here.
            bool libraryAlreadyInstalled = GetInstalledLibraries(libManager).Contains(document.DM_FullPath());
            if (!libraryAlreadyInstalled)
            {
                Log.Warn("PropertiesExtractor.GetDbLibProperties(). Installing database library '{0}'", document.DM_FullPath());
                libManager.InstallLibrary(document.DM_FullPath());
            }

            var dbLib = SCH.IIntegratedLibraryManagerHelper.GetAvailableDBLibDocAtPath(libManager, document.DM_FullPath());

            propsExtractor(dbLib);

            // only removing those libraries which we've installed
            if (!libraryAlreadyInstalled)
            {
                Log.Warn("PropertiesExtractor.GetDbLibProperties(). Uninstalling database library '{0}'", document.DM_FullPath());
                libManager.UninstallLibrary(document.DM_FullPath());
            }
        }

        /// <summary>
        /// Reads the installed library paths by index into a case-sensitive set.
        /// </summary>
        private HashSet<string> GetInstalledLibraries(SCH.IIntegratedLibraryManager libManager)
        {
            var installedLibraries = new HashSet<string>();
            var installedLibCount = libManager.InstalledLibraryCount();
            for (var i = 0; i < installedLibCount; i++)
            {
                var installedLibProperty = libManager.InstalledLibraryPath(i);
                installedLibraries.Add(installedLibProperty);
            }

            return installedLibraries;
        }
        /// <summary>
        /// Returns the sorted parameter names of the compiled document itself together with those
        /// of each of its components.
        /// </summary>
        public ICollection<string> GetProperties(EDP.IDocument document)
        {
            document.DM_Compile();
            var properties = new SortedSet<string>();

            CollectParameters(document, properties);

            int componentCount = document.DM_ComponentCount();
            for (var i = 0; i < componentCount; i++)
            {
                var component = EDP.IDocumentHelper.DM_Components(document, i);
                CollectParameters(component, properties);
            }

            return properties;
        }

        /// <summary>
        /// Appends each parameter name of a design object. Every caller passes a set, so repeated
        /// names are kept once.
        /// </summary>
        private void CollectParameters(EDP.IDMObject from, ICollection<string> container)
        {
            var parameterCount = from.DM_ParameterCount();
            for (var i = 0; i < parameterCount; i++)
            {
                var nextName = EDP.IDMObjectHelper.DM_Parameters(from, i).DM_Name();
                container.Add(nextName);
            }
        }

        /// <summary>
        /// Builds the sorted property list for the BOM parts of a project. Sheet-level parameters
        /// come from every collected sheet. Component parameters come only from components that
        /// pass the NoBOM, '@' and not-fitted filters. Component Kind and Source are always added.
        /// Designator and LogicalDesignator are added when at least one component passes, and the
        /// default library reference name when includeLibRef is true.
        /// </summary>
        public ICollection<string> GetProperties(EDP.IProject currentProject, bool includeLibRef = false)
        {
            // Compile the project
            if (currentProject.DM_NeedsCompile())
            {
                currentProject.DM_Compile();
            }

            var documents = GetDocuments(currentProject);
            var returnList = new HashSet<string>();
            var componentList = new List<EDP.IComponent>();
            foreach (var document in documents)
            {
                CollectParameters(document, returnList);

                var componentCount = document.DM_ComponentCount();
                for (var i = 0; i < componentCount; i++)
                {
                    var component = EDP.IDocumentHelper.DM_Components(document, i);
                    // Components whose kind contains NoBOM, or whose unique id contains '@', are skipped
                    if (!EDP.IPartHelper.DM_ComponentKind(component).ToString().Contains("NoBOM") 
                        && !component.DM_UniqueId().Contains("@"))
                    {
                        //componentVariation.DM_Kind check if fitted or not fitted.
                        EDP.IComponentVariation componentVariation = null;
                        // Without a current variant every remaining component is kept. With one, a
                        // component whose variation for its physical designator is NotFitted is
                        // dropped.
                        if (EDP.IProjectHelper.DM_CurrentProjectVariant(currentProject) != null)
                        {
                            componentVariation = EDP.IProjectVariantHelper.DM_FindComponentVariationByDesignator(EDP.IProjectHelper.DM_CurrentProjectVariant(currentProject), component.DM_PhysicalDesignator());
                            if (componentVariation != null && EDP.IComponentVariationHelper.DM_VariationKind(componentVariation) == EDP.TVariationKind.eVariationKind_NotFitted)
                            {
                                continue;
                            }
                        }
                        componentList.Add(component);

                    }
                }
            }

            foreach (var component in componentList)
            {
                CollectParameters(component, returnList);
                returnList.Add("LogicalDesignator");
                returnList.Add("Designator");
            }

            if (includeLibRef)
            {
                returnList.Add(_defaultPnProperty);

            }
            // add static properties
            returnList.Add("Component Kind");
            returnList.Add("Source");

            // Sorted with the default string comparer. For example, sheets and kept components
            // with no parameters of their own give Component Kind, Designator, LogicalDesignator,
            // Source.
            var arrRet = returnList.ToList();
            arrRet.Sort();

            return arrRet;
        }

        /// <summary>
        /// Collects the project's schematic sheets. Each physical document of kind SCH (compared
        /// ignoring case) with indent level below 2 is added, followed by all of its descendants.
        /// </summary>
        private List<EDP.IDocument> GetDocuments(EDP.IProject project)
        {
            var ret = new List<EDP.IDocument>();
            var ppDocuments = project.DM_PhysicalDocumentCount();
            for (int i = 0; i < ppDocuments; i++)
            {
                // need to get top-level document and add all children to the list
                var document = EDP.IProjectHelper.DM_PhysicalDocuments(project, i);
                var indentLevel = document.DM_IndentLevel();
                
                // asserting indentLevel so that we wouldn't process children twice
                if (document.DM_DocumentKind().Equals("SCH", StringComparison.InvariantCultureIgnoreCase) && indentLevel < 2)
                {
                    ret.Add(document);
                    GetDocumentsHelper(document, ret);
                }
            }
            return ret;
        }

        /// <summary>
        /// Depth-first walk that adds each child before that child's own children. For example, Top
        /// with children A (which has child A1) and B appends A, A1, B.
        /// </summary>
        private static void GetDocumentsHelper(EDP.IDocument document, List<EDP.IDocument> documents)
        {
            var childDocCount = document.DM_ChildDocumentCount();
            if(childDocCount < 1)
            {
                return;
            }

            for (int j = 0; j < childDocCount; j++)
            {
                var childDocument = EDP.IDocumentHelper.DM_ChildDocuments(document, j);
                documents.Add(childDocument);

                // recursively add child documents
                GetDocumentsHelper(childDocument, documents);
            }
        }
        
        /// <summary>
        /// Reads the BOM_PartType outputer of the current project and returns the column names
        /// listed in its VisibleOrder parameter, in the listed order. The result is null when there
        /// is no such outputer, when it has no parameters, or when VisibleOrder is missing or
        /// blank.
        /// </summary>
        public IEnumerable<string> GetBOMVisibleProperties()
        {
            var currentProject = DataManager.GetCurrentProject();
            var opojConfiguration = EDP.IProjectHelper.DM_Outputers(currentProject, "BOM_PartType");
            if (opojConfiguration == null || opojConfiguration.DM_ParameterCount() == 0)
            {
                return null;
            }

            string visibleOrderParam = null;
            var numParams = opojConfiguration.DM_ParameterCount();
            for (var i = 0; i < opojConfiguration.DM_ParameterCount(); i++)
            {
                var parameter = EDP.IDMObjectHelper.DM_Parameters(opojConfiguration, i);
                var paramName = parameter.DM_Name();
                var value = parameter.DM_Value();
                // The parameter name matches ignoring case, and the first VisibleOrder found wins.
                if ("VisibleOrder".Equals(paramName, StringComparison.OrdinalIgnoreCase))
                {
                    visibleOrderParam = value;
                    break;
                }
            }

            if (string.IsNullOrWhiteSpace(visibleOrderParam))
            {
                return null;
            }

            // Each match is a run of word characters, slashes, spaces or hyphens, then '=' and
            // digits, and only the name part is kept. For example, 'Comment=1,Description=2' gives
            // Comment and Description.
            var matches = Regex.Matches(visibleOrderParam, @"([\w\/ -]*)=(\d+)").Cast<Match>();
            return matches.Select(m => m.Groups[1].Value);
        }
    }
}
