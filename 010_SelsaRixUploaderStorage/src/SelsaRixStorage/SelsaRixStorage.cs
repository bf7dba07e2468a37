/*
 * Uploads a whole local file to SelsaRix cloud file storage under a name built from a document id
 * and the file name, and returns the download link for it. File names can be replaced from the
 * context mapping, and the shared token is refreshed under a lock. For custom object documents, a
 * prefix before the first underscore can point the file at another source document. A SHA-256
 * checksum reported by the server is written back onto the storage file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using SelsaRix.GarmeTia;
using SelsaRix.GarmeTia.Models.ContextMapping;

namespace SelsaRix.UploaderStorage.SelsaRixStorage
{
    public class SelsaRixStorage : IStorage
    {
        private readonly SelsaRixStorageApi storageApi;

        private readonly SelsaRixWebService api;

        private readonly Dictionary<string, string> fileNames;

        #region IStorage implementation

        public Models.EStorageType Type => Models.EStorageType.SelsaRixStorage;

        public SelsaRixStorage(string login, string password, string baseUrl)
        {
            storageApi = new SelsaRixStorageApi(baseUrl);
            api = new SelsaRixWebService(login, password, storageApi.GetClient());

            ContextMappingModel contextMapping = Utils.GetContextMapping();
            fileNames = contextMapping?.FileNames ?? new Dictionary<string, string>();
        }


        public void Dispose()
        {

        }

        public void SetReferences(IEnumerable<IStorageFile> references, Action<IStorageFile, bool> updateReferenceProvider)
        {
            // references aren’t currently supported with images
        }


        public string Share(IStorageFile storageFile)
        {
            string fileName = storageFile.StorageId;
            return fileName;
        }

        public string Upload(IStorageFile storageFile, string remotePath)
        {
            // A null file yields a null link rather than an exception.
            if (storageFile == null)
            {
                return null;
            }
            
            string bomDocumentId = storageFile.BomId;
            string path = storageFile.FilePath;

            string fileName = System.IO.Path.GetFileName(path);
            string metadataFileName;
            if (fileNames.TryGetValue(path, out metadataFileName))
            {
                fileName = System.IO.Path.GetFileName(metadataFileName);
            }

            lock (Models.BaseApi.ApiLocker)
            {
                if (!api.IsTokenValid())
                {
                    storageApi.SetAccessToken(api);
                }
            }

            string sourceDocumentId = bomDocumentId;
            using (var fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (var br = new BinaryReader(fs))
                {
                    // Example: BOM id "D1" and name "S9_part.pdf" give prefix "S9", name
                    // "part.pdf" and source id "S9"; a name without an underscore keeps "D1".
                    // Replace removes every occurrence of the prefix plus underscore, not only the
                    // leading one.
                    if (storageFile.BomDocumentType == "CustomObjectDocument")
                    {
                        var parts = fileName.Split(new[] {'_'}, 2);
                        string sourceDocumentPrefix = parts.Length > 1 ? parts[0] : bomDocumentId;
                        fileName = fileName.Replace(sourceDocumentPrefix + "_", string.Empty);
                        if (sourceDocumentPrefix != bomDocumentId)
                        {
                            sourceDocumentId = sourceDocumentPrefix;
                        }
                    }

                    // Same format GetDownloadLink rebuilds, so the returned link points at this
                    // upload.
                    var documentName = sourceDocumentId + "-" + System.Uri.EscapeDataString(fileName);
                    // The whole file is read into memory, and UploadFile's name mapping is keyed
                    // by the BOM id, not the source id.
                    var response = storageApi.UploadFile(br.ReadBytes((int) fs.Length), fileName, documentName, bomDocumentId);
                    var checksum = response.FileResults?.FirstOrDefault()?.ChecksumSha256;
                    if (!string.IsNullOrEmpty(checksum))
                    {
                        storageFile.Checksum = checksum;
                    }
                }
            }

            return storageApi.GetDownloadLink(fileName, sourceDocumentId);
        }

        #endregion
    }
}
