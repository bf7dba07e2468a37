/*
 * Models a BoM view configuration: a named set of column definitions plus flags and loosely typed
 * settings. The object-typed members accept whatever value the source supplies, so readers must
 * inspect their runtime type. Settings are nested two levels deep, as userData and then
 * SelsaRixSettings. None of the members carries a mapping attribute, so key names match the member
 * names as written.
 */
using System.Collections.Generic;
using SelsaRix.GarmeTia.Models.SelsaRixSettings;

namespace SelsaRix.GarmeTia.Models.BomViewConfig
{
    /// <summary>
    /// Describes one column: its identifiers, its data type and its enabled and pnProperty flags.
    /// </summary>
    public class Property
    {
        public string name { get; set; }
        public string propertyid { get; set; }
        public string datatype { get; set; }
        public bool enabled { get; set; }
        public bool pnProperty { get; set; }
        public string sourcePropertyId { get; set; }
        public string source { get; set; }
        /// <summary>
        /// Typed as object, so it may hold a string or a structured value.
        /// </summary>
        public object alias { get; set; }
    }

    public class BomViewConfig
    {
        public object _id { get; set; }
        public string name { get; set; }
        public object sourceId { get; set; }
        /// <summary>
        /// Holds the view's columns in list order; it is null when the source gives none.
        /// </summary>
        public List<Property> columns { get; set; }
        public string created_by { get; set; }

        public object updated_by { get; set; }
        public string nameuri { get; set; }
        public object defaultCatalogId { get; set; }
        /// <summary>
        /// These two booleans are false whenever the source omits them.
        /// </summary>
        public bool geometricalData { get; set; }
        public bool combineByName { get; set; }
        public object categoryMapping { get; set; }
        public object modelTypes { get; set; }
        public object drawings { get; set; }
        /// <summary>
        /// Carries the nested SelsaRixSettings block.
        /// </summary>
        public UserData userData { get; set; }
    }

    /// <summary>
    /// The property name doubles as the JSON key "SelsaRixSettings".
    /// </summary>
    public class UserData
    {
        public SelsaRixSettings.SelsaRixSettings SelsaRixSettings { get; set; }
    }
}
