using System.Collections.Generic;

namespace SelsaRix.UI.Previews
{
    /// <summary>
    /// What a CAD add-in shows on the export settings preview screen.
    /// </summary>
    public interface IPreviewInfo
    {
        /// <summary>
        /// Setting name and value, one row each.
        /// </summary>
        IDictionary<string, object> GetPreviewAsDictionary();

        string GetCadToolName();

        string GetCadToolVersion();
    }
}
