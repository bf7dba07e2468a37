/*
 * Uploads local files to Box.com into root, then a "SelsaRix" folder, then a folder named by
 * remotePath. Folders come from GetOrCreateFolder, which checks an in-memory cache first, then the
 * parent's listing, and creates a folder only when both miss. If a file with the same name is
 * already in the target folder, Upload sends a new version of it rather than a second file. Files
 * up to 20 MiB go in one request; larger ones go through an upload session that sends the file
 * part by part and then commits it with a SHA-1 digest of the whole file.
 */
using SelsaRix.InternalLogger;
using SelsaRix.UploaderStorage.BoxCom;
using SelsaRix.UploaderStorage.BoxCom.Models;
using SelsaRix.UploaderStorage.Models;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace SelsaRix.UploaderStorage
{
    /// <summary>
    /// Stores files under a top-level "SelsaRix" folder in the Box root, with one subfolder per
    /// remote path; the returned id is the Box file id.
    /// </summary>
    public class BoxComStorage : IStorage
    {
        #region Fields and Properties
        /// <summary>
        /// Files of at most this many bytes (20 MiB, 20,971,520) go in one request; anything longer
        /// uses a chunked session.
        /// </summary>
        private const Int64 ChunkSize = 20 * 1024 * 1024;
        /// <summary>
        /// Holds folder items found or created by GetOrCreateFolder, keyed as parent id,
        /// underscore, folder name, so repeated uploads to the same project skip the listing call.
        /// </summary>
        private QueueDictionary<string, BoxComItem> _itemHash;
        private readonly BoxComApi _api;
        #endregion

        #region IStorage implementation
        public EStorageType Type => EStorageType.BoxCom;

        public BoxComStorage(CloudConfiguration config)
        {
            _api = new BoxComApi(config.access_token);
            _itemHash = new QueueDictionary<string, BoxComItem>(10);
        }

        public void Dispose()
        {            
        } 
        /// <summary>
        /// Builds the web link from StorageId, read as a Box file id.
        /// </summary>
        public string Share(IStorageFile sFile)
        {
            return String.Format("https://app.box.com/file/{0}", sFile.StorageId);
        }

        public string Upload(IStorageFile sFile, string remotePath)
        {
            string path = sFile.FilePath;

            // Box addresses the root folder by id "0"; the project folder is then resolved one
            // level below the shared top-level folder.
            BoxComItem bomFolder = GetOrCreateFolder("0", "SelsaRix");
            BoxComItem projectFolder = GetOrCreateFolder(bomFolder.Id, remotePath);
           
            Log.Debug("BoxComStorage Upload(). Project folder initialized. filePath:'{0}'. folderName:'{1}'. folderId:'{2}'", path, projectFolder.Name, projectFolder.Id);
            
            string fileName = Path.GetFileName(path);         
            BoxComItem file = null;
            // A matching file makes both upload paths below send a new version of it; a null
            // listing counts as no match.
            List<BoxComItem> items = _api.GetFolderItems(projectFolder.Id);
            if (items != null)
            {
                file = items.FirstOrDefault(i => i.Type == BoxComItemType.File && fileName.Equals(i.Name));
            }

            using (var fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (var br = new BinaryReader(fs))
                {
                    var uploadApi = new BoxComUploadApi(_api.Token);
                    // Simple file upload
                    if (ChunkSize >= fs.Length)
                    {
                        Log.Debug("BoxComStorage Upload(). Small file upload started. filePath:'{0}'. fileSize:'{1}'", path, fs.Length);
                        // The int cast holds because this branch only runs for lengths up to 20
                        // MiB.
                        var bFile = br.ReadBytes((int)fs.Length);

                        if (file == null)
                        {
                            file = uploadApi.UploadFile(bFile, fileName, projectFolder.Id);
                        }
                        else
                        {
                            file = uploadApi.UploadFileVersion(bFile, file.Id);
                        }

                        Log.Debug("BoxComStorage Upload(). Small file upload finished. filePath:'{0}'. fileSize:'{1}'. fileId:'{2}'", path, fs.Length, file.Id);

                        return file.Id;
                    }

                    Log.Debug("BoxComStorage Upload(). Chunk file upload started. filePath:'{0}'. fileSize:'{1}'.", path, fs.Length);
                    // Initialize chunks session
                    BoxComSession session;
                    if (file == null)
                    {
                        session = uploadApi.CreateFileUploadSession(fileName, projectFolder.Id, fs.Length);
                    }
                    else
                    {
                        session = uploadApi.CreateVersionUploadSession(fileName, file.Id, fs.Length);
                    }

                    Log.Debug("BoxComStorage Upload(). Chunk session initialized. filePath:'{0}'. sessionId:'{1}'. totalParts:'{2}'", path, session.Id, session.TotalParts);

                    var parts = new List<BoxComSessionPart>();
                    long totalSize = fs.Length;
                    long bytesSended = 0;
                    // Each pass reads up to session.PartSize bytes and sends them with the running
                    // offset; e.g. a 25 MiB file with an 8 MiB part size would go as parts at
                    // offsets 0, 8, 16 and 24 MiB, the last one 1 MiB long. parts keeps the
                    // returned parts in send order for the commit.
                    while (bytesSended < totalSize)
                    {
                        var part = br.ReadBytes(session.PartSize);

                        var sessionPart = uploadApi.UploadSessionChunk(session.Id, part, bytesSended, totalSize);
                        parts.Add(sessionPart);
                        Log.Debug("BoxComStorage Upload(). Chunk sended. filePath:'{0}'. partId:'{1}'. offset:'{2}'. size:'{3}'.", path, sessionPart.PartId, sessionPart.Offset, sessionPart.Size);

                        bytesSended += part.Length;
                    }

                    using (var shaM = new SHA1CryptoServiceProvider())
                    {
                        // Rewinding is required because the chunk loop left the stream at its end;
                        // without it the digest would cover no bytes and not match the uploaded
                        // content.
                        fs.Position = 0;
                        // The digest is the Base64 SHA-1 of the entire file, not of the individual
                        // parts.
                        string digest = System.Convert.ToBase64String(shaM.ComputeHash(fs));
                        file = uploadApi.CommitFileUploadSession(session.Id, parts, digest);
                        Log.Debug("BoxComStorage Upload(). Chunk session commited. filePath:'{0}'. sessionId:'{1}'.", path, session.Id);
                    }

                    return file.Id;
                }
            }
        }
       
        public void SetReferences(IEnumerable<IStorageFile> references, Action<IStorageFile, bool> updateReferenceProvider)
        {
            // Method not supported by the storage due to its architecture
        }
        #endregion

        #region Utils

        /// <summary>
        /// Returns the folder named folderName directly under parentFolderId. Matching is by exact,
        /// case-sensitive name among folder-type items, and a created or found folder is added to
        /// the cache under the same key.
        /// </summary>
        private BoxComItem GetOrCreateFolder(string parentFolderId, string folderName)
        {            
            BoxComItem folder = null;
            // Example key: parent "0" and name "SelsaRix" give "0_SelsaRix".
            string key = $"{parentFolderId}_{folderName}";
            if (_itemHash.TryGetValue(key, out folder))
            {
                Log.Trace("BoxComStorage.GetOrCreateFolder(). Folder has been found in hash. name:'{0}'. parent:'{1}'", folderName, parentFolderId);
                return folder;
            }
            
            List<BoxComItem> items = _api.GetFolderItems(parentFolderId);
            if (items != null)
            {
                folder = items.FirstOrDefault(i => BoxComItemType.Folder == i.Type && folderName.Equals(i.Name));
            }

            if (folder == null)
            {
                folder = _api.CreateFolder(folderName, parentFolderId);

                Log.Trace("BoxComStorage.GetOrCreateFolder(). New folder has been created. name:'{0}'. parent:'{1}'", folderName, parentFolderId);
            }

            _itemHash.Add(key, folder);

            return folder;

        }
        #endregion
    }
}
