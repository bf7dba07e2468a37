using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SelsaRix.InternalLogger;
using SelsaRix.GarmeTia;
using SelsaRix.GarmeTia.Models.Session;
using SelsaRix.UploaderWcfServiceLibrary.Db;

namespace SelsaRix.UploaderWcfServiceLibrary.Models
{
    using UploadFile = SelsaRix.UploaderWcfServiceLibrary.Db.UploadFile;
    /// <summary>
    /// Maintains an in-memory SessionStatusModel and flushes it to disk atomically on every state change.
    ///
    /// Disk path: %ProgramData%\SelsaRix\sessionStatus.json
    /// One file per upload session — overwritten at the start of each new session.
    ///
    /// Thread safety: all public methods are guarded by a lock so callers can safely
    /// invoke them from any thread without additional synchronisation.
    ///
    /// Write protocol:
    ///   1. Serialise the current in-memory model to a temp file (sessionStatus.json.tmp).
    ///   2. If sessionStatus.json already exists, use File.Replace() which swaps them
    ///      in one OS call, preserving any ACLs on the destination file.
    ///   3. If no existing file, fall back to File.Move().
    /// This prevents any reader from ever seeing a partially-written JSON document.
    /// </summary>
    public sealed class SessionStatusWriter
    {
        /// <summary>Default output path: machine-wide, not per-user.</summary>
        public static readonly string DefaultPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "SelsaRix", "sessionStatus.json");

        /// <summary>
        /// All state changes go through _lock; WriteToDisk assumes the caller holds it.
        /// </summary>
        private readonly string _filePath;
        private readonly object _lock = new object();
        private SessionStatusModel _status;

        public SessionStatusWriter(string path = null)
        {
            _filePath = path ?? DefaultPath;
        }

        // ── Public API ──────────────────────────────────────────────────────

        /// <summary>Creates a fresh session record and writes it to disk.</summary>
        public void Initialize(string sessionId, List<UploadDataInfo> dataItems)
        {
            lock (_lock)
            {
                _status = new SessionStatusModel
                {
                    SessionId    = sessionId,
                    StartedAt    = DateTime.Now.Ticks,
                    OverallState = SessionState.Processing,
                    Documents    = dataItems?
                                      .Select(d => new SessionDocumentStatus
                                      {
                                          Name        = d.name,
                                          DisplayName = d.displayName,
                                          Type        = d.type,
                                          State       = d.state,
                                          DateAdded   = d.dateAdded
                                      })
                                      .ToList() ?? new List<SessionDocumentStatus>()
                };
                WriteToDisk();
            }
        }

        /// <summary>
        /// Replaces the per-document statuses and writes them to disk.
        /// </summary>
        public void Update(List<UploadDataInfo> dataItems)
        {
            lock (_lock)
            {
                // Dropping null dataItems lets Fail and Timeout leave the existing document
                // statuses as they are.
                if (_status == null || dataItems == null) return;

                _status.Documents = dataItems.Select(d => new SessionDocumentStatus
                {
                    Name          = d.name,
                    DisplayName   = d.displayName,
                    Type          = d.type,
                    State         = d.state,
                    FailureReason = (d.state == DataStatus.Error || d.state == DataStatus.Warning)
                                        ? d.toolTip : null,
                    DateAdded     = d.dateAdded
                }).ToList();

                WriteToDisk();
            }
        }

        /// <summary>
        /// Marks the session as finished with the overall state derived from the documents.
        /// </summary>
        public void Complete(List<UploadDataInfo> dataItems)
        {
            lock (_lock)
            {
                if (_status == null) return;
                // Update takes _lock again; this works because Monitor locks are re-entrant on the
                // same thread.
                Update(dataItems);
                _status.CompletedAt = DateTime.Now.Ticks;
                _status.OverallState = DeriveOverallState();
                WriteToDisk();
            }
        }

        /// <summary>
        /// Like Complete, but also records the failed file uploads and the number of
        /// successful uploads.
        /// </summary>
        public void CompleteWithFiles(List<UploadDataInfo> dataItems, IEnumerable<UploadFile> uploadFiles)
        {
            // The file summary is built outside the lock because loading mapping references may be
            // slow.
            List<SessionFileStatus> fileStatuses = null;
            int? successfulUploadsCount = null;
            if (uploadFiles != null)
            {
                var errorStatuses = new[]
                {
                    EUploadStatus.RefError, EUploadStatus.UploadError, EUploadStatus.FileError,
                    EUploadStatus.AuthorizationError, EUploadStatus.InsufficientStorage
                };
                var savedFiles = uploadFiles.ToList();
                // Only files in these error statuses are listed; files that succeeded are counted
                // and not listed.
                var errorFiles = savedFiles.Where(f => errorStatuses.Contains(f.Status)).ToList();
                // Only RefUpdated counts as a successful upload.
                successfulUploadsCount = savedFiles.Count(f => f.Status == EUploadStatus.RefUpdated);
                if (errorFiles.Count > 0)
                {
                    // Mappings are loaded once per BOM document id, matched case-insensitively; a
                    // null result is cached as well, so it is not loaded again.
                    var mappingsCache = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

                    fileStatuses = new List<SessionFileStatus>(errorFiles.Count);
                    foreach (var f in errorFiles)
                    {
                        // Resolve the item number from the BOM mapping references, then fall back to the file name.
                        string itemNumber = null;
                        if (!string.IsNullOrEmpty(f.BomDocumentId) && !string.IsNullOrEmpty(f.SourceId))
                        {
                            Dictionary<string, string> mappings;
                            if (!mappingsCache.TryGetValue(f.BomDocumentId, out mappings))
                            {
                                mappings = Utils.LoadMappingReferences(f.BomDocumentId);
                                mappingsCache[f.BomDocumentId] = mappings;
                            }
                            if (mappings != null && mappings.TryGetValue(f.SourceId, out var refVal) && !string.IsNullOrEmpty(refVal))
                                itemNumber = refVal;
                        }

                        // When no mapping yields an item number, the file name without its
                        // directory is used; with no path either, the name is empty.
                        if (string.IsNullOrEmpty(itemNumber) && !string.IsNullOrEmpty(f.FilePath))
                            itemNumber = System.IO.Path.GetFileName(f.FilePath);

                        fileStatuses.Add(new SessionFileStatus
                        {
                            Name      = itemNumber ?? string.Empty,
                            Storage   = f.Storage.ToString(),
                            Status    = f.Status.ToString(),
                            DateAdded = f.DateAdded.Ticks
                        });
                    }
                }
            }

            lock (_lock)
            {
                if (_status == null) return;
                Update(dataItems);
                _status.CompletedAt = DateTime.Now.Ticks;
                // An empty list is stored as null so the Files entry stays absent rather than
                // empty.
                _status.Files = fileStatuses?.Count > 0 ? fileStatuses : null;
                _status.SuccessfulUploadsCount = successfulUploadsCount;
                // Derived after Files is set, because hasHardErrors is suppressed when any files
                // were recorded.
                _status.OverallState = DeriveOverallState();
                WriteToDisk();
            }
        }

        /// <summary>Marks an unrecoverable session error.</summary>
        public void Fail(string reason, List<UploadDataInfo> dataItems = null)
        {
            lock (_lock)
            {
                if (_status == null) return;
                Update(dataItems);
                _status.CompletedAt   = DateTime.Now.Ticks;
                _status.OverallState  = SessionState.Failed;
                _status.FailureReason = reason;
                WriteToDisk();
            }
        }

        /// <summary>Marks the session as timed out.</summary>
        public void Timeout(List<UploadDataInfo> dataItems = null)
        {
            lock (_lock)
            {
                if (_status == null) return;
                Update(dataItems);
                _status.CompletedAt   = DateTime.Now.Ticks;
                _status.OverallState  = SessionState.TimedOut;
                _status.FailureReason = "Session timed out while waiting for file processing to complete.";
                WriteToDisk();
            }
        }

        // ── Helpers ─────────────────────────────────────────────────────────

        /// <summary>
        /// Derives the overall session state by scanning the documents list:
        ///   Processing  – at least one document is still in flight
        ///   Failed      – all terminal AND at least one hard error (with no files to pull) OR source version change
        ///   Completed   – all terminal and no hard errors, or at least one success (even with minor failures)
        /// </summary>
        private SessionState DeriveOverallState()
        {
            // With no documents, the session counts as completed only if file results or
            // successful uploads exist; otherwise it stays Processing.
            if (_status.Documents == null || _status.Documents.Count == 0)
                return (_status.Files?.Count > 0 || _status.SuccessfulUploadsCount > 0) ? SessionState.Completed : SessionState.Processing;

            // Error or SourceVersionChanged count as hard errors only when no file statuses were
            // recorded.
            bool hasHardErrors = _status.Documents.Any(i =>
                (i.State == DataStatus.Error || i.State == DataStatus.SourceVersionChanged) &&
                !(_status.Files?.Count > 0));

            bool anyActiveOrPending = _status.Documents.Any(i =>
                i.State == DataStatus.Active   ||
                i.State == DataStatus.Pending  ||
                i.State == DataStatus.Anticipated);

            // Any document still in flight keeps the session Processing, even when hard errors
            // exist.
            if (anyActiveOrPending)
                return SessionState.Processing;

            return hasHardErrors ? SessionState.Failed : SessionState.Completed;
        }

        /// <summary>
        /// Serialises _status and writes it atomically using a temp-file + replace pattern.
        /// Assumes the caller already holds _lock.
        /// </summary>
        private void WriteToDisk()
        {
            try
            {
                var dir = Path.GetDirectoryName(_filePath);
                if (dir != null && !Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                // The JSON is written to a sibling temp file first, so the status file itself
                // never holds a half-written document.
                var tmpPath = _filePath + ".tmp";
                var json    = JSONSerializaer.Serialize(_status);
                File.WriteAllText(tmpPath, json);

                if (File.Exists(_filePath))
                    File.Replace(tmpPath, _filePath, null);   // atomic swap that preserves ACLs
                else
                    File.Move(tmpPath, _filePath);
            }
            catch (Exception ex)
            {
                // Write failures are only logged; the in-memory status stays current and the next
                // change writes it again.
                Log.Error(ex, $"SessionStatusWriter. WriteToDisk. {ex.Message}");
            }
        }
    }
}
