/*
 * Holds one row cell: column metadata, the cell value as a string, and the ids that link it.
 */
using System;

namespace SelsaRix.GarmeTia.Models.RowData
{
    public class RowDataProperty
    {
        public string name;
        public string propertyid;
        public string datatype;
        public Boolean enabled;
        public Boolean pnProperty;
        /// <summary>
        /// Kept as a string whatever datatype says, so callers must convert it themselves.
        /// </summary>
        public string dataValue;
        public string colId;
        public string sourcePropertyId;
        /// <summary>
        /// source and alias are Object, so their runtime type depends on the input.
        /// </summary>
        public Object source;
        public Object alias;
        public string docId;
    }
}
