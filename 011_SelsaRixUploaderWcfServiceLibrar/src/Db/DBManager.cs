/*
 * Keeps one lazily created Entity Framework context over a SQLite file named uploader.db, and
 * guards every read, add, remove and save on it with one shared lock. The static constructor
 * points BasePath at a SelsaRix folder under the user's application data. Callers may change
 * BasePath, but only before the first use of Uploader, because the context is built once and then
 * reused. Add and remove only change tracked state; nothing reaches the file until SaveChanges
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite.EF6;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.Remoting.Contexts;
using SelsaRix.InternalLogger;

namespace SelsaRix.UploaderWcfServiceLibrary.Db
{
    public static class DBManager
    {
        private static UploaderDbContext uploaderDb;

        private static object dbLocker = new object();
        public static string BasePath { get; set; }

        public static UploaderDbContext Uploader
        {
            get
            {
                if (uploaderDb == null)
                {
                    try
                    {
                        // With an empty BasePath no folder is created, and Path.Combine yields the
                        // bare relative name uploader.db.
                        if (!string.IsNullOrEmpty(BasePath) )
                        {
                            Directory.CreateDirectory(BasePath);
                        }

                        var path = Path.Combine(BasePath, "uploader.db");
                        var connection = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = path }.ConnectionString);
                        // Passing contextOwnsConnection as true makes disposing the context also
                        // dispose the SQLite connection.
                        uploaderDb = new UploaderDbContext(connection, contextOwnsConnection: true);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, $"DBManager.UploaderContext. Error creating Uploader Db connection");
                        // Rethrowing leaves uploaderDb null, so the next access tries to open the
                        // database again.
                        throw;
                    }
                }

                return uploaderDb;
            }
        }

        static DBManager()
        {
            BasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SelsaRix");
        }

        public static List<UploadFile> GetUploadFiles()
        {
            lock (dbLocker)
            {
                return Uploader.UploadFiles.ToList();
            }
        }

        public static void AddUploadFiles(IEnumerable<UploadFile> uploadFiles)
        {
            lock (dbLocker)
            {
                Uploader.UploadFiles.AddRange(uploadFiles);
            }
        }

        public static void RemoveUploadFiles(IEnumerable<UploadFile> uploadFiles)
        {
            lock (dbLocker)
            {
                Uploader.UploadFiles.RemoveRange(uploadFiles);
            }
        }

        public static void SaveChanges()
        {
            lock (dbLocker)
            {
                Uploader.SaveChanges();
            }
        }
    }
}
