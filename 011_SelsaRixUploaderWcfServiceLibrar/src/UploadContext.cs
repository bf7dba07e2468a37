/*
 * Uploads a queue of files to one IStorage on a background task, one file at a time: the head is
 * peeked, uploaded and shared, marked as processed and only then dequeued. Once no other queued
 * file belongs to the same request, the request's processed files get their storage references
 * set, their final states are applied and OnRequestProcessed fires. State changes are copied to
 * other queued entries for the same path and project, so duplicates are not uploaded twice. The
 * queue and the processed list are locked because AddFile and AddRange can run while processing is
 * under way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelsaRix.InternalLogger;
using SelsaRix.UploaderStorage;
using SelsaRix.UploaderStorage.Models;
using SelsaRix.UploaderWcfServiceLibrary.Db;
using SelsaRix.UploaderWcfServiceLibrary.Models;

namespace SelsaRix.UploaderWcfServiceLibrary
{
    /// <summary>
    /// Context to process files uploading. It uses concrete storage instance for the process.
    /// </summary>
    public class UploadContext : IDisposable
    {
        private string _id;
        /// <summary>
        /// Files already handled but waiting for the rest of their request; emptied per request in
        /// MarkAsProcessed.
        /// </summary>
        private List<Db.UploadFile> _processedFiles;
        private Queue<Db.UploadFile> _queue;
        /// <summary>
        /// Owned by the context: Dispose disposes it.
        /// </summary>
        private IStorage _storage;

        /// <summary>
        /// True only while StartProcessing is awaiting its worker task.
        /// </summary>
        public bool IsActive { get; private set; }

        /// <summary>
        /// Fires when file's state changed
        /// </summary>
        public event Action<Db.UploadFile, EUploadStatus> OnStateChanged;

        /// <summary>
        /// Fires when file uploaded/shared into storage (not yet referenced)
        /// </summary>
        public event Action<Db.UploadFile> OnFileProcessed;

        /// <summary>
        /// firesm when all files from request were uploaded and referenced
        /// </summary>
        public event Action<string, List<Db.UploadFile>> OnRequestProcessed;

        public string Id
        {
            get { return _id; }
        }

        public EStorageType StorageType
        {
            get { return _storage.Type; }
        }

        public int Size
        {
            get
            {
                // Locked because the worker task dequeues concurrently.
                lock (_queue)
                {
                    return _queue.Count;
                }
            }
        }


        public UploadContext(IStorage storage, string id)
        {
            _queue = new Queue<Db.UploadFile>();
            _processedFiles = new List<Db.UploadFile>();
            _storage = storage;
            _id = id;

            Log.Debug("UploadContext. ctr(). storage:'{0}'. id:'{1}'", _storage, _id);
        }

        #region IDisposable

        public void Dispose()
        {
            Log.Debug(string.Format("UploadContext.Dispose(). Starts. id:'{0}'. count:'{1}'", _id, _queue.Count));
            // Disposes the storage and drops queued files without raising any events for them.
            _storage.Dispose();
            _queue.Clear();
        }

        #endregion

        public override string ToString()
        {
            return string.Format("{0}:{1}", StorageType, Id);
        }

        /// <summary>
        /// Add new file into queue
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public int AddFile(Db.UploadFile file)
        {
            lock (_queue)
            {
                _queue.Enqueue(file);
                Log.Info("UploadContext.AddFile(). new File added. id:'{0}'. path:'{1}'", _id, file.FilePath);
                // Returns the queue length including the new file.
                return _queue.Count;
            }
        }

        /// <summary>
        /// Add the files into the queue
        /// </summary>
        /// <param name="files"></param>
        /// <returns></returns>
        public int AddRange(IEnumerable<Db.UploadFile> files)
        {
            lock (_queue)
            {
                foreach (var f in files)
                {
                    _queue.Enqueue(f);
                    Log.Info("UploadContext.AddFile(). new File added. id:'{0}'. path:'{1}'", _id, f.FilePath);
                }

                // The same sequence is given to the storage after enqueuing, still under the queue
                // lock.
                _storage.SetFiles(files);

                return _queue.Count;
            }
        }

        /// <summary>
        /// Change state of the file and notify about it
        /// </summary>
        /// <param name="file"></param>
        /// <param name="state"></param>
        private void ChangeState(Db.UploadFile file, EUploadStatus state)
        {
            Log.Debug("UploadContext.ChangeState(). id:'{0}'. filePath:'{1}'. state:'{2}'", _id, file.FilePath, state);
            file.Status = state;
            OnStateChanged?.Invoke(file, state);

            // also take into account that processed copy can be with other state
            List<Db.UploadFile> copies;
            lock (_queue)
            {
                // Entries with a different Id but the same FilePath and ProjectName count as
                // copies; the current file is excluded by Id. Copies are gathered under the lock,
                // and events are raised after it is released.
                copies = _queue.Where(f => f.Id != file.Id && string.Equals(f.FilePath, file.FilePath) && string.Equals(f.ProjectName, file.ProjectName)).ToList();
            }
            foreach (var f in copies)
            {
                // For example, when two requests queue the same file, uploading the first moves
                // the second to InProgress, Uploaded and Shared too, so StartProcessingInternal
                // later sees a non-New status and skips ProcessFile for it.
                if (f.Status != state)
                {
                    f.StorageId = file.StorageId;
                    f.StorageLink = file.StorageLink;
                    f.Status = state;
                    OnStateChanged?.Invoke(f, state);
                }
            }
            
        }

        /// <summary>
        ///  Mark as processed and remove from the waiting queue. 
        ///  Notify about it
        /// </summary>
        /// <param name="file"></param>
        private void MarkAsProcessed(Db.UploadFile file)
        {
            lock (_processedFiles)
            {
                _processedFiles.Add(file);
            }

            OnFileProcessed?.Invoke(file);

            // can be that file stored to storage, but not yet referenced
            var requestId = file.RequestId;
            var processedRequest = false;
            lock (_queue)
            {
                // The file being marked is still at the queue head, since it is dequeued only
                // afterwards, so it is excluded by Id. For example, with A and B of request R
                // queued, marking A finds B and returns; marking B finds none and completes R with
                // both files.
                processedRequest = !_queue.Where(f => f.Id != file.Id).Any(f => string.Equals(requestId, f.RequestId));
            }

            // further processing can be done only if processed request
            if (!processedRequest)
            {
                return;
            }

            // copy the processed files and mark them as references
            var requestFiles = _processedFiles.Where(f => string.Equals(requestId, f.RequestId)).ToList();
            var storageFiles = requestFiles.Select(f => new IStorageFileAdapter(f)).ToList();
            try
            {
                // The callback maps each reference result back to its Db file: Shared on success,
                // RefError otherwise.
                _storage.SetReferences(storageFiles, (reference, isSuccess) =>
                {
                    var adapter = reference as IStorageFileAdapter;
                    ChangeState(adapter.AsDbFile(), isSuccess ? EUploadStatus.Shared : EUploadStatus.RefError);
                });
            }
            catch (Exception e)
            {
                // When SetReferences throws, files that were uploaded but have no link get
                // RefError; the list is then emptied so the loop below leaves their states alone.
                foreach (var f in storageFiles)
                {
                    if (string.IsNullOrEmpty(f.StorageId) == false && string.IsNullOrEmpty(f.StorageLink))
                    {
                        var dbf = f.AsDbFile();
                        ChangeState(dbf, EUploadStatus.RefError);
                    }
                }
                storageFiles = new List<IStorageFileAdapter>();
                Log.Warn(e, "Storage references cannot be updated due to internal error.");
            }

            foreach (var f in storageFiles)
            {
                var dbf = f.AsDbFile();

                // These checks depend on the numeric order of EUploadStatus. For example, a file
                // still below Uploaded that has a StorageId and a link is moved to Uploaded and
                // then to Shared.
                if (string.IsNullOrEmpty(dbf.StorageId) == false && dbf.Status < EUploadStatus.Uploaded)
                {
                    ChangeState(dbf, EUploadStatus.Uploaded);
                }

                // Because of <=, a file already Shared goes through ChangeState again and
                // re-raises OnStateChanged.
                if (string.IsNullOrEmpty(dbf.StorageLink) == false && dbf.Status <= EUploadStatus.Shared)
                {
                    ChangeState(dbf, EUploadStatus.Shared);
                }
            }

            // remove from the processed
            lock (_processedFiles)
            {
                foreach (var f in requestFiles)
                {
                    _processedFiles.Remove(f);
                }
            }

            // complete request processing
            OnRequestProcessed?.Invoke(requestId, requestFiles);
        }

        /// <summary>
        /// Starts processing queue
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task StartProcessing(CancellationToken cancellationToken)
        {
            try
            {
                // nothing to processes
                if (Size == 0)
                {
                    return;
                }

                IsActive = true;

                // run in separated task thread
                await Task.Factory.StartNew(() =>
                {
                    StartProcessingInternal(cancellationToken);
                }, cancellationToken);
            }
            finally
            {
                IsActive = false;
            }
        }

        /// <summary>
        /// Internal processing of the files
        /// </summary>
        /// <param name="cancellationToken"></param>
        private void StartProcessingInternal(CancellationToken cancellationToken)
        {
            // Files added while this loop runs are picked up in the same run, because the loop
            // continues until Size is zero.
            Log.Info(string.Format("UploadContext.StartProcessing(). Starts. id:'{0}'. count:'{1}'", _id, _queue.Count));

            // check for the cancellation
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // go over the queue
            do
            {
                // check for the cancellation
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                Db.UploadFile file;
                lock (_queue)
                {
                    if (_queue.Count == 0)
                    {
                        break;
                    }

                    // it should not remove the element from queue!
                    file = _queue.Peek();
                }
                Log.Info(string.Format("UploadContext.StartProcessing(). Peek file. id:'{0}'. count:'{1}' '{2}'", _id, Size, file.FilePath));

                // Files that are neither New nor in the case below, such as copies already updated
                // by ChangeState, skip uploading but are still marked as processed and dequeued.
                if (file.Status == EUploadStatus.New)
                {
                    ProcessFile(file);
                    Log.Info(string.Format("UploadContext.StartProcessing(). ProcessFile file. id:'{0}'. count:'{1}' '{2}' status:'{3}'", _id, Size, file.FilePath, file.Status));
                }
                else if (file.Status == EUploadStatus.InProgress && file.Storage == EStorageType.ForgeSelsaRix && !System.IO.File.Exists(file.FilePath) && file.IsProcessed)
                {
                    // in case of local storage there is no need to upload a file, however we need to receive a link to share 
                    ChangeState(file, EUploadStatus.Uploaded);
                }


                // Must run before Dequeue: while the file is still at the head, Size counts it as
                // pending, and MarkAsProcessed excludes it by Id.
                MarkAsProcessed(file);
                Log.Info(string.Format("UploadContext.StartProcessing(). MarkAsProcessed file. id:'{0}'. count:'{1}' '{2}'", _id, Size, file.FilePath));


                // remove from the queue
                lock (_queue)
                {
                    // Only this loop dequeues, so this removes the file that was peeked.
                    file = _queue.Dequeue();
                }

                Log.Info(string.Format("UploadContext.StartProcessing(). Dequeue. id:'{0}'. count:'{1}'. '{2}'", _id, Size, file.FilePath));


                // do till the queue is processed
            } while (Size != 0);

            Log.Info(string.Format("UploadContext.StartProcessing(). Finished. id:'{0}'. count:'{1}'", _id, _queue.Count));
        }

        /// <summary>
        /// Upload file to the storage
        /// </summary>
        /// <param name="file"></param>
        private void ProcessFile(Db.UploadFile file)
        {

            if (file == null)
            {
                Log.Warn("UploadContext.ProcessFile(). Empty file extracted from queue. id:'{0}'", _id);
                return;
            }

            // change status
            ChangeState(file, EUploadStatus.InProgress);

            // validate file
            if (!System.IO.File.Exists(file.FilePath))
            {
                // A missing file ends with FileError, and nothing is uploaded.
                ChangeState(file, EUploadStatus.FileError);
                Log.Warn("UploadContext.ProcessFile(). File is not exist anymore. id:'{0}'. filePath:'{1}'", _id, file.FilePath);
                return;
            }

            try
            {
                Log.Info("UploadContext.ProcessFile(). Starting uploading. id:'{0}'. filePath:'{1}'. status:'{2}'", _id, file.FilePath, file.Status);

                var storageFile = new IStorageFileAdapter(file);
                // An empty or null storage id counts as a failed upload.
                var storageId = _storage.Upload(storageFile, file.ProjectName);
                if (string.IsNullOrEmpty(storageId))
                {
                    Log.Error("UploadContext.ProcessFile(). Failed to upload. id:'{0}'. filePath:'{1}'. status:'{2}'", _id, file.FilePath, file.Status);
                    ChangeState(file, EUploadStatus.UploadError);
                    return;
                }

                // found a change
                file.StorageId = storageId;
                // Uploaded is set before sharing, so if Share throws the file ends in UploadError
                // by way of the general catch even though it is already stored.
                ChangeState(file, EUploadStatus.Uploaded);

                var sharedLink = _storage.Share(storageFile);
                // With no link the file stays Uploaded; MarkAsProcessed then sets its reference
                // together with the rest of the request.
                if (!string.IsNullOrEmpty(sharedLink))
                {
                    // found a change
                    file.StorageLink = sharedLink;
                    ChangeState(file, EUploadStatus.Shared);
                }

                Log.Info("UploadContext.ProcessFile(): Uploaded to storage and shared. id:'{0}'. filePath:'{1}'. link:'{2}'", _id, file.FilePath, sharedLink);

            }
            catch (ApiUnauthorizedException e)
            {
                Log.Error(e, "UploadContext.ProcessFile(): Exception occurred while uploading file. id:'{0}'. file:'{1}", _id, file.FilePath);
                ChangeState(file, EUploadStatus.AuthorizationError);
            }
            catch (InsufficientStorageException e)
            {
                Log.Error(e, "UploadContext.ProcessFile(): Exception occurred while uploading file. id:'{0}'. file:'{1}", _id, file.FilePath);
                ChangeState(file, EUploadStatus.InsufficientStorage);
            }
            catch (Exception e)
            {
                Log.Error(e, "UploadContext.ProcessFile(): Exception occurred while uploading file. id:'{0}'. file:'{1}", _id, file.FilePath);
                ChangeState(file, EUploadStatus.UploadError);
            }
        }
    }
}
