/*
 * Cleans up after an import by deleting the source file and sending the extracted files for each
 * imported document through a caller-supplied delegate. Files are grouped into thumbnails, 3D
 * viewer files and other files. Each group's success flag and request id are recorded on a shared
 * reference monitor, so a later call skips groups that already succeeded. The constructor works
 * out the backup and viewer folders from where the source file sits. When no send fails and a
 * backup copy of the source exists, that copy is deleted and the completion callback receives the
 * source path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SelsaRix.InternalLogger;
using SelsaRix.GarmeTia;
using SelsaRix.GarmeTia.Models.PusherEvent;
using SelsaRix.UploaderStorage.Models;

namespace SelsaRix.UploaderWcfServiceLibrary.Session
{
    public class CommandCatalog:CommandInstance
    {
        /// <summary>
        /// fileType value that marks a thumbnail; Equals is ordinal, so the case must match
        /// exactly.
        /// </summary>
        private const string thumbnailId = "Thumbnail";
        /// <summary>
        /// fileType value that marks 3D viewer files, which use their own storage type and are kept
        /// out of the general-files batch.
        /// </summary>
        private const string autodeskViewerId = "Autodesk Viewer";
        /// <summary>
        /// Returns whether one batch upload succeeded. It is called at most once per file group per
        /// document and is cleared at the end of DisposeResources.
        /// </summary>
        private Func<UploadFilesRequest, bool> sendFiles;
        private Action <string> completeReferenceMonitor;
        /// <summary>
        /// Shared cache under the common application-data folder; viewer files for a document are
        /// moved here before its 3D views are sent.
        /// </summary>
        private readonly string viewerCacheFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            @"SelsaRix\Viewer");
        private readonly UploadFile[] uploadFiles;
        /// <summary>
        /// Holds ThumbnailsSuccess, ViewsSuccess, GeneralFilesSuccess and RequestIds. A group
        /// already marked successful is skipped, so a repeated DisposeResources call only retries
        /// groups that have not succeeded.
        /// </summary>
        private readonly CommandReferenceMonitor referenceMonitorItem;
        private readonly string documentType;
        private readonly string pathToUploaderBackup;
        private readonly string pathToViewerFolder;
        public CommandCatalog(SelsaRixWebService api, UploadConfiguration configuration, UploadDataInfo source, UploadFile[] uploadFiles, Action saveDataStatusProvider, CommandReferenceMonitor referenceMonitorItem, Func<UploadFilesRequest, bool> sendFilesProvider, Action<string> completeReferenceMonitorProvider, string documentType="ItemsDocument") :base(api,configuration,  source, saveDataStatusProvider)
        {
            this.uploadFiles = uploadFiles;
            this.referenceMonitorItem = referenceMonitorItem;
            sendFiles += sendFilesProvider;
            completeReferenceMonitor += completeReferenceMonitorProvider;
            this.documentType = documentType;                    
            // For a source at X\A\B\file, the code climbs to X and looks for X\UploaderBackup. The
            // result is null if a parent level is missing or no folder has that name.
            pathToUploaderBackup = new FileInfo(this.source.name).Directory?.Parent?.Parent?.GetDirectories()
                .FirstOrDefault(directory => directory.Name == "UploaderBackup")?.FullName;
            if (!string.IsNullOrEmpty(pathToUploaderBackup))
            {
                // Viewer is searched for as a sibling of UploaderBackup, X\Viewer in the example
                // above, and stays null when no backup folder was found.
                pathToViewerFolder = new DirectoryInfo(pathToUploaderBackup).Parent?.GetDirectories()
                    .FirstOrDefault(directory => directory.Name == "Viewer")?.FullName;
            }
        }

        /// <summary>
        /// Catalog uploads have nothing more to extract; subclasses override this to post-process
        /// the full import result.
        /// </summary>
        public override void ExtractRemainingData(IReadOnlyList<DocumentResult> allImportedDocuments)
        {
            // Intentionally empty.
        }
        /// <summary>
        /// Runs the upload pass only when the source file is no longer on disk after the delete
        /// attempt. An exception from File.Delete propagates out of this method.
        /// </summary>
        public override void DisposeResources()
        {
            if (File.Exists(source.name))
            {
                File.Delete(source.name);
            }
            if (!File.Exists(source.name))
            {
                string nameOfFile = new FileInfo(source.name).Name;
                // When nothing was recorded as imported but the source has an id, a result is
                // built from it. The name falls back to the file name without its extension, so
                // C:\in\Pump.xml becomes "Pump".
                if (importedInstances.Count == 0 && !string.IsNullOrEmpty(source.id))
                {
                    importedInstances.Add(new DocumentResult { Id = source.id, Name = string.IsNullOrEmpty(source.displayName) ? Path.GetFileNameWithoutExtension(source.name) : source.displayName, Type = documentType });
                }
                // Cleared by any failed send; only if it stays true is the backup copy deleted and
                // completion reported.
                bool allData = true;
                // Reached only when source.id was also empty, so no document will reference the
                // extracted files and they are deleted. Each deletion error is logged and the loop
                // continues.
                if ((importedInstances.Count == 0))
                {
                    // cover a special cases when import was failed for some reason but files were extracted
                    foreach (var uploadFile in uploadFiles)
                    {
                        if (File.Exists(uploadFile.filePath))
                        {
                            try
                            {
                                File.Delete(uploadFile.filePath);
                            }
                            catch (UnauthorizedAccessException ex)
                            {
                                GarmeTia.Utils.HandleUnauthorizedFileAccessException(uploadFile.filePath, ex);
                            }
                            catch (IOException ex)
                            {
                                Log.Error(ex, "CommandCatalog.DisposeResources(). File is in use or IO error occurred while deleting file. path:'{0}'", uploadFile.filePath);
                            }
                            catch (Exception ex)
                            {
                                Log.Error(ex, "CommandCatalog.DisposeResources(). Unexpected error deleting file. path:'{0}'", uploadFile.filePath);
                            }
                        }
                    }
                }
                foreach (var resultDoc in importedInstances)
                {
                    // One request per document is shared by the three groups; requestId,
                    // storageType and files are overwritten before each send.
                    UploadFilesRequest request = new UploadFilesRequest
                    {
                        configuration = configuration,
                        bomDocumentId = resultDoc.Id,
                        bomDocumentType = resultDoc.Type,
                        projectName = resultDoc.Name,
                    };
                    List<UploadFile> thumbnails = uploadFiles.Where(uploadFile => uploadFile.fileType.Equals(thumbnailId)).ToList();
                    // The group is sent if at least one thumbnail exists on disk, and the whole
                    // list goes, including entries whose files are missing.
                    if ((thumbnails.Count > 0) && thumbnails.Any(thumbnail => File.Exists(thumbnail.filePath)) &&
                        (!referenceMonitorItem.ThumbnailsSuccess))
                    {
                        request.requestId = Guid.NewGuid().ToString();
                        request.storageType = EStorageType.SelsaRix;
                        request.files = thumbnails;
                        referenceMonitorItem.ThumbnailsSuccess = sendFiles(request);
                        Log.Info($"CommandCatalog.DisposeResources(). {thumbnails.Count} Images has been send to service. result:'{referenceMonitorItem.ThumbnailsSuccess}'");
                        if (referenceMonitorItem.ThumbnailsSuccess == false)
                        {
                            allData = false;
                        }
                        else
                        {
                            referenceMonitorItem.RequestIds.Add(request.requestId);
                        }
                    }
                    // Every file that is neither a thumbnail nor a viewer file. It is computed
                    // here but sent last, after the 3D views.
                    List<UploadFile> otherFiles = uploadFiles.Where(uploadFile => (!uploadFile.fileType.Equals(thumbnailId)) && (!uploadFile.fileType.Equals(autodeskViewerId))).ToList();
                    bool sendOtherFiles = (otherFiles.Count > 0) && otherFiles.Any(otherFile => File.Exists(otherFile.filePath)) && (!referenceMonitorItem.GeneralFilesSuccess);
                    if (sendOtherFiles)
                    {
                        // Writes a sourceId-to-nameId map to <bomDocumentId>.json in the SelsaRix
                        // application-data folder. ToDictionary throws on a duplicate sourceId.
                        if (otherFiles.Any(file => !string.IsNullOrEmpty(file.nameId))) // if name ID persist than save only for flow be able to use it.
                        {
                            File.WriteAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"SelsaRix\" + request.bomDocumentId + ".json"), otherFiles.ToDictionary(file => file.sourceId, file => file.nameId).ToJSON());
                        }
                    }
                    List<UploadFile> view3DFiles = uploadFiles.Where(uploadFile => uploadFile.fileType.Equals(autodeskViewerId)).ToList();
                    if ((view3DFiles.Count > 0) && view3DFiles.Any(view => File.Exists(view.filePath)) && !referenceMonitorItem.ViewsSuccess)
                    {
                        if (!Directory.Exists(viewerCacheFolder))
                        {
                            Directory.CreateDirectory(viewerCacheFolder);
                        }
                        if (!string.IsNullOrEmpty(pathToViewerFolder))
                        {
                            // Viewer files whose names contain the document id are moved into the
                            // shared cache by copying with overwrite and then deleting the
                            // original.
                            foreach (var viewerFile in new DirectoryInfo(pathToViewerFolder).GetFiles().Where(viewerFile => viewerFile.Name.Contains(request.bomDocumentId)))
                            {
                                File.Copy(viewerFile.FullName, Path.Combine(viewerCacheFolder, viewerFile.Name), true);
                                File.Delete(viewerFile.FullName);
                            }
                        }
                        request.requestId = Guid.NewGuid().ToString();
                        // 3D views always use the ForgeSelsaRix storage type, whatever the
                        // configured cloud type.
                        request.storageType = EStorageType.ForgeSelsaRix;
                        request.files = view3DFiles;
                        referenceMonitorItem.ViewsSuccess = sendFiles(request);
                        Log.Info($"CommandCatalog.DisposeResources(). {view3DFiles.Count} 3DViews has been send to service. result:'{referenceMonitorItem.ViewsSuccess}'");
                        if (referenceMonitorItem.ViewsSuccess == false)
                        {
                            allData = false;
                        }
                        else
                        {
                            referenceMonitorItem.RequestIds.Add(request.requestId);
                        }
                    }
                    if (sendOtherFiles)
                    {
                        request.requestId = Guid.NewGuid().ToString();
                        // configuration.cloudType must exactly match an EStorageType member name,
                        // because Enum.Parse is case-sensitive here and throws otherwise.
                        request.storageType = (EStorageType)Enum.Parse(typeof(EStorageType), configuration.cloudType);
                        request.files = otherFiles;
                        referenceMonitorItem.GeneralFilesSuccess = sendFiles(request);
                        Log.Info($"CommandCatalog.DisposeResources(). {otherFiles.Count} Files has been send to service. result:'{referenceMonitorItem.GeneralFilesSuccess}'");
                        if (referenceMonitorItem.GeneralFilesSuccess == false)
                        {
                            allData = false;
                        }
                        else
                        {
                            referenceMonitorItem.RequestIds.Add(request.requestId);
                        }
                    }
                }

                // No backup path is built when no UploaderBackup folder was found.
                string configPath = pathToUploaderBackup == null ? null : Path.Combine(pathToUploaderBackup, nameOfFile);
                // File.Exists returns false for a null path, so nothing is deleted when no backup
                // folder exists. Groups skipped as already successful leave allData unchanged.
                if (allData && File.Exists(configPath))
                {
                    File.Delete(configPath);
                    completeReferenceMonitor(source.name);
                }
            }
            // Drops the provider callbacks so this instance no longer keeps them reachable.
            sendFiles = null;
            completeReferenceMonitor = null;
            saveDataStatus = null;
        }

    }
}
