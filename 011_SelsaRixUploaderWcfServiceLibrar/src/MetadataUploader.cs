using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using SelsaRix.InternalLogger;
using SelsaRix.GarmeTia;
using SelsaRix.GarmeTia.Models.Session;
using SelsaRix.UploaderWcfServiceLibrary.Db;
using SelsaRix.UploaderWcfServiceLibrary.Models;
using SelsaRix.UploaderWcfServiceLibrary.Session;

namespace SelsaRix.UploaderWcfServiceLibrary
{
    /// <summary>
    /// Runs metadata upload sessions, one at a time on a background task: imports the BOM, catalog and
    /// custom-object sources (JSON files), hands the files extracted for catalogs and custom objects to
    /// the upload queue, links BOMs to catalogs, generates the catalog views, then waits for the queued
    /// files and records the outcome (data status for GetUploads, session status file).
    /// The sources of a session lie two folders below the session folder, which holds the "locker" file
    /// the Monitor watches (removed when the session ends) and the UploaderBackup folder: one backup of
    /// the files per source (named like the source, removed once they are handed over), the link pairs
    /// and the configuration. RestoreSession resumes a session whose configuration is still there.
    /// </summary>
    public static class MetadataUploader
    {
        private const string BackupFolderName = "UploaderBackup";
        private const string LinkFileName = "UploaderLink.json";
        private const string ConfigurationFileName = "UploaderConfiguration.json";
        private const string LockerFileName = "locker";
        private static readonly TimeSpan FilesTimeout = TimeSpan.FromHours(1);
        private static readonly object sessionLocker = new object();

        /// <summary>
        /// Set while the service is switched off: running sessions stop between their steps and stay
        /// restorable.
        /// </summary>
        public static bool IsCancelled { get; set; }

        /// <summary>
        /// Data status of the last session, read by GetUploads.
        /// </summary>
        public static string PathToDataStatus => Path.Combine(DBManager.BasePath, "dataStatus.json");

        public static void SendData(UploadConfiguration configuration, Dictionary<string, UploadFile[]> uploadFiles,
            Dictionary<string, List<string>> linkMapping, Action<Db.UploadFile> removeFile, Func<UploadFilesRequest, bool> sendFiles)
        {
            var links = new UploaderLink { linkPairs = linkMapping ?? new Dictionary<string, List<string>>() };
            var data = uploadFiles.Keys.Select(name => new UploadDataInfo
            {
                name = name,
                displayName = Path.GetFileNameWithoutExtension(name),
                type = GetDataType(name, configuration, links),
                state = File.Exists(name) ? DataStatus.New : DataStatus.Failed,
                dateAdded = DateTime.Now.Ticks
            }).ToList();

            WriteBackup(configuration, uploadFiles, links);
            Log.Info("MetadataUploader.SendData(). Session of {0} sources queued.", data.Count);
            Task.Run(() => RunSession(configuration, data, uploadFiles, links, removeFile, sendFiles));
        }

        public static void RestoreSession(Action<Db.UploadFile> removeFile, Func<UploadFilesRequest, bool> sendFiles)
        {
            Task.Run(() =>
            {
                try
                {
                    if (!File.Exists(PathToDataStatus))
                    {
                        return;
                    }

                    var lastStatus = JSONSerializaer.Deserialize<UploadDataStatus>(File.ReadAllText(PathToDataStatus));
                    foreach (var session in (lastStatus?.data ?? new List<UploadDataInfo>()).Where(item => item.type != DataType.View)
                        .GroupBy(item => GetSessionFolder(item.name)).Where(session => session.Key != null))
                    {
                        var backupFolder = Path.Combine(session.Key, BackupFolderName);
                        var configurationFile = Path.Combine(backupFolder, ConfigurationFileName);
                        if (!File.Exists(configurationFile))
                        {
                            continue;
                        }

                        Log.Info("MetadataUploader.RestoreSession(). Resuming the session in '{0}'.", session.Key);
                        var configuration = JSONSerializaer.Deserialize<UploadConfiguration>(File.ReadAllText(configurationFile).Base64Decode());
                        var linkFile = Path.Combine(backupFolder, LinkFileName);
                        var links = (File.Exists(linkFile) ? JSONSerializaer.Deserialize<UploaderLink>(File.ReadAllText(linkFile)) : null)
                            ?? new UploaderLink { linkPairs = new Dictionary<string, List<string>>() };
                        var uploadFiles = session.ToDictionary(item => item.name, item => ReadBackup(item.name));
                        RunSession(configuration, session.ToList(), uploadFiles, links, removeFile, sendFiles);
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, "MetadataUploader.RestoreSession(). The session cannot be restored.");
                }
            });
        }

        private static void RunSession(UploadConfiguration configuration, List<UploadDataInfo> data, Dictionary<string, UploadFile[]> uploadFiles,
            UploaderLink links, Action<Db.UploadFile> removeFile, Func<UploadFilesRequest, bool> sendFiles)
        {
            lock (sessionLocker)
            {
                if (configuration.viewsGeneration)
                {
                    data.AddRange(data.Where(item => item.type == DataType.Catalog)
                        .Select(catalog => Path.GetFileName(catalog.name).Replace(".json", string.Empty) + " Takeoff").ToList()
                        .Select(name => new UploadDataInfo { name = name, displayName = name, type = DataType.View, state = DataStatus.New, dateAdded = DateTime.Now.Ticks }));
                }

                var dataStatus = new UploadDataStatus { selsaRixUrl = configuration.selsaRixUrl, bomType = configuration.bomType, data = data };
                var statusWriter = new SessionStatusWriter();
                statusWriter.Initialize(Guid.NewGuid().ToString(), data);
                CommandManager.SetDataStatusProvider(() => SaveDataStatus(dataStatus, statusWriter));
                SaveDataStatus(dataStatus, statusWriter);

                try
                {
                    var api = new SelsaRixWebService(configuration.selsaRixLogin, configuration.selsaRixPassword, configuration.selsaRixUrl);
                    api.GetToken(true);
                    InitPusherService();

                    // Sources left from an earlier run have work only while their file or the backup
                    // of their files is still there.
                    foreach (var source in data.Where(item => item.type != DataType.View && (File.Exists(item.name) || File.Exists(GetBackupPath(item.name)))))
                    {
                        var files = uploadFiles.TryGetValue(source.name, out var sourceFiles) && sourceFiles != null ? sourceFiles : new UploadFile[0];
                        switch (source.type)
                        {
                            case DataType.Catalog:
                                CommandManager.AddCommandCatalog(api, configuration, source, files, sendFiles);
                                break;
                            case DataType.Project:
                                CommandManager.AddCommandCustomObject(api, configuration, source, files, sendFiles);
                                break;
                            default:
                                // A BOM document takes no files; files extracted for it are removed.
                                CommandManager.AddCommandBom(api, configuration, source);
                                foreach (var file in files)
                                {
                                    removeFile(new Db.UploadFile { FilePath = file.filePath, FileDelete = file.delete, RequestId = string.Empty });
                                }
                                break;
                        }
                    }

                    CommandManager.WaitUntilCompleted();
                    if (!IsCancelled)
                    {
                        CommandManager.AddCommandLinks(api, links, dataStatus);
                        CommandManager.AddCommandViews(api, configuration, dataStatus);
                        CommandManager.WaitUntilCompleted();
                    }

                    var sessionFiles = WaitForFiles(CommandManager.GetReadyRequestIds());
                    if (IsCancelled)
                    {
                        Log.Info("MetadataUploader. The service is switched off; the session resumes when it is switched on.");
                        return;
                    }

                    if (sessionFiles == null)
                    {
                        statusWriter.Timeout(data);
                        return;
                    }

                    foreach (var item in data.Where(item => item.state == DataStatus.Created))
                    {
                        item.state = DataStatus.Completed;
                    }

                    SaveDataStatus(dataStatus, statusWriter);
                    statusWriter.CompleteWithFiles(data, sessionFiles);
                    EndSession(data);
                    Log.Info("MetadataUploader. The session is completed.");
                }
                catch (Exception e)
                {
                    Log.Error(e, "MetadataUploader. The session failed.");
                    statusWriter.Fail(e.Message, data);
                }
            }
        }

        /// <summary>
        /// Sources named as link targets are catalogs; the others take the kind of the session's BOM
        /// type.
        /// </summary>
        private static DataType GetDataType(string name, UploadConfiguration configuration, UploaderLink links)
        {
            if (links.linkPairs.Values.Any(targets => targets?.Contains(name) == true))
            {
                return DataType.Catalog;
            }

            switch (configuration.bomType)
            {
                case "PartCatalog":
                case "ItemToCatalog":
                    return DataType.Catalog;
                case "CustomObject":
                case "MultiLevelCustomObject":
                    return DataType.Project;
                default:
                    return DataType.BOM;
            }
        }

        private static string GetSessionFolder(string sourceName)
        {
            return string.IsNullOrEmpty(sourceName) ? null : new FileInfo(sourceName).Directory?.Parent?.Parent?.FullName;
        }

        private static string GetBackupPath(string sourceName)
        {
            var sessionFolder = GetSessionFolder(sourceName);
            return sessionFolder == null ? string.Empty : Path.Combine(sessionFolder, BackupFolderName, Path.GetFileName(sourceName));
        }

        private static UploadFile[] ReadBackup(string sourceName)
        {
            var backupPath = GetBackupPath(sourceName);
            return (File.Exists(backupPath) ? JSONSerializaer.Deserialize<UploaderBackup>(File.ReadAllText(backupPath))?.files?.ToArray() : null)
                ?? new UploadFile[0];
        }

        private static void WriteBackup(UploadConfiguration configuration, Dictionary<string, UploadFile[]> uploadFiles, UploaderLink links)
        {
            foreach (var session in uploadFiles.GroupBy(source => GetSessionFolder(source.Key)).Where(session => session.Key != null))
            {
                var backupFolder = Directory.CreateDirectory(Path.Combine(session.Key, BackupFolderName)).FullName;
                File.WriteAllText(Path.Combine(backupFolder, ConfigurationFileName), JSONSerializaer.Serialize(configuration).Base64Encode());
                File.WriteAllText(Path.Combine(backupFolder, LinkFileName), JSONSerializaer.Serialize(links));
                foreach (var source in session.Where(source => source.Value?.Length > 0))
                {
                    File.WriteAllText(GetBackupPath(source.Key), JSONSerializaer.Serialize(new UploaderBackup { files = source.Value.ToList() }));
                }
            }
        }

        /// <summary>
        /// The configuration and link pairs go once no backup of files is left; the locker goes in any
        /// case.
        /// </summary>
        private static void EndSession(IEnumerable<UploadDataInfo> data)
        {
            foreach (var sessionFolder in data.Where(item => item.type != DataType.View).Select(item => GetSessionFolder(item.name)).Where(folder => folder != null).Distinct())
            {
                var backupFolder = Path.Combine(sessionFolder, BackupFolderName);
                var sessionFiles = new[] { ConfigurationFileName, LinkFileName };
                if (!Directory.Exists(backupFolder) || Directory.GetFiles(backupFolder).All(file => sessionFiles.Contains(Path.GetFileName(file))))
                {
                    foreach (var file in sessionFiles)
                    {
                        File.Delete(Path.Combine(backupFolder, file));
                    }
                }

                File.Delete(Path.Combine(sessionFolder, LockerFileName));
            }
        }

        /// <summary>
        /// Waits until the files of the given requests are processed by the worker; null when that
        /// takes too long.
        /// </summary>
        private static List<Db.UploadFile> WaitForFiles(List<string> requestIds)
        {
            var deadline = DateTime.Now + FilesTimeout;
            while (true)
            {
                var files = DBManager.GetUploadFiles().Where(file => requestIds.Contains(file.RequestId)).ToList();
                if (files.All(file => file.IsProcessed) || IsCancelled)
                {
                    return files;
                }

                if (DateTime.Now > deadline)
                {
                    return null;
                }

                Thread.Sleep(1000);
            }
        }

        private static void SaveDataStatus(UploadDataStatus dataStatus, SessionStatusWriter statusWriter)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(PathToDataStatus));
                File.WriteAllText(PathToDataStatus, JSONSerializaer.Serialize(dataStatus));
            }
            catch (Exception e)
            {
                Log.Error(e, "MetadataUploader.SaveDataStatus(). The data status cannot be written.");
            }

            statusWriter.Update(dataStatus.data);
        }

        /// <summary>
        /// Import events arrive by push when the service's registry key names the pusher app key,
        /// channel and event; otherwise the commands read the transaction status.
        /// </summary>
        private static void InitPusherService()
        {
            try
            {
                using (var hklm64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var key = hklm64.OpenSubKey(@"SOFTWARE\SelsaRix\SelsaRixWindowsService"))
                {
                    var appKey = key?.GetValue("Pusher_AppKey") as string;
                    if (!string.IsNullOrEmpty(appKey))
                    {
                        CommandManager.InitPusherService(appKey, key.GetValue("Pusher_Channel") as string, key.GetValue("Pusher_Event") as string);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warn("MetadataUploader.InitPusherService(). Pusher settings cannot be read: '{0}'", e.Message);
            }
        }
    }
}
