/*
 * Supplies the same information for a whole project. The project file name serves as its name, its
 * configuration name and its part number. The source id adds the current variant's description to
 * the file name. Schematic documents near the top of the project's document list are returned for
 * processing.
 */
using System;
using System.Collections.Generic;
using EDP;

namespace GalroZo.Source_Code.InfoReader
{
    internal class ProjectInfoReader : IInfoReader
    {
        private readonly IProject _project;

        public ProjectInfoReader(IProject project)
        {
            Utils.ThrowIfNull(project);

            this._project = project;
        }
        /// <summary>
        /// Only this member trims the file name, so it can differ from GetName by surrounding
        /// whitespace.
        /// </summary>
        public string GetConfigurationName()
        {
            return this._project.DM_ProjectFileName().Trim();
        }

        public IEnumerable<IDocument> GetDocuments()
        {
            var result = new List<IDocument>();
            int count = this._project.DM_PhysicalDocumentCount();

            for (int i = 0; i < count; i++)
            {
                var doc = this._project.DM_PhysicalDocuments(i);
                var kind = doc.DM_DocumentKind();
                int level = doc.DM_IndentLevel();

                // Only documents of kind "SCH" with indent level 0 or 1 are kept; deeper ones are
                // skipped.
                if (kind.Equals("SCH", StringComparison.InvariantCultureIgnoreCase)
                    && level < 2)
                {
                    result.Add(doc);
                }
            }

            return result;
        }

        public string GetFilePath()
        {
            return this._project.DM_ProjectFullPath();
        }

        public string GetName()
        {
            return this._project.DM_ProjectFileName();
        }

        /// <summary>
        /// The requested property name is ignored; the project file name is returned.
        /// </summary>
        public string GetPartNumber(string partNumberPropertyName)
        {
            /// By default use this for board part number.
            return GetName();
        }

        public IProject GetProject()
        {
            return this._project;
        }

        /// <summary>
        /// For example, "Board.PrjPcb" with variant "Rev A" gives "Board.PrjPcb\Rev A". Without a
        /// variant the file name is used alone.
        /// </summary>
        public string GetSourceId()
        {
            string projectFilePath = this._project.DM_ProjectFileName();

            var prjVariant = this._project.DM_CurrentProjectVariant();

            if (prjVariant == null)
            {
                return projectFilePath;
            }
            else
            {
                return projectFilePath + "\\" + prjVariant.DM_Description();
            }
        }
    }
}
