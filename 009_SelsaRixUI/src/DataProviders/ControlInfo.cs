/*
 * Immutable pairing of a WinForms control with the zero-based column and row assigned to it, as
 * built by DefaultStorageSettingsProvider.
 */
using System.Windows.Forms;

namespace SelsaRix.UI.DataProviders
{
    public class ControlInfo
    {
        public int ColumnIndex { get; }
        public int RowIndex { get; }

        public Control CurrentControl { get; }

        public ControlInfo(Control currentControl, int columnIndex, int rowIndex)
        {
            CurrentControl = currentControl;
            ColumnIndex = columnIndex;
            RowIndex = rowIndex;
        }
    }
}
