/*
 * Accepts upload requests over the service contract, checks them, saves each file as a database
 * row and hands the rows to ServiceWorker's queue. Files that are New or InProgress are also kept
 * in the static ActiveFiles cache, keyed by request id. The static constructor subscribes to
 * ServiceWorker events so that each processed file has its row saved and, if flagged, its disk
 * copy deleted, and each finished queue marks its rows processed and prunes the cache. It then
 * restores queued rows from the database and starts uploading, and calling the empty Init runs it
 * once if it has not yet run. SetActiveState turns the worker and the MetadataUploader cancel flag
 * on or off, and GetUploads builds a status snapshot.
 */
using SelsaRix.UploaderWcfServiceLibrary.Db;
using SelsaRix.UploaderWcfServiceLibrary.Models;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using SelsaRix.InternalLogger;
using System.Management;
using SelsaRix.GarmeTia;

namespace SelsaRix.UploaderWcfServiceLibrary
{
    public class UploaderService : IUploaderService
    {
        /// <summary>
        /// Lists of files still awaiting upload, keyed by RequestId; entries are added only for New
        /// or InProgress rows, and RemoveFilesFromDb drops a key once its list is empty.
        /// </summary>
        public static ConcurrentDictionary<string, List<Db.UploadFile>> ActiveFiles = new ConcurrentDictionary<string, List<Db.UploadFile>>();
        static readonly string version = Utils.GetExtractorVersion();

        /// <summary>
        /// Handlers are subscribed before the worker starts so that no processed file is missed,
        /// and UpdateDbFileState is attached before RemoveFile, so a file's row is saved before its
        /// disk copy is deleted.
        /// </summary>
        static UploaderService()
        {
            //Subscribe queue processing methods
            ServiceWorker.OnFileProcessed += UpdateDbFileState;
            ServiceWorker.OnFileProcessed += RemoveFile;
            ServiceWorker.OnQueueProcessed += RemoveFilesFromDb;
            //Get last saved state
            RestoreWorkerState();
            ServiceWorker.StartUploadingProcess();
            // A static constructor has no instance, so a new UploaderService is created only to
            // pass its UploadFiles method as the callback.
            MetadataUploader.RestoreSession(RemoveFile, new UploaderService().UploadFiles);
        }
        /// <summary>
        /// Empty on purpose in effect: the call itself forces the static constructor to run.
        /// </summary>
        public static void Init() { }
        public static void DisposeResources() {
            SelsaRix.UploaderStorage.Models.BaseApi.StopCleanupTimer();
        }

        #region IUploaderService
        public void SetActiveState(bool state)
        {
            // Turning on first deletes rows of fully processed requests, then clears the cancel
            // flag before restarting the worker and restoring the metadata session.
            if (state)
            {
                // turn it on as the uploader service was off
                CleanUpDb();
                MetadataUploader.IsCancelled = false;
                ServiceWorker.StartUploadingProcess();
                MetadataUploader.RestoreSession(RemoveFile, UploadFiles);
            }
            else
            {
                // turn it off 
                MetadataUploader.IsCancelled = true;
                // Turning off leaves the database rows and ActiveFiles untouched, so a later
                // SetActiveState(true) can resume from them.
                ServiceWorker.StopUploadingProcess();
            }
        }

        public void SendData(UploadConfiguration configuration, Dictionary<string, UploadFile[]> uploadFiles,
            Dictionary<string, List<string>> linkMapping)
        {
            // RemoveFile and UploadFiles are handed over as callbacks, so files MetadataUploader
            // produces are deleted and queued the same way as direct requests.
            MetadataUploader.SendData(configuration, uploadFiles, linkMapping, RemoveFile, UploadFiles);
        }

        /// <summary>
        /// Returns false when CheckUploadFilesRequest rejects the request or when saving or
        /// queueing throws; otherwise true after the rows are saved.
        /// </summary>
        public bool UploadFiles(UploadFilesRequest data)
        {
            Log.Info($@"UploaderService.UploadFiles: New {data.projectName} request arrived.");

            // The configuration is serialized and passed through RemovePassword before logging.
            Log.Info($@"UploaderService.UploadFiles: configuration. {Utils.RemovePassword(Utils.ToJSON(data.configuration))}");
            Log.Info($@"UploaderService.UploadFiles: requestId. {data.requestId}");
            Log.Info($@"UploaderService.UploadFiles: bomDocumentId. {data.bomDocumentId}");
            Log.Info($@"UploaderService.UploadFiles: bomDocumentType. {data.bomDocumentType}");
            Log.Info($@"UploaderService.UploadFiles: projectName. {data.projectName}");
            Log.Info($@"UploaderService.UploadFiles: storageType. {data.storageType}");
            Log.Info($@"UploaderService.UploadFiles: files. {Utils.ToJSON(data.files)}");
            // Logs the account the Windows service runs under, read through WMI.
            Log.Info($@"UploaderService.UploadFiles. log on as {GetSelsaRixUploaderServiceName()}");
            if (!CheckUploadFilesRequest(data))
                return false;

            var result = ProcessUploadFilesRequest(data);

            Log.Info($@"UploaderService.UploadFiles: {data.projectName} request processed with result {result}");
            return result;
        }

        public void ClearUploadsData()
        {
            CleanUpDb();
        }

        /// <summary>
        /// Any exception is swallowed, so the caller gets whatever fields were set before the
        /// failure rather than an error.
        /// </summary>
        public GetUploadsState GetUploads()
        {
            GetUploadsState result = new GetUploadsState();

            try
            {
                result.serviceVersion = version;
                result.activeStatus = ServiceWorker.IsActive;
                if (File.Exists(MetadataUploader.PathToDataStatus))
                {
                    string readDataStatus;
                    // FileShare.ReadWrite lets the status file be read while another writer still
                    // has it open.
                    using (FileStream fs = new FileStream(MetadataUploader.PathToDataStatus, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                    {
                        using (StreamReader sr = new StreamReader(fs))
                        {
                            readDataStatus = sr.ReadToEnd();
                        }
                    }
                    UploadDataStatus uploadedDataStatus = JSONSerializaer.Deserialize<UploadDataStatus>(readDataStatus);
                    // A null deserialization result falls back to the same empty values as a
                    // missing status file.
                    result.selsaRixUrl = uploadedDataStatus?.selsaRixUrl ?? String.Empty;
                    result.bomType = uploadedDataStatus?.bomType ?? String.Empty;
                    result.data = uploadedDataStatus?.data ?? new List<UploadDataInfo>();
                }
                else
                {
                    result.selsaRixUrl = String.Empty;
                    result.bomType = String.Empty;
                    result.data = new List<UploadDataInfo>();
                }
                result.warnMessageCount = Log.WarnMessageCount;
                result.errorMessageCount = Log.ErrorMessageCount;
                result.fatalMessageCount = Log.FatalMessageCount;

                // Every database row is reported whatever its status, including rows already
                // processed but not yet cleaned up.
                foreach (var f in DBManager.GetUploadFiles())
                {
                    result.files.Add(new UploadFileInfo()
                    {
                        storage = f.Storage,
                        name = f.FilePath,
                        status = f.Status,
                        dateAdded = f.DateAdded
                    });
                }
            }
            catch
            {
                // We don't care about catch
            }

            return result;
        }

        #endregion
        /// <summary>
        /// Appends to the request's existing list, or creates a one-item list the first time a
        /// request id is seen.
        /// </summary>
        public static void AddDbFileToCache(Db.UploadFile file)
        {
            if (ActiveFiles.ContainsKey(file.RequestId))
                ActiveFiles[file.RequestId].Add(file);
            else ActiveFiles.TryAdd(file.RequestId, new List<Db.UploadFile>() { file });
        }
        //Get data from database and restore uploader state
        static void RestoreWorkerState()
        {
            // Errors are logged, not thrown, so the static constructor still goes on to start the
            // worker.
            try
            {
                var dbFileList = DBManager.GetUploadFiles();
                // Rows are cached only when the queue accepts the whole list; the debug line below
                // still counts every row read.
                if (ServiceWorker.AddFilesToQueue(dbFileList))
                {
                    //Files can be without uploading status still, so add only ready files
                    foreach (Db.UploadFile f in dbFileList)
                        if (f.Status == EUploadStatus.New || f.Status == EUploadStatus.InProgress)
                            AddDbFileToCache(f);
                }
                Log.Debug("UploaderService.RestoreState: Restored {0} files", dbFileList.Count);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "UploaderService.RestoreState: Error reading database");
            }
        }

        #region Work with files storage
        /// <summary>
        /// The file argument is used only for logging; SaveChanges persists whatever the worker has
        /// already changed on the row.
        /// </summary>
        static void UpdateDbFileState(Db.UploadFile file)
        {
            Log.Info($"UploaderService.UpdateDbFileState(). Updating state in database. " +
                $"storage:'{file.Storage}'. state:'{file.Status}'. path:'{file.FilePath}'");
            try
            {
                DBManager.SaveChanges();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "UploaderService.UpdateDbFileState(). Error updating database. " +
                    "storage:'{0}'. state:'{1}'. path:'{2}'", file.Storage, file.Status, file.FilePath);
            }
        }
        static void RemoveFile(Db.UploadFile file)
        {
            // Files not flagged for deletion are left on disk and stay in ActiveFiles until
            // RemoveFilesFromDb.
            if (!file.FileDelete) return;
            Log.Info("UploaderService.RemoveFile(). Remove file from disk. " +
                "storage:'{0}'. state:'{1}'. path:'{2}'", file.Storage, file.Status, file.FilePath);
            try
            {
                // Only SelsaRix-storage files are taken out of the cache here; other storage types
                // keep their entry until the queue finishes.
                if (file.Storage == SelsaRix.UploaderStorage.Models.EStorageType.SelsaRix)
                {
                    if (ActiveFiles.ContainsKey(file.RequestId))
                        ActiveFiles[file.RequestId].Remove(file);
                }
                // File.Delete does not throw when the path does not exist, so a second removal of
                // the same file is harmless.
                File.Delete(file.FilePath);
            }
            catch(UnauthorizedAccessException ex)
            {
                // Delete failures are handled or logged and never rethrown, so the worker's event
                // call is not interrupted.
                Utils.HandleUnauthorizedFileAccessException(file.FilePath, ex);
            }
            catch (IOException ex)
            {
                Log.Error(ex, "UploaderService.RemoveFile(). File is in use or IO error occurred while deleting file. " +
                    "storage:'{0}'. state:'{1}'. path:'{2}'", file.Storage, file.Status, file.FilePath);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "UploaderService.RemoveFile(). Unexpected error deleting file. " +
                    "storage:'{0}'. state:'{1}'. path:'{2}'", file.Storage, file.Status, file.FilePath);
            }
        }
        /// <summary>
        /// Deletes the rows of requests whose every row is processed. Example: request A has one
        /// processed and one unprocessed row, request B has two processed rows; unFinished is {A},
        /// so only B's two rows are removed and both of A's stay.
        /// </summary>
        static void CleanUpDb()
        {
            try
            {
                Log.Info("UploaderService.CleanUpDB(). The process is started");
                IEnumerable<Db.UploadFile> allFiles = DBManager.GetUploadFiles();

                IEnumerable<string> unFinished = allFiles.Where(f => !f.IsProcessed).Select(f => f.RequestId).Distinct();
                var finished = allFiles.Where(f => !unFinished.Contains(f.RequestId)).ToArray();

                // With nothing to remove it returns early, and the finally block still logs
                // completion.
                if (finished.Length == 0)
                    return;

                DBManager.RemoveUploadFiles(finished);
                DBManager.SaveChanges();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "UploaderService.CleanUpDB(). Error Clean up database.''");
            }
            finally
            {
                Log.Info("UploaderService.CleanUpDB(). The process is completed");
            }
        }
        /// <summary>
        /// Rows are not deleted here: they are marked IsProcessed and saved, and CleanUpDb deletes
        /// them on the next activation or ClearUploadsData call.
        /// </summary>
        static void RemoveFilesFromDb(string requestId, IEnumerable<Db.UploadFile> fileList)
        {
            foreach (Db.UploadFile file in fileList)
            {
                file.IsProcessed = true;
                if (ActiveFiles.ContainsKey(file.RequestId))
                    ActiveFiles[file.RequestId].Remove(file);
            }
            // Loops over a snapshot copy, so TryRemove can change ActiveFiles while the loop runs.
            foreach (KeyValuePair<string, List<Db.UploadFile>> f in new Dictionary<string, List<Db.UploadFile>>(ActiveFiles))
            {
                if (f.Value.Count <= 0)
                {
                    ActiveFiles.TryRemove(f.Key, out _);
                }
            }
            Log.Debug("UploaderService.RemoveFilesFromDb(). Clean up database for requestId:'" + requestId + "'");
            try
            {
                DBManager.SaveChanges();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "UploaderService.RemoveFilesFromDb(). Error Clean up database for requestId:'" +
                    requestId + "'");
            }
        }
        /// <summary>
        /// Creates one row per requested file with status New and local DateAdded, copying the
        /// request's login, password, URL and storage settings into every row. All rows are saved
        /// in one SaveChanges, and any failure is thrown to ProcessUploadFilesRequest.
        /// </summary>
        static List<Db.UploadFile> AddFilesToDb(UploadFilesRequest request)
        {
            //Save all files to database
            List<Db.UploadFile> newFiles = new List<Db.UploadFile>(request.files.Count);
            foreach (UploadFile file in request.files)
            {
                Db.UploadFile dbFile = new Db.UploadFile
                {
                    SourceId = file.sourceId,
                    ParentId = file.parentId,
                    
                    Configuration = new SelsaRix.UploaderWcfServiceLibrary.Db.UploadConfiguration()
                    {
                        SelsaRixLogin = request.configuration.selsaRixLogin,
                        SelsaRixPassword = request.configuration.selsaRixPassword,
                        SelsaRixUrl = request.configuration.selsaRixUrl,
                        StorageToken = request.configuration.storageSettings
                    },

                    PartNumber = file.partNumber,
                    RequestId = request.requestId,
                    BomDocumentId = request.bomDocumentId,
                    BomDocumentType = request.bomDocumentType,
                    ProjectName = request.projectName,
                    FilePath = file.filePath,
                    FileType = file.fileType,
                    Status = EUploadStatus.New,
                    DateAdded = DateTime.Now,
                    FileDelete = file.delete
                };
                //Always save thumbnails to selsaRix
                dbFile.Storage = String.Equals( "Thumbnail", dbFile.FileType ) ?
                    SelsaRix.UploaderStorage.Models.EStorageType.SelsaRix :
                    request.storageType;
                Log.Debug("UploaderService.AddFilesToDb() Add source id '{0}' for file '{1}'",
                    file.sourceId, file.filePath);
                newFiles.Add(dbFile);
            }
            DBManager.AddUploadFiles(newFiles);
            DBManager.SaveChanges();
            return newFiles;
        }
        static void AddFilesToQueue(List<Db.UploadFile> fileList)
        {
            // A null or empty list is ignored, so no empty batch reaches the queue.
            if (fileList == null || fileList.Count == 0)
                return;
            //Queue takes all files or nothing
            if (ServiceWorker.AddFilesToQueue(fileList))
            {
                // Only when the queue accepts the list are files cached; if it refuses, the saved
                // rows stay in the database uncached.
                fileList.ForEach((file) =>
                {
                    if (file.Status == EUploadStatus.New || file.Status == EUploadStatus.InProgress)
                    {
                        AddDbFileToCache(file);
                    }
                });
            }
        }
        /// <summary>
        /// Two steps with separate handlers: if queueing throws after the save succeeded, the saved
        /// rows remain in the database and false is returned.
        /// </summary>
        static bool ProcessUploadFilesRequest(UploadFilesRequest request)
        {
            List<Db.UploadFile> newFiles;
            //Save all files to database
            try
            {
                newFiles = AddFilesToDb(request);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "UploaderService.ProcessUploadFilesRequest: Error saving files to database");
                return false;
            }
            //Try adding new files to the working Queue
            try
            {
                AddFilesToQueue(newFiles);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "UploaderService.ProcessUploadFilesRequest: Error adding files to working Queue");
                return false;
            }
            return true;
        }
        #endregion
        /// <summary>
        /// Stops at the first problem found, logs a warning and returns false; the password and
        /// storage settings are not checked.
        /// </summary>
        bool CheckUploadFilesRequest(UploadFilesRequest request)
        {
            if (request == null || request.files == null || request.files.Count == 0)
            {
                Log.Warn("UploaderService.CheckUploadFilesRequest: Empty data");
                return false;
            }
            if (String.IsNullOrEmpty(request.bomDocumentId))
            {
                Log.Warn("UploaderService.CheckUploadFilesRequest: Empty BomDocumentId");
                return false;
            }
            if (String.IsNullOrEmpty(request.configuration.selsaRixUrl) || String.IsNullOrEmpty(request.configuration.selsaRixLogin))
            {
                Log.Warn("UploaderService.CheckUploadFilesRequest: Empty SelsaRix settings");
                return false;
            }
            // Every file must have both a path and a source id, since these are copied into the
            // database row and used to locate and identify it.
            foreach (UploadFile file in request.files)
            {
                if (String.IsNullOrEmpty(file.filePath))
                {
                    Log.Warn("UploaderService.CheckUploadFilesRequest: Empty file path");
                    return false;
                }
                if (String.IsNullOrEmpty(file.sourceId))
                {
                    Log.Warn("UploaderService.CheckUploadFilesRequest: Empty file source id");
                    return false;
                }
            }
            Log.Info("UploaderService.CheckUploadFilesRequest: Request is ok");
            return true;
        }
        /// <summary>
        /// Queries WMI for the fixed service name and returns its startname property, the account
        /// it runs under; returns null when the query fails or the property is null.
        /// </summary>
        public static string GetSelsaRixUploaderServiceName()
        {
            try
            {
                // Attempt to find the service
                ManagementObject mangnmt = new ManagementObject("Win32_Service.Name='SelsaRixBackgroundUploader'");
                return mangnmt["startname"]?.ToString();
            }
            catch (Exception e)
            {
                Log.Error($"Extractor.GetSelsaRixUploaderServiceName(). Failed to get name of uploader service with message {e.Message}.");
            }

            return null;
        }

    }
}
