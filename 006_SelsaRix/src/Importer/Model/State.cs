namespace SelsaRix.Importer.Model
{
    /// <summary>
    /// The progress of a running job as shown to the user: its message, percentage and state, the
    /// item being handled and how many were handled, and whether files or thumbnails are being
    /// prepared.
    /// </summary>
    public class State<T>
    {
        public string Message { get; set; }
        public int Progress { get; set; }
        public T Type { get; set; }
        public string CurrentItemName { get; set; }
        public int ProcessedItemCount { get; set; }
        public bool FileContext { get; set; }
        public bool ThumbnailContext { get; set; }
    }
}
