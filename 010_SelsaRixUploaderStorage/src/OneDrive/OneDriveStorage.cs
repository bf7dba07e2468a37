/*
 * Uploads a local file into a per-project folder under the app's OneDrive root folder and returns
 * the uploaded item's web URL. Upload reduces the project name to a bare file name without
 * extension and resolves the folder through GetProjectFolder. GetProjectFolder checks an instance
 * cache first, then searches the root's children, and creates the folder only if none is found.
 * The file is then sent either as one byte array or as a chunked upload session, chosen by
 * comparing its length with ChunkSize. The cache is the only state shared between calls, and it
 * lives as long as the instance.
 */
using SelsaRix.InternalLogger;
using SelsaRix.UploaderStorage.Models;
using SelsaRix.UploaderStorage.OneDrive.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SelsaRix.UploaderStorage.OneDrive
{
    public class OneDriveStorage : IStorage
    {
        #region constants and fields
        /// <summary>
        /// 2 * 1024 * 1024 = 2,097,152 bytes. This is both the size threshold for the chunked path
        /// and the size of each chunk sent; a file of exactly 2,097,152 bytes goes chunked because
        /// the test is &lt;=.
        /// </summary>
        private const int ChunkSize = 2 * 1024 * 1024;

        private readonly OneDriveApi _api;
        /// <summary>
        /// Holds the app root folder under the key "root" and each resolved project folder under
        /// its project name, so repeated uploads to one project skip the folder search; it is
        /// created with the argument 10.
        /// </summary>
        private QueueDictionary<string, OneDriveItem> _itemHash = new QueueDictionary<string, OneDriveItem>(10);
        public EStorageType Type => EStorageType.OneDrive;

        #endregion

        #region public methods
        public OneDriveStorage(CloudConfiguration config)
        {
            _api = new OneDriveApi(config.access_token);
        }

        public void Dispose()
        {

        }

        // Share requires sign-in for O365 and OneDrive
        public string Share(IStorageFile sFile)
        {
            // Makes no API call and returns the stored id unchanged.
            return sFile.StorageId;
        }

        /// <summary>
        /// Upload file to OneDrive project folder. Where project is defined file name w/o extenssion
        /// </summary>
        /// <param name="sFile"></param>
        /// <param name="projectName"></param>
        /// <returns>Url to OneDrive created file. Supposed to be available after Authentication</returns>
        public string Upload(IStorageFile sFile, string projectName)
        {
            if (String.IsNullOrWhiteSpace(projectName))
            {
                Log.Error("OneDriveStorage.Upload(). projectName is empty:'{0}'", projectName);
                throw new ArgumentNullException("projectName cannot be null");
            }

            // Strips both the directory and the extension, e.g. "C:\work\Bracket.step" becomes
            // "Bracket", so files from different paths with the same base name share one folder.
            projectName = Path.GetFileNameWithoutExtension(projectName);
            OneDriveItem projectFolder = GetProjectFolder(projectName);

            OneDriveItem uploadedItem = null;
            string filePath = sFile.FilePath;
            string fileName = Path.GetFileName(filePath);

            // FileShare.ReadWrite lets the file be opened even while another process holds it open
            // for writing.
            using (var stream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {

                // A 5,000,000-byte file takes the session path; a 1,000,000-byte file is sent in a
                // single request.
                if (ChunkSize <= stream.Length)
                    uploadedItem = UploadBigFile(projectFolder.Id, fileName, stream);
                else
                    uploadedItem = UploadSmallFile(projectFolder.Id, fileName, stream);

            }
            // A null item, for example when the chunk loop ran out of data before any chunk
            // returned an item, yields a null URL instead of an exception.
            if (uploadedItem != null)
                return (uploadedItem.WebUrl);

            return null;
        }

        public void SetReferences(IEnumerable<IStorageFile> references, Action<IStorageFile, bool> updateReferenceProvider)
        {

        }
        #endregion

        #region private methods
        private OneDriveItem GetProjectFolder(string projectName)
        {
            OneDriveItem projectFolder = null;
            // try to find project in hash
            if (_itemHash.TryGetValue(projectName, out projectFolder))
            {
                Log.Trace("OneDriveStorage.GetProjectFolder(). Project folder has been found in hash. project:'{0}'. name:'{1}'. id:'{2}'", projectName, projectFolder.Name, projectFolder.Id);
                return projectFolder;
            }

            // Root folder for the application
            OneDriveItem rootFolder = null;
            // The root folder is fetched at most once per cache lifetime and then reused for every
            // project lookup.
            if (!_itemHash.TryGetValue("root", out rootFolder))
            {
                rootFolder = _api.GetAppRootFolder();
                _itemHash.Add("root", rootFolder);
            }

            Log.Debug("OneDriveStorage.GetProjectFolder(). APP folder extracted. project:'{0}'. name:'{1}'. id:'{2}'", projectName, rootFolder.Name, rootFolder.Id);

            // try to find the folder with projectName
            List<OneDriveItem> itemList = _api.GetItems(rootFolder.Id, projectName);
            if (null != itemList)
            {
                // Only entries with a non-null Folder count, and names are compared with ordinal,
                // case-sensitive Equals, so a file named like the project or "bracket" versus
                // "Bracket" does not match.
                projectFolder = itemList.FirstOrDefault(i => (null != i.Folder) && (i.Name.Equals(projectName)));
            }

            // create folder if not found
            if (null == projectFolder)
            {
                projectFolder = _api.CreateFolder(rootFolder.Id, projectName);
                Log.Debug("OneDriveStorage.GetProjectFolder(). New folder created. project:'{0}'. name:'{1}'. id:'{2}'", projectName, projectFolder.Name, projectFolder.Id);
            }

            Log.Debug("OneDriveStorage.GetProjectFolder(). Project folder has been extracted. project:'{0}'. name:'{1}'. id:'{2}'", projectName, projectFolder.Name, projectFolder.Id);

            // Both found and newly created folders are cached, so the search and create calls run
            // once per project name.
            _itemHash.Add(projectName, projectFolder);

            return projectFolder;
        }

        /// <summary>
        /// Copies the whole file into memory, starting from the freshly opened stream's beginning,
        /// and sends it as one byte array.
        /// </summary>
        private OneDriveItem UploadSmallFile(string rootId, string fileName, FileStream fileStream)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                fileStream.CopyTo(ms);
                return _api.UploadFile(rootId, fileName, ms.ToArray());
            }
        }

        private OneDriveItem UploadBigFile(string rootId, string fileName, FileStream stream)
        {
            byte[] buffer = new byte[ChunkSize];
            long totalLength = stream.Length;

            // Each big file gets its own session; a missing session or a blank UploadUrl aborts
            // before any bytes are read.
            OneDriveUploadSession uploadSession = _api.CreateUploadSession(rootId, fileName);
            if ((null == uploadSession) || (String.IsNullOrWhiteSpace(uploadSession.UploadUrl)))
            {
                Log.Error("OneDrive UploadSession initialization exception. fileName:'{0}'. rootId:'{1}'", fileName, rootId);
                throw new OneDriveApiException("OneDrive UploadSession initialization exception");
            }

            long bytesRead = 0;
            long startIndex = 0;
            OneDriveItem uploadResult = null;

            // The loop ends either when UploadChunk returns an item or when Read reports no more
            // data; in the second case the method returns null.
            while (uploadResult == null)
            {
                // read portion of a file
                bytesRead = stream.Read(buffer, 0, buffer.Length);
                if (0 >= bytesRead)
                    break;

                // compose last portion with the right length
                if (bytesRead != buffer.Length)
                {
                    byte[] temp = new byte[bytesRead];
                    Array.Copy(buffer, temp, bytesRead);
                    buffer = temp;
                }

                // The call receives this chunk's starting byte offset and the whole file length,
                // e.g. the second chunk starts at 2,097,152 of 5,000,000.
                uploadResult = _api.UploadChunk(uploadSession.UploadUrl, buffer, startIndex, totalLength);
                startIndex += bytesRead;
            }
            return uploadResult;
        }
        #endregion
    }
}
