using System;
using System.Collections.Generic;

namespace SelsaRix.UI.Views
{
    /// <summary>
    /// Cross-highlighting between the CAD selection and the BOM grid shown in the task pane.
    /// </summary>
    public interface IHighlighManager
    {
        /// <summary>
        /// Passes the current CAD selection to selectRow: the selected part number first, then its
        /// parent part numbers.
        /// </summary>
        void Refresh(Action<List<string>> selectRow);

        /// <summary>
        /// Selects in the CAD model the items whose part numbers the grid sent.
        /// </summary>
        void HighlightItem(List<string> partNumbers);
    }
}
