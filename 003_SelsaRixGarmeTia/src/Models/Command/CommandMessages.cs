namespace SelsaRix.GarmeTia.Models.Command
{
    /// <summary>
    /// Texts the upload session commands show as tooltips of failed entries.
    /// </summary>
    public static class CommandMessages
    {
        public static string CommandFailedWithMessage(string message)
        {
            return "The operation failed: " + message;
        }
    }
}
