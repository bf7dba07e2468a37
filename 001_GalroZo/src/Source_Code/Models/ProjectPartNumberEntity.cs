/*
 * Presents an Altium project as an assembly-type CAD entity whose properties are the project's
 * parameters. Properties are read from the project on first use and kept in a list. Name prefers a
 * non-empty "Board Part Number" value and otherwise uses the project file name. Most other members
 * return fixed values: no items, file references or thumbnail; not virtual, purchased or excluded;
 * and an empty configuration name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EDP;
using SelsaRix.Serializer.Model;

namespace GalroZo.Source_Code.Models
{
    public class ProjectPartNumberEntity : ICADEntity
    {
        private readonly IProject project;
        /// <summary>
        /// Filled on the first read of Properties.
        /// </summary>
        private List<CADProperty> properties = null;

        public ProjectPartNumberEntity(IProject project)
        {
            this.project = project;
        }

        public string SourceId => project.DM_ProjectFileName();

        public string Name
        {
            get
            {
                // Falls back to the project file name, with any directory removed, when no
                // non-empty "Board Part Number" string value is found.
                var partNumber = Properties.FirstOrDefault(p => p.Name.Equals("Board Part Number", StringComparison.InvariantCultureIgnoreCase))?.Value as string;

                return !string.IsNullOrEmpty(partNumber) ? partNumber : Path.GetFileName(project.DM_ProjectFileName());
            }
        }

        public string FilePath => project.DM_ProjectFileName();

        public CADEntityType Type => CADEntityType.Assembly;

        public string ConfigurationName => string.Empty;

        public bool IsVirtual => false;

        public bool IsPurchased => false;

        public bool IsExcludedFromBOM => false;

        public string BOMExcludReason => null;

        /// <summary>
        /// Taken from the current operating-system user, not from the project.
        /// </summary>
        public string CreatedBy => Environment.UserName;

        /// <summary>
        /// Read from disk on every access.
        /// </summary>
        public DateTime CreationTime => GetCreationTime(project.DM_ProjectFullPath());

        public IEnumerable<CADEntityInstance> Items => Enumerable.Empty<CADEntityInstance>();

        public IEnumerable<CADProperty> Properties
        {
            get
            {
                // The list is rebuilt whenever it is null or empty, so a project with no
                // parameters is queried again on every access.
                if (properties == null || properties.Count == 0)
                {
                    properties = new List<CADProperty>();

                    for (int i = 0; i < project.DM_ParameterCount(); i++)
                    {
                        var dmParam = project.DM_Parameters(i);

                        // A "Board Part Number" parameter gives an extra "Part Number" entry ahead
                        // of its own regular entry, so its value appears twice.
                        if (string.Equals(dmParam.DM_Name(), "Board Part Number", StringComparison.InvariantCultureIgnoreCase))
                        {
                            properties.Add(new CADProperty("projectproperty_partnumber", "Part Number", dmParam.DM_Value()));
                        }

                        // Every parameter's id is its name prefixed with "projectproperty_".
                        properties.Add(new CADProperty("projectproperty_" + dmParam.DM_Name(), dmParam.DM_Name(), dmParam.DM_Value()));
                    }
                }
                
                return properties;
            }
        }

        public CADReferenceData Thumbnail => null;

        public IEnumerable<CADFileReference> FileReferences => Enumerable.Empty<CADFileReference>();

        /// <summary>
        /// Returns DateTime.MinValue for an empty path or when reading the creation time throws;
        /// the failure is logged as a warning.
        /// </summary>
        private DateTime GetCreationTime(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return DateTime.MinValue;
            }

            try
            {
                return System.IO.File.GetCreationTime(fileName);
            }
            catch 
            {
                SelsaRix.InternalLogger.Log.Warn("Failed to get creation time for '{0}'", fileName);
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// Returns the full path of the first logical document with a .PcbDoc extension (ignoring
        /// case), or null when there is none.
        /// </summary>
        private string GetBoardPath()
        {
            for (int i = 0; i < project.DM_LogicalDocumentCount(); i++)
            {
                var dmDoc = project.DM_LogicalDocuments(i);

                if (string.Equals(Path.GetExtension(dmDoc.DM_FullPath()), ".PcbDoc", StringComparison.InvariantCultureIgnoreCase))
                {
                    return dmDoc.DM_FullPath();
                }
            }

            return null;
        }
    }
}
