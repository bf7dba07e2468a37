using System.Collections.Generic;
using System.Windows.Forms;

namespace SelsaRix.UI.DataProviders
{
    /// <summary>
    /// Picks the cloud storage option controls to show and places them in a grid.
    /// </summary>
    public interface ICloudStorageSettingsProvider
    {
        IEnumerable<ControlInfo> GetStorageSettings(IEnumerable<Control> allControls, int totalColumns);
    }
}
