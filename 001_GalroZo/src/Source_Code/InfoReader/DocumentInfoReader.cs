/*
 * Supplies the name, path, id, configuration and part number for one document in a project, plus
 * the schematic documents to process under it. The constructor passes both the document and the
 * project through Utils.ThrowIfNull before storing them. Every other member reads its answer live
 * from these two objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EDP;
using static SelsaRix.InternalLogger.Log;

namespace GalroZo.Source_Code.InfoReader
{
    internal class DocumentInfoReader : IInfoReader
    {
        private readonly IDocument _document;
        private readonly IProject _project;

        public DocumentInfoReader(IDocument document, IProject project)
        {
            Utils.ThrowIfNull(document);
            this._document = document;

            Utils.ThrowIfNull(project);
            this._project = project;
        }

        /// <summary>
        /// Uses the current project variant's description, or the DefaultVariant resource when the
        /// project has no current variant.
        /// </summary>
        public string GetConfigurationName()
        {
            var projectVariant = _project?.DM_CurrentProjectVariant();

            if (projectVariant == null)
            {
                return GalroZo.Properties.Resources.DefaultVariant;
            }

            return projectVariant.DM_Description();
        }
        /// <summary>
        /// A document with no physical sub-documents is returned alone. Otherwise only
        /// sub-documents of kind "SCH" (ignoring case) are kept, and if none qualify the document
        /// itself is returned. For example, three sub-documents of which two are SCH give those
        /// two.
        /// </summary>
        public IEnumerable<IDocument> GetDocuments()
        {
            var count = _document.DM_PhysicalDocumentCount();
            if (count == 0)
            {
                return new List<IDocument> { _document};
            }

            var result = new List<IDocument>();
            for (int i = 0; i < count; i++)
            {
                var doc = _document.DM_PhysicalDocument(i);
                if (string.Equals(doc.DM_DocumentKind(),"SCH", StringComparison.InvariantCultureIgnoreCase))
                {
                    result.Add(doc);
                }
            }

            if (result.Count == 0)
            {
                return new List<IDocument> { _document };
            }

            return result;
        }

        public string GetFilePath()
        {
            return this._document.DM_FullPath();
        }

        public string GetName()
        {
            return this._document.DM_FileName();
        }

        public IProject GetProject()
        {
            return this._project;
        }

        public string GetSourceId()
        {
            return _document.DM_DocumentID();
        }

        public string GetPartNumber(string partNumberPropertyName)
        {
            // Takes the first document parameter whose name matches, ignoring case, or null when
            // none does. The query is lazy, so it stops at the first match.
            return Enumerable.Range(0, _document.DM_ParameterCount())
                .Select(i => _document.DM_Parameters(i))
                .FirstOrDefault(p => p.DM_Name().Equals(partNumberPropertyName, StringComparison.InvariantCultureIgnoreCase))
                ?.DM_Value();
        }
    }
}
