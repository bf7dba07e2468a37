namespace SelsaRix.UI
{
    /// <summary>
    /// Declaration order sets the values, Error being zero; reordering changes stored numbers.
    /// </summary>
    public enum EMessageBoxIcon
    {
        Error,
        Question,
        Exclamation,
        Information,
        Warning
    }
}
