namespace SelsaRix.UI.WPF.SettingsWindow
{
    /// <summary>
    /// What the settings window shows when it is opened from a BOM preview: the assembly, its part
    /// number and whether its BOM already exists. The add-in that opens the preview supplies it;
    /// without one the window is the plain settings window.
    /// </summary>
    public interface ISettingsPreviewInfo
    {
        string GetAssemblyName();

        /// <summary>
        /// The assembly's value of the given part number property.
        /// </summary>
        string GetPartNumber(string partNumberProperty);

        /// <summary>
        /// Null when it is not known; otherwise whether the BOM exists on SelsaRix.
        /// </summary>
        bool? GetBOMExists();

        int GetLightweightComponentsCount();

        string GetBOMUrl();
    }
}
