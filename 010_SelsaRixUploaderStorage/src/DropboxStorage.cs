using Dropbox.Api;

using SelsaRix.InternalLogger;
using SelsaRix.UploaderStorage.Models;

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace SelsaRix.UploaderStorage
{
    public class DropboxStorage : IStorage
    {
        #region Fields and Properties
        /// <summary>
        /// 4,194,304 bytes: both the threshold for a session upload and the size of each piece
        /// read.
        /// </summary>
        const int ChunkSize = 4096 * 1024;
        DropboxClient _client;
        #endregion

        #region IStorage implementation
        public EStorageType Type => EStorageType.Dropbox;

        public DropboxStorage(CloudConfiguration config)
        {
            _client = new DropboxClient(config.access_token);
        }

        public void Dispose()
        {
            _client?.Dispose();
        }

        public string Upload(IStorageFile sFile, string projectName)
        {
            string path = sFile.FilePath;
            string targetPath;
            if(string.IsNullOrWhiteSpace(projectName))
            {
                targetPath = $"/{Path.GetFileName(path)}";
            }
            else
            {
                targetPath = $"/{projectName}/{Path.GetFileName(path)}";
            }
            
            using (var fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // A file exactly 4 MiB long still takes the single-call path.
                if (fs.Length > ChunkSize)
                {
                    UploadBigFile(targetPath, fs).Wait();
                }
                else
                {
                    UploadSmallFile(targetPath, fs).Wait();
                }
            }

            // Share treats StorageId as a Dropbox path of this form.
            return targetPath;
        }
        
        public void SetReferences(IEnumerable<IStorageFile> references, Action<IStorageFile, bool> updateReferenceProvider)
        {
        }
        #endregion

        #region Utils
        private async Task UploadSmallFile(string remotePath, FileStream stream)
        {
            var result = await _client.Files.UploadAsync(remotePath, Dropbox.Api.Files.WriteMode.Overwrite.Instance, false, null, false, stream);
        }

        /// <summary>
        /// The first piece opens the session, later pieces are appended at offset bytesSent, and
        /// the piece that reaches the stream's length finishes the session and commits the file.
        /// E.g. a 10 MiB file: start with 4 MiB, append at 4 MiB since 8 &lt; 10, then finish at 8
        /// MiB with the last 2 MiB. As this runs only for files longer than one piece, the first
        /// piece is never also the last.
        /// </summary>
        private async Task UploadBigFile(string remotePath, FileStream stream)
        {
            ulong bytesSent = 0;
            string sessionId = null;
            var buffer = new byte[ChunkSize];
            while (true)
            {
                int bytesRead = stream.Read(buffer, 0, ChunkSize);
                // The MemoryStream wraps only the filled part of the shared buffer; reusing that
                // buffer works because each request is awaited before the next Read overwrites it.
                using (MemoryStream memStream = new MemoryStream(buffer, 0, bytesRead))
                {
                    if (bytesSent == 0)
                    {
                        var response = await _client.Files.UploadSessionStartAsync(false, memStream);
                        sessionId = response.SessionId;
                    }
                    else
                    {
                        var cursor = new Dropbox.Api.Files.UploadSessionCursor(sessionId, bytesSent);

                        if (bytesSent + (ulong)bytesRead < (ulong)stream.Length)
                        {
                            // no operation needed on the response 
                            await _client.Files.UploadSessionAppendV2Async(cursor, false, memStream);
                        }
                        else
                        {
                            var info = new Dropbox.Api.Files.CommitInfo(remotePath, Dropbox.Api.Files.WriteMode.Overwrite.Instance);
                            var response = await _client.Files.UploadSessionFinishAsync(cursor, info, memStream);
                            break;
                        }
                    }

                    bytesSent += (ulong)bytesRead;
                }
            }
        }

        public string Share(IStorageFile sFile)
        {            
            string path = sFile.StorageId;

            string shareLinkUrl = null;
            // Lists links already made for this path; with none, a public link is created,
            // otherwise the first listed link is returned.
            var links = _client.Sharing.ListSharedLinksAsync(path, shareLinkUrl, true).Result;
            if (links.Links.Count == 0)
            {
                var defaultSharingSetting = new Dropbox.Api.Sharing.SharedLinkSettings(new Dropbox.Api.Sharing.RequestedVisibility().AsPublic);
                return _client.Sharing.CreateSharedLinkWithSettingsAsync(path, defaultSharingSetting).Result.Url;
            }
            else
            {
                return links.Links[0].Url;
            }
        }
        #endregion
    }
}
