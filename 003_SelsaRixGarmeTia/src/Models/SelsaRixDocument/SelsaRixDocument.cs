/*
 * Maps a stored document with its identity, table data, columns, reference data, display settings,
 * part-number options and lock and metadata blocks. Each member is bound to its JSON key by
 * attribute. Unknown shapes are typed Object, and non-nullable booleans, numbers and dates take
 * their default value when a key is absent. DocumentType is the only member with logic: it merges
 * two private fields filled from the documentType and type keys.
 */
using SelsaRix.ConfigurationStore.Models;
using SelsaRix.GarmeTia.Models.CustomObject;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SelsaRix.GarmeTia.Models.SelsaRixDocument
{
    public class SelsaRixDocument
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("sourceId")]
        public string SourceId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("nameuri")]
        public string Nameuri { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// Typed Object, so the value may be a string, null or a structured token.
        /// </summary>
        [JsonProperty("copyId")]
        public Object CopyId { get; set; }

        [JsonProperty("viewConfigId")]
        public string ViewConfigId { get; set; }

        /// <summary>
        /// Private fields are still bound because the attribute opts them in.
        /// </summary>
        [JsonProperty("documentType")]
        private string documentType;

        [JsonProperty("type")]
        private string type;
        /// <summary>
        /// Prefers documentType and falls back to type. For example, JSON holding only "type":"bom"
        /// returns "bom", and when both keys are present documentType wins.
        /// </summary>
        public string DocumentType
        {
            get
            {
                if (documentType == null)
                {
                    return type;
                }

                return documentType;
            }

            // Writes only documentType, so setting null makes the getter return the type value
            // again.
            set => documentType = value;
        }

        /// <summary>
        /// Nested maps of outer key, then inner key, to a string value, so every cell is text.
        /// </summary>
        [JsonProperty("data")]
        public Dictionary<string, Dictionary<string, string>> Data { get; set; }

        [JsonProperty("summaryData")]
        public Object SummaryData { get; set; }

        /// <summary>
        /// Each value is a ReferenceData, whose unmapped keys end up in its PropertyBag.
        /// </summary>
        [JsonProperty("referenceData")]
        public Dictionary<string, ReferenceData> ReferenceData { get; set; }

        [JsonProperty("columns")]
        public Dictionary<string, Column> Columns { get; set; }

        [JsonProperty("displayFormat")]
        public DisplayFormat DisplayFormat { get; set; }

        /// <summary>
        /// A plain list of strings, so order comes from the list and not from the Columns
        /// dictionary.
        /// </summary>
        [JsonProperty("columnOrder")]
        public List<string> ColumnOrder { get; set; }

        [JsonProperty("readonlyColumns")]
        public Object ReadonlyColumns { get; set; }

        [JsonProperty("viewData")]
        public ViewData ViewData { get; set; }

        [JsonProperty("formulaRef")]
        public Object FormulaRef { get; set; }

        [JsonProperty("summaryFormulaRef")]
        public Object SummaryFormulaRef { get; set; }

        [JsonProperty("singleLevelViewConfig")]
        public Object SingleLevelViewConfig { get; set; }

        [JsonProperty("created_by")]
        public string CreatedBy { get; set; }

        [JsonProperty("updated_by")]
        public string UpdatedBy { get; set; }

        [JsonProperty("userPermission")]
        public string UserPermission { get; set; }

        /// <summary>
        /// Created and Updated are not nullable, so a missing key leaves default(DateTimeOffset)
        /// rather than null.
        /// </summary>
        [JsonProperty("created")]
        public DateTimeOffset Created { get; set; }

        [JsonProperty("updated")]
        public DateTimeOffset Updated { get; set; }

        /// <summary>
        /// The same key in ReferenceData maps to one GeometricalPartNumbers object, but here it is
        /// a list.
        /// </summary>
        [JsonProperty("geometricalPartNumbers")]
        public List<GeometricalPartNumber> GeometricalPartNumbers { get; set; }
        
        [JsonProperty("sourceProduct")]
        public string SourceProduct { get; set; }

        /// <summary>
        /// Both version counters are long and read as 0 when the key is absent.
        /// </summary>
        [JsonProperty("documentUpdatedVersion")]
        public long DocumentUpdatedVersion { get; set; }

        [JsonProperty("bomUpdatedVersion")]
        public long BomUpdatedVersion { get; set; }

        [JsonProperty("sourceVersionInfo")]
        public Object SourceVersionInfo { get; set; }

        [JsonProperty("parentId")]
        public string ParentId { get; set; }

        /// <summary>
        /// Typed Object here even though a PartNumberPattern class exists, so any JSON value is
        /// accepted.
        /// </summary>
        [JsonProperty("partNumberPattern")]
        public Object PartNumberPattern { get; set; }

        /// <summary>
        /// This group of booleans reads as false whenever its keys are absent.
        /// </summary>
        [JsonProperty("autoPartNumbers")]
        public bool AutoPartNumbers { get; set; }

        [JsonProperty("uniquePartNumbers")]
        public bool UniquePartNumbers { get; set; }

        [JsonProperty("restrictNewRow")]
        public bool RestrictNewRow { get; set; }

        [JsonProperty("anonymousAccess")]
        public bool AnonymousAccess { get; set; }

        [JsonProperty("bomPartNumber")]
        public string BomPartNumber { get; set; }

        [JsonProperty("lockToInventory")]
        public bool LockToInventory { get; set; }

        [JsonProperty("versionId")]
        public Object VersionId { get; set; }

        [JsonProperty("itemsViewColumns")]
        public Object ItemsViewColumns { get; set; }

        [JsonProperty("configurationName")]
        public string ConfigurationName { get; set; }

        [JsonProperty("generationParams")]
        public GenerationParams GenerationParams { get; set; }

        /// <summary>
        /// The C# name differs from the key: IsReleased binds to released.
        /// </summary>
        [JsonProperty("released")]
        public bool IsReleased { get; set; }

        [JsonProperty("tla")]
        public bool Tla { get; set; }

        [JsonProperty("customizable")]
        public bool Customizable { get; set; }

        [JsonProperty("partNumberMappingProperty")]
        public Object PartNumberMappingProperty { get; set; }

        [JsonProperty("multiLevelViewConfig")]
        public Object MultiLevelViewConfig { get; set; }

        [JsonProperty("productionBatch")]
        public bool ProductionBatch { get; set; }

        [JsonProperty("collectionName")]
        public string CollectionName { get; set; }

        [JsonProperty("customObjectTypeId")]
        public string CustomObjectTypeId { get; set; }

        [JsonProperty("designObject")]
        public bool DesignObject { get; set; }

        [JsonProperty("designDocumentType")]
        public string DesignDocumentType { get; set; }

        /// <summary>
        /// LockStatus and DocumentMetadata come from the referenced namespaces, and their shapes
        /// determine what parses here.
        /// </summary>
        [JsonProperty("lockStatus")]
        public LockStatus LockStatus { get; set; }

        [JsonProperty("metadata")]
        public DocumentMetadata Metadata { get; set; }
    }
}
