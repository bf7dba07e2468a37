namespace SelsaRix.Importer.Model
{
    /// <summary>
    /// Represents rows states. 
    /// </summary>
    public enum StateType
    {
        /// <summary>
        /// Item was not yet uploaded
        /// </summary>
        Pending = 0,

        /// <summary>
        /// Item upload is in progress
        /// </summary>
        InProgress = 1,

        /// <summary>
        /// Item was successfully uploaded
        /// </summary>
        Success = 2,

        /// <summary>
        /// Item upload was canceled by user
        /// </summary>
        Canceled = 3,

        /// <summary>
        /// Upload was failed
        /// </summary>
        Failed = 4
    }
}
