namespace SelsaRix.Importer.Model
{
    /// <summary>
    /// Represents SelsaRix addin state
    /// </summary>
    public enum AddinUpdateStateType
    {
        /// <summary>
        /// No updates available
        /// </summary>
        NoUpdates = 0,

        /// <summary>
        /// Updates available
        /// </summary>
        HasUpdates = 1,

        /// <summary>
        /// Update states after HasUpdates are set while an update runs and when it ends.
        /// </summary>
        InProgress = 2,

        Success = 3,

        Failed = 4
    }
}
