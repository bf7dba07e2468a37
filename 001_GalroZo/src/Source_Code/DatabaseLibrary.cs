/*
 * Wraps one table of a database library document and reports that table's field names as component
 * properties. Its id is the file path plus the table name. Reading the fields installs the library
 * in the integrated library manager when it is not already installed. It then uninstalls it
 * afterwards, so the installed set ends as it began.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EDP;
using SelsaRix.InternalLogger;
using SCH;

namespace GalroZo.Source_Code
{
    class DatabaseLibrary : IAltiumLibrary
    {
        private readonly string dbLibFullFileName;
        private readonly string dbLibTableName;
        private readonly IDatabaseLibDocument dbLib;

        public DatabaseLibrary(IDatabaseLibDocument dbLib, string dbLibFullFileName, string dbLibTableName)
        {
            this.dbLib = dbLib;
            this.dbLibFullFileName = dbLibFullFileName;
            this.dbLibTableName = dbLibTableName;
        }

        /// <summary>
        /// Walks the manager's installed list by index and compares each path ordinally ignoring
        /// case, so a path that differs only in letter case still counts as installed.
        /// </summary>
        private bool IsLibraryInstalled(SCH.IIntegratedLibraryManager libManager)
        {
            var installedLibCount = libManager.InstalledLibraryCount();
            for (var i = 0; i < installedLibCount; i++)
            {
                if (string.Equals(libManager.InstalledLibraryPath(i), dbLibFullFileName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        public IEnumerable<string> GetAllPropertiesFromAllComponents()
        {
            var properties = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            var libManager = EDP.Utils.LoadIntegratedLibraryManager();
            // Captured before the try so that the finally block uninstalls only a library that
            // this call installed itself.
            var libraryAlreadyInstalled = IsLibraryInstalled(libManager);

            try
            {
                if (!libraryAlreadyInstalled)
                {
                    libManager.InstallLibrary(dbLibFullFileName);
                }

                var tableIndex = dbLib.GetTableIndex(dbLibTableName);
                // A disabled table returns the empty set after a warning, and this return still
                // runs the finally block.
                if (!dbLib.TableEnabled(tableIndex))
                {
                    Log.Warn("DatabaseLibrary.GetAllPropertiesFromAllComponents(). Table '{0}-{1}' is not enabled",
                        dbLibTableName,
                        tableIndex);
                    return properties;
                }

                // Extracting properties from db library and adding them to output list
                var numProps = dbLib.GetFieldCount(tableIndex);
                for (var j = 0; j < numProps; j++)
                {
                    var paramName = dbLib.GetFieldNameAt(tableIndex, j);
                    // The set ignores case, so two fields that differ only in letter case are
                    // reported once.
                    properties.Add(paramName);
                }
            }
            catch (Exception e)
            {
                Log.Warn("DatabaseLibrary.GetAllPropertiesFromAllComponents(). Failed to read properties for db lib '{0}' and table '{1}' with message '{2}'",
                    dbLibFullFileName,
                    dbLibTableName,
                    e.Message);
            }
            finally
            {
                if (!libraryAlreadyInstalled)
                {
                    libManager.UninstallLibrary(dbLibFullFileName);
                }
            }
            
            return properties;
        }

        /// <summary>
        /// Joining path and table with '_' gives two tables of one file different ids, so the
        /// comparer keeps both; for example 'x.DbLib' and 'Parts' give 'x.DbLib_Parts'.
        /// </summary>
        public string GetId()
        {
            return dbLibFullFileName + "_" + dbLibTableName;
        }
    }
}
