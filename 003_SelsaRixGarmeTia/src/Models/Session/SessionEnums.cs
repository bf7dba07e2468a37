namespace SelsaRix.GarmeTia.Models.Session
{
    /// <summary>
    /// Kind of data sent in an upload session; shared by the uploader service, its status file and the
    /// Monitor.
    /// </summary>
    public enum DataType
    {
        BOM,
        Catalog,
        View,
        Project,
    }

    /// <summary>
    /// State of one piece of session data. The Monitor's service proxy holds the same values
    /// with the same numbers.
    /// </summary>
    public enum DataStatus
    {
        New,
        InProgress,
        Created,
        Rejected,
        InternalError,
        Failed,
        Exists,
        Completed,
        Error,
        Warning,
        SourceVersionChanged,
        Active,
        Pending,
        Anticipated
    }

    /// <summary>
    /// Overall state of an upload session.
    /// </summary>
    public enum SessionState
    {
        Processing,
        Completed,
        Failed,
        TimedOut
    }
}
