/*
 * Presents a stored UploadFile record through the IStorageFile interface. Reads pass straight
 * through, with BomId taken from BomDocumentId. Setting StorageId, StorageLink or Checksum writes
 * into the wrapped record itself, so those results are kept once the context saves it. AsDbFile
 * hands back that same record.
 */
using SelsaRix.UploaderStorage;
using SelsaRix.UploaderWcfServiceLibrary.Db;

namespace SelsaRix.UploaderWcfServiceLibrary.Models
{
    using UploadFile = SelsaRix.UploaderWcfServiceLibrary.Db.UploadFile;
    public class IStorageFileAdapter : IStorageFile
    {
        private UploadFile _dbFile;
        public IStorageFileAdapter(UploadFile dbFile)
        {
            _dbFile = dbFile;
        }

        public string SourceId => _dbFile.SourceId;
        public string ParentId => _dbFile.ParentId;
        public string BomId => _dbFile.BomDocumentId;
        public string BomDocumentType => _dbFile.BomDocumentType;
        public string FileType => _dbFile.FileType;
        public string FilePath => _dbFile.FilePath;
        public string StorageId { get => _dbFile.StorageId; set => _dbFile.StorageId = value; }
        public string StorageLink { get => _dbFile.StorageLink; set => _dbFile.StorageLink = value; }
        public string Checksum { get => _dbFile.Checksum; set => _dbFile.Checksum = value; }

        public UploadFile AsDbFile()
        {
            return _dbFile;
        }
    }
}
