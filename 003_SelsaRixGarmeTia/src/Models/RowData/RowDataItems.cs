/*
 * Groups the row properties of one document with reference entries keyed by string, under a docId.
 */
using SelsaRix.GarmeTia.Models.SelsaRixDocument;
using System.Collections.Generic;

namespace SelsaRix.GarmeTia.Models.RowData
{
    public class RowDataItems
    {
        /// <summary>
        /// Reuses ReferenceEntry from the document model, so the value shapes match.
        /// </summary>
        public Dictionary<string, ReferenceEntry> referenceData { get; set; }

        public List<RowDataProperty> rowdata { get; set; }
        public string docId { get; set; }
    }
}
