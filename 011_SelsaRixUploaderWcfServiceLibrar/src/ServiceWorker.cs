/*
 * Queues upload files into contexts keyed by storage and request, runs one background worker that
 * processes those contexts, and writes the uploaded files' links back as references through the
 * web service. AddFilesToQueue adds files to UploadContext objects in a shared synchronized list
 * and starts the worker. UploadFiles picks idle contexts, runs them with the current cancellation
 * token, and disposes those left empty. When a context reports a finished request, its Shared
 * files get reference updates before the public events fire. Start and stop share the _active flag
 * and the static cancellation source.
 */
using SelsaRix.InternalLogger;
using SelsaRix.GarmeTia;
using SelsaRix.GarmeTia.Models.ContextMapping;
using SelsaRix.UploaderStorage.Models;
using SelsaRix.UploaderWcfServiceLibrary.Db;
using SelsaRix.UploaderWcfServiceLibrary.Models;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SelsaRix.UploaderWcfServiceLibrary
{
    public class ServiceWorker
    {
        /// <summary>
        /// Replaced each time a new worker task starts, so StopUploadingProcess cancels only the
        /// token held by the current worker and its running contexts.
        /// </summary>
        public static CancellationTokenSource CancellationTokenSource;

        /// <summary>
        /// Serializes worker replacement in StartUploadingProcess so that two concurrent starts
        /// cannot create two workers.
        /// </summary>
        private static readonly object lockerObject = new object();
        private static bool _active = true;
        private static Task _threadWorker;
        private static readonly SynchronizedCollection<UploadContext> _uploadQueue = new SynchronizedCollection<UploadContext>();
        /// <summary>
        /// Web service clients cached by URL, login and password concatenated, so later reference
        /// updates with the same configuration reuse a client and its token.
        /// </summary>
        private static readonly QueueDictionary<string, SelsaRixWebService> _bomApiHash = new QueueDictionary<string, SelsaRixWebService>(5);
        
        public static bool IsActive => _active;
        public static IEnumerable<UploadContext> UploadQueue => _uploadQueue;

        public static event Action<Db.UploadFile> OnFileProcessed;

        public static event Action<string, IEnumerable<Db.UploadFile>> OnQueueProcessed;

        public static void StopUploadingProcess()
        {
            // The worker loop checks _active on each pass and exits, while Cancel reaches the
            // context currently running through the token it was given.
            _active = false;
            CancellationTokenSource?.Cancel();
        }

        public static void StartUploadingProcess()
        {
            _active = true;
            // The restart runs on a pool thread, so callers such as AddFilesToQueue return without
            // waiting on the lock or on a previous worker.
            Task.Run(() =>
            {
                lock (lockerObject)
                {
                    // The null check comes first, so CancellationTokenSource is only read once a
                    // worker, and therefore a source, exists; a live worker with no cancel request
                    // is left running.
                    if (_threadWorker == null
                        || _threadWorker.IsFaulted
                        || _threadWorker.IsCompleted
                        || _threadWorker.IsCanceled
                        || CancellationTokenSource.IsCancellationRequested)
                    {
                        if (_threadWorker != null)
                        {
                            try
                            {
                                // The previous task has either ended or been asked to cancel, so
                                // this waits for it to leave its loop; a fault surfaces here as
                                // AggregateException and is only logged.
                                _threadWorker.Wait();
                            }
                            catch (AggregateException e)
                            {
                                Log.Error(e, "ServiceWorker.StartUploadingProcess: previous Task ended with an exception. taskId:'{0}'.", _threadWorker.Id);
                            }
                            _threadWorker.Dispose();
                            Log.Info("ServiceWorker.StartUploadingProcess: Task disposed. taskId:'{0}'.", _threadWorker.Id);
                        }

                        CancellationTokenSource = new CancellationTokenSource();
                        var workerToken = CancellationTokenSource.Token;
                        // The token passed here is also read inside UploadFiles through the static
                        // field, which by then holds this same source.
                        _threadWorker = Task.Factory.StartNew(UploadFiles, workerToken);
                        _threadWorker.ContinueWith(t =>
                        {
                            // Files queued while the worker was leaving its loop get a new worker.
                            if (t.Status == TaskStatus.RanToCompletion
                                && _active
                                && !workerToken.IsCancellationRequested
                                && _uploadQueue.Any())
                            {
                                // The finished task fails the check in the locked block, so this
                                // call replaces it with a fresh worker.
                                StartUploadingProcess();
                            }
                        });
                        Log.Info("ServiceWorker.StartUploadingProcess: new Task started. id:'{0}'. status:'{1}'", _threadWorker.Id, _threadWorker.Status);
                    }
                }
            });
        }

        /// <summary>
        /// Returns true on every path; failures are reported per request group through the file and
        /// queue events rather than through the return value.
        /// </summary>
        public static bool AddFilesToQueue(IEnumerable<Db.UploadFile> files)
        {
            // Queue key is storage plus request id, e.g. storage "Dropbox" and request "42" give
            // "Dropbox_42"; files for an existing key join that context instead of creating a new
            // one.
            var filesByRequest = files.GroupBy(f => $"{f.Storage}_{f.RequestId}");
            foreach (var filesRequestGroup in filesByRequest)
            {
                Log.Info($"ServiceWorker.{nameof(AddFilesToQueue)}. {filesRequestGroup.Key}, files quantity: {filesRequestGroup.Count()}");

                var queueId = filesRequestGroup.Key;
                var filesList = filesRequestGroup.ToList();
                
                if (!filesList.Any())
                {
                    continue;
                }
                
                try
                {
                    UploadContext uploadQueue = null;
                    // Enumerating a SynchronizedCollection is not guarded by its own lock, so the
                    // lookup holds SyncRoot while the worker may be adding or removing contexts.
                    lock (_uploadQueue.SyncRoot)
                    {
                        uploadQueue = _uploadQueue.FirstOrDefault(c => string.Equals(queueId, c.Id));
                    }
                    
                    if (uploadQueue == null)
                    {
                        var refFile = filesList.First();

                        uploadQueue = new UploadContext(
                            IStorageHelper.CreateStorage(refFile.Storage, refFile.Configuration, refFile.BomDocumentId),
                            queueId);

                        uploadQueue.OnStateChanged += Queue_OnFileStateChanged;
                        uploadQueue.OnFileProcessed += Queue_OnFileProcessed;
                        uploadQueue.OnRequestProcessed += Queue_OnQueueProcessed;

                        // The files go in before the worker can see the context, so it never finds it empty.
                        uploadQueue.AddRange(filesList);
                        _uploadQueue.Add(uploadQueue);
                        Log.Info($"ServiceWorker.AddFilesToQueue(). New uploading queue({uploadQueue.StorageType}:{uploadQueue.Id}) initialized");
                        continue;
                    }

                    // Appends to a context that may already be running, so the worker picks these
                    // files up without a new context.
                    uploadQueue.AddRange(filesList);
                }
                catch (Exception e)
                {
                    // If creating the storage or adding files throws, each file in the group
                    // becomes UploadError and is reported; the queue event that follows then finds
                    // no Shared files, so no reference update runs.
                    filesList.ForEach((file) =>
                    {
                        file.Status = EUploadStatus.UploadError;
                        Queue_OnFileProcessed(file);
                    });
                    Queue_OnQueueProcessed(queueId, filesList);

                    Log.Error(e, $"ServiceWorker.AddFilesToQueue() queue initialization. queueId: {queueId}");
                }
            }
            
            // After StopUploadingProcess the files stay queued and are only processed once
            // StartUploadingProcess is called again.
            if (_active)
            {
                StartUploadingProcess();
            }
            
            return true;
        }

        /// <summary>
        /// Runs as the worker task body and loops while any context is queued, processing one idle
        /// context at a time.
        /// </summary>
        private static void UploadFiles()
        {
            Log.Info($"ServiceWorker.UploadFiles() _uploadQueue size:'{_uploadQueue.Count}'.");
            while (_uploadQueue.Any())
            {
                UploadContext uploadQueue;
                lock (_uploadQueue.SyncRoot)
                {
                    // Contexts whose IsActive is true are skipped; when every context reports
                    // active, the loop sleeps 200 ms and polls again.
                    uploadQueue = _uploadQueue.FirstOrDefault(q => !q.IsActive);
                }
                Log.Debug("ServiceWorker.UploadFiles() ANY queue:'{0}'. size:'{1}'.",uploadQueue, _uploadQueue.Count);
                if (!_active || CancellationTokenSource.IsCancellationRequested)
                {
                    break;
                }

                if (uploadQueue == null)
                {
                    Thread.Sleep(200);
                    continue;
                }

                try
                {
                    Log.Info("ServiceWorker.UploadFiles() StartProcessing queue:'{0}'. size:'{1}'.", uploadQueue, uploadQueue.Size);
                    // Exceptions from a context are logged and the loop goes on to the next
                    // context.
                    uploadQueue.StartProcessing(CancellationTokenSource.Token);
                   
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "ServiceWorker.UploadFiles() Exception occurred. queue:'{0}'. size:'{1}'.", uploadQueue, uploadQueue.Size);
                }

                if (uploadQueue.Size == 0)
                {
                    // The context is removed once it reports no files; the second size check
                    // catches files that AddFilesToQueue appended in between, and such a context
                    // is put back rather than disposed.
                    _uploadQueue.Remove(uploadQueue);
                    Log.Debug($"ServiceWorker.UploadFiles() Dispose uploadQueue. context:'{uploadQueue}'. _uploadQueue:'{uploadQueue.Size}'");
                    if (uploadQueue.Size == 0)
                    {
                        uploadQueue.Dispose();
                        Log.Info("ServiceWorker.UploadFiles() Dispose finished. queue:'{0}'. size:'{1}'", uploadQueue, _uploadQueue.Count);
                    }
                    else
                    {
                        _uploadQueue.Add(uploadQueue);
                    }
                }
            }

            Log.Info($"ServiceWorker.UploadFiles(). File processing finished. _uploadQueue size:'{_uploadQueue.Count}'.");
        }

        private static void Queue_OnQueueProcessed(string requestId, IEnumerable<Db.UploadFile> files)
        {
            // Only files that reached Shared take part in reference updates, but subscribers get
            // the whole list, after SetSelsaRixReferences has changed those files' statuses to
            // RefUpdated or RefError.
            var refFiles = files.Where(refFile => refFile.Status == EUploadStatus.Shared);
            var filesToUpdate = refFiles.ToList();
            
            SetSelsaRixReferences(filesToUpdate);

            OnQueueProcessed?.Invoke(requestId, files);
        }

        /// <summary>
        /// Forwards each processed file from a context to the public event.
        /// </summary>
        private static void Queue_OnFileProcessed(Db.UploadFile file)
        {
            OnFileProcessed?.Invoke(file);
        }

        private static void Queue_OnFileStateChanged(Db.UploadFile file, EUploadStatus status)
        {
        }

        /// <summary>
        /// Reference name comes from the file type, falling back to "PDF" for a .pdf extension and
        /// "CAD" otherwise; e.g. a ForgeSelsaRix CAD file gives "3D View", a PDF in other storage gives "PDF
        /// File in" plus the storage name.
        /// </summary>
        private static string GetSelsaRixReferenceName(Db.UploadFile file)
        {
            var fileTypeFromContext = string.IsNullOrEmpty(file.FileType) ? null : file.FileType;
            var fileType = fileTypeFromContext;

            // Determine fileType from extension if not provided
            if (string.IsNullOrEmpty(fileType))
            {
                // The extension test ignores case, so "drawing.pdf" and "DRAWING.PDF" both give
                // "PDF".
                if (".PDF".Equals(Path.GetExtension(file.FilePath), StringComparison.CurrentCultureIgnoreCase))
                    fileType = "PDF";
                else
                    fileType = "CAD";
            }

            // Storage is checked before the document type, so a ForgeSelsaRix file never gets the
            // bare CustomObjectDocument name; for example a PDF there gives "PDF File".
            if (EStorageType.ForgeSelsaRix == file.Storage)
            {
                return (fileType == "CAD") ? "3D View" : (fileType + " File");
            }

            if (file.BomDocumentType == "CustomObjectDocument")
            {
                return fileType;
            }

            return $"{fileType} File in {file.Storage}";
        }

        /// <summary>
        /// Returns one reference payload per chunk, each paired with the target id it is sent to.
        /// </summary>
        private static List<(UploadFileRefsStructure, string)> GetRefStructure(List<Db.UploadFile> files, int chunkSize)
        {
            var fileProjects = Utils.GetContextMapping()?.FileProjects;
            // Maps source ids to project ids without regard to case; a source id listed under
            // several projects keeps the project seen last.
            var sourceIdToProjectId = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (fileProjects != null)
            {
                foreach (var fileList in fileProjects.Values)
                {
                    foreach (var fileProject in fileList)
                    {
                        if (fileProject.Rows == null) continue;
                        foreach (var row in fileProject.Rows)
                        {
                            if (!string.IsNullOrEmpty(row.SourceId))
                                sourceIdToProjectId[row.SourceId] = fileProject.ProjectId;
                        }
                    }
                }
            }

            // A file whose source id appears in the project mapping is grouped under that project
            // id, and any other file under its BomDocumentId.
            var filesGroupedByBom = files.GroupBy(
                refFile => (string.IsNullOrEmpty(refFile.SourceId) ||
                    !sourceIdToProjectId.TryGetValue(refFile.SourceId, out var projId))
                        ? refFile.BomDocumentId
                        : projId);
            var result = new List<(UploadFileRefsStructure, string)>();
            foreach (var fileBomGroup in filesGroupedByBom)
            {
                var bomDocumentId = fileBomGroup.Key;

                // Splits each group by index divided by chunkSize; for example 250 files with
                // chunkSize 100 give chunks of 100, 100 and 50.
                var chunkedFileGroup = fileBomGroup
                    .ToList()
                    .Select((file, index) => new { file, index })
                    .GroupBy(x => x.index / chunkSize)
                    .Select(g => g.Select(x => x.file).ToList());

                foreach (var refFiles in chunkedFileGroup)
                {
                    var jsonDataObject = new UploadFileRefsStructure();
                    foreach (var dbFile in refFiles)
                    {
                        // The mapping value, when not empty, replaces the file name taken from the
                        // path.
                        var propertyName = GetSelsaRixReferenceName(dbFile);
                        string fileName = Path.GetFileName(dbFile.FilePath);
                        var mappedName = Utils.GetMappingValue(dbFile.BomDocumentId, dbFile.SourceId);
                        if (!string.IsNullOrEmpty(mappedName)) fileName = mappedName;
                        string fileLink = dbFile.StorageLink;

                        if (string.IsNullOrWhiteSpace(fileLink))
                        {
                            Log.Info("ServiceWorker.GetRefStructure() Nothing to update link is empty. propName: '{0}'. fileName: '{1}'. fileLink: '{2}'.", propertyName, fileName, fileLink);
                            // Skipped files add nothing, so a chunk whose files all lack links is
                            // still sent with an empty item list.
                            continue;
                        }

                        var sourceId = dbFile.SourceId;
                        var fileChecksum = dbFile.Checksum;

                        Log.Info("ServiceWorker.GetRefStructure() sourceId: '{0}'; propertyName: '{1}'; fileName: '{2}'; fileLink: '{3}'; fileChecksum: '{4}'", sourceId, propertyName, fileName, fileLink, fileChecksum);

                        var newReference = new UploadFileRefsStructure.FileReference
                        {
                            propertyName = propertyName,
                            fileName = Uri.EscapeDataString(fileName),
                            fileLink = fileLink,                            
                            fileChecksum = fileChecksum
                        };

                        var partNumber = dbFile.PartNumber;

                        // An existing item is matched by part number when it has one and by source
                        // id otherwise, so files sharing a part number end up as several
                        // references in one item.
                        var item = jsonDataObject.items.FirstOrDefault(jsonItem => string.IsNullOrEmpty(jsonItem.partNumber) 
                        ? jsonItem.sourceId == sourceId : jsonItem.partNumber == partNumber);
                        if (item != null)
                        {
                            item.fileRefs.Add(newReference);
                        }
                        else
                        {
                            item = new UploadFileRefsStructure.ReferenceItem();
                            // A part number, when present, becomes the item key and the source id
                            // is left unset.
                            if (!string.IsNullOrEmpty(partNumber)) 
                                item.partNumber = partNumber;
                            else
                                item.sourceId = sourceId;
                            item.fileRefs.Add(newReference);

                            jsonDataObject.items.Add(item);
                        }
                    }

                    result.Add((jsonDataObject, bomDocumentId));
                }
            }

            return result;
        }

        /// <summary>
        /// All files are sent with the first file's configuration and document type, whatever their
        /// own values.
        /// </summary>
        private static void SetSelsaRixReferences(List<Db.UploadFile> files)
        {
            if (files.Count == 0) return;
            try
            {
                SelsaRixWebService api;
                var firstFile = files.First();
                var configuration = firstFile.Configuration; 

                var apiStringKey = $"{configuration.SelsaRixUrl}{configuration.SelsaRixLogin}{configuration.SelsaRixPassword}";
                _bomApiHash.TryGetValue(apiStringKey, out api);
                // A cached client with an expired token gets a new token before use; a new client
                // gets one before it is cached.
                if (api != null && !api.IsTokenValid())
                {
                    api.GetToken(true);
                }

                if (api == null)
                {
                    api = new SelsaRixWebService(configuration.SelsaRixLogin, configuration.SelsaRixPassword, configuration.SelsaRixUrl);
                    api.GetToken(true);
                    _bomApiHash.Add(apiStringKey, api);
                }

                // Chunk size is read from the name of the first extensionless file in the common
                // application data SelsaRix folder; a missing folder, or a missing or non-numeric
                // name, falls back to 100.
                var chunkSizeFolder = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SelsaRix"));
                if(!Int32.TryParse(chunkSizeFolder.Exists ? chunkSizeFolder.GetFiles().Where(uploaderFile => string.IsNullOrEmpty(uploaderFile.Extension)).FirstOrDefault()?.Name : null, out int chunkSize))
                {
                    chunkSize = 100;
                }
                // Any exception from here on that is not raised inside a chunk's own update, such
                // as a failure while chunking, sets every file to RefError through the outer
                // catch.
                var jsonDataChunks = GetRefStructure(files, chunkSize);

                Log.Info("ServiceWorker.SetSelsaRixReferences() chunks size:'{0}'", jsonDataChunks.Count);

                jsonDataChunks.ForEach(chunk =>
                {
                    var jsonDataObject = chunk.Item1;
                    var bomDocumentId = chunk.Item2;
                    var json = JSONSerializaer.Serialize(jsonDataObject);
                    Log.Info("ServiceWorker.SetSelsaRixReferences() bomDocumentId:'{0}'. json: '{1}'", bomDocumentId, json);
                    // Files are matched back to a chunk by the item's part number, or its source
                    // id when it has none, so a file sharing that value with another chunk's item
                    // can have its status set by that chunk too.
                    var refFiles = files.Where(dbFile => jsonDataObject.items.Any(item => string.IsNullOrEmpty(item.partNumber) ? item.sourceId == dbFile.SourceId : item.partNumber == dbFile.PartNumber)).ToList(); ;
                    try
                    {
                        // Each chunk is sent on its own with retries; a false result marks that
                        // chunk's files RefError, and an exception affects only that chunk's
                        // files.
                        var result = Utils.ExecuteWithRetry(api, () => api.UpdateFileRefs(bomDocumentId, firstFile.BomDocumentType, json), "UpdateFileRefs_" + bomDocumentId);
                        refFiles.ForEach(refFile =>
                        {
                            // The logged state is the status before the update result is applied.
                            Log.Info("ServiceWorker.SetSelsaRixReferences() File reference updated. storage:'{0}'. state:'{1}'. path:'{2}'", refFile.Storage, refFile.Status, refFile.FilePath);
                            refFile.Status = result ? EUploadStatus.RefUpdated : EUploadStatus.RefError;
                        });
                    }
                    catch (Exception ex)
                    {
                        refFiles.ForEach(refFile =>
                        {
                            Log.Error(ex, "ServiceWorker.SetSelsaRixReferences(). Exception occurred while updating file reference. storage:'{0}'. state:'{1}'. path:'{2}'", refFile.Storage, refFile.Status, refFile.FilePath);
                            refFile.Status = EUploadStatus.RefError;
                        });
                    }
                });
            }
            catch (Exception ex)
            {
                files.ForEach(refFile =>
                {
                    Log.Error(ex, "ServiceWorker.SetSelsaRixReferences(). Exception occurred while updating file reference. storage:'{0}'. state:'{1}'. path:'{2}'", refFile.Storage, refFile.Status, refFile.FilePath);
                    refFile.Status = EUploadStatus.RefError;
                });
            }
        }
    }
}
