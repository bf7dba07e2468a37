/*
 * Read-only members identify the file and its local path. StorageId, StorageLink and Checksum have
 * setters, so storage results can be written back onto it.
 */
namespace SelsaRix.UploaderStorage
{
    public interface IStorageFile
    {
        string SourceId { get; }
        string ParentId { get; }
        string BomId { get; }
        string BomDocumentType { get; }
        string FileType {get;}
        string FilePath { get; }
        string  StorageId { get; set; }
        string  StorageLink { get; set; }
        string  Checksum { get; set; }
    }
}
