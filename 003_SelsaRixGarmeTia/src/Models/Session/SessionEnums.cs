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
    /// State of one piece of session data. 0..7 are the values the Monitor's service proxy knows;
    /// the later ones are appended so those values keep their numbers.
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
