using System.Collections.Generic;
using System.Linq;

namespace SelsaRix.Serializer.Model
{
    /// <summary>
    /// What is sent to SelsaRix for an import: public fields serialize under their exact names.
    /// </summary>
    public class BoMStructure
    {
        public IEnumerable<BoMDocument> inventorydocument = new List<BoMDocument>();
    }

    public class BoMDocument
    {
        public string extractorVersion;
        public string sourceProduct;
        public string sourceProductVersion;
        public string sourceId;
        public string name;
        public string configurationName;
        public string createdBy;
        public string created;
        public string templateId;
        public string mergeDocumentId;
        public List<BoMDocumentItem> items = new List<BoMDocumentItem>();

        /// <summary>
        /// A copy that shares nothing with this document but the items themselves.
        /// </summary>
        public BoMDocument Clone()
        {
            var clone = (BoMDocument)MemberwiseClone();
            clone.items = items?.ToList();
            return clone;
        }
    }

    public class BoMDocumentItem
    {
        public string sourceId;
        public string name;
        public string configurationName;
        public string type;
        public int itemLevel;
        public float quantity;
        public List<BoMDocumentItemProperty> properties = new List<BoMDocumentItemProperty>();
        public List<BoMDocumentItem> items = new List<BoMDocumentItem>();
    }

    public class BoMDocumentItemProperty
    {
        public BoMDocumentItemProperty(string id, string name, string value, string type)
        {
            sourcePropertyId = id;
            this.name = name;
            this.value = value;
            this.type = type;
        }

        public string sourcePropertyId;
        public string name;
        public string value;
        public string type;
    }

    /// <summary>
    /// A file to upload for a BoM item: the reference, the part it belongs to and the document
    /// (BoM or catalog) that holds it.
    /// </summary>
    public class BoMReferences
    {
        public string ParentSourceId { get; set; }
        public string BomSourceId { get; set; }
        public string PartNumber { get; set; }
        public string FullFileName { get; set; }
        public CADReferenceData CADReference { get; set; }
    }
}
