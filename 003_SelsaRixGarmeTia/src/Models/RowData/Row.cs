/*
 * Wraps a single RowDataItems instance under the key items.
 */
namespace SelsaRix.GarmeTia.Models.RowData
{
    public class Row
    {
        public RowDataItems items { get; set; }
    }
}
