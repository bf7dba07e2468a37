namespace SelsaRix.UI.DataProviders
{
    /// <summary>
    /// Outcome of exporting the CAD tool's own settings file (see CadToolSettingsProvider).
    /// </summary>
    public enum ExportState
    {
        NotExported,
        Exported,
        Failed
    }
}
