namespace SelsaRix.UploaderWcfServiceLibrary.Models
{
    /// <summary>
    /// Stored as an INTEGER in the Status column. Reordering or inserting members changes the
    /// meaning of rows already queued, so new values should be added only at the end.
    /// </summary>
    public enum EUploadStatus
    {
        /// <summary>
        /// UploadFile row is created in DB
        /// </summary>
        New,
        /// <summary>
        /// File is uploading to cloud storage
        /// </summary>
        InProgress,
        /// <summary>
        /// File and Reference have been uploaded
        /// </summary>
        Uploaded,
        /// <summary>
        /// Cloud storage link has been shared
        /// </summary>
        Shared,
        /// <summary>
        /// Link has been updated for reference document
        /// </summary>
        RefUpdated,
        /// <summary>
        /// Link is not updated for reference document
        /// </summary>
        RefError,
        /// <summary>
        /// Error uploading the file
        /// </summary>
        UploadError,
        /// <summary>
        /// FileError is the only status with no description comment.
        /// </summary>
        FileError,
        /// <summary>
        /// Authorisation error
        /// </summary>
        AuthorizationError,
        /// <summary>
        /// No space in Node storage
        /// </summary>
        InsufficientStorage
    }

}
