/*
 * Declares two enumerations: one of processing states and one of data kinds.
 */
namespace SelsaRix.UploaderWcfServiceLibrary.Models
{
    /// <summary>
    /// Members number from zero in order, New 0 to Completed 7, so reordering changes their values.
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
        Completed
    }

    public enum DataType
    {
        BOM,
        Catalog,
        View,
        Project,
    }
}
