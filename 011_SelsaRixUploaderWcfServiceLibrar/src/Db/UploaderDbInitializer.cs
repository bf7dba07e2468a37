/*
 * Builds and upgrades the uploader database with raw SQL instead of Entity Framework migrations.
 * InitializeDatabase first runs CreateTables, which creates the __Settings name/value table and
 * the UploadFiles table if they are absent and seeds a "version" row on an empty settings table.
 * It then reads the stored version through InitVersion; below 7 it runs Migrate7, which drops both
 * tables and rebuilds them, discarding every stored upload row. Any exception is logged and
 * rethrown. Migrate1 to Migrate6 rebuild older layouts step by step, each writing its own version
 * number after its schema change.
 */
using SelsaRix.InternalLogger;
using SelsaRix.GarmeTia;
using System;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;

namespace SelsaRix.UploaderWcfServiceLibrary.Db
{
    public class UploaderDbInitializer : IDatabaseInitializer<UploaderDbContext>
    {
        private const string SETTING_VERSION = "version";
        /// <summary>
        /// Written as the version row when CreateTables seeds a settings table; InitializeDatabase
        /// compares against the literal 7, so both must change together.
        /// </summary>
        private const string DB_VERSION = "7";   // change it on migrate() 

        public void InitializeDatabase(UploaderDbContext context)
        {
            try
            {
                CreateTables(context);

                // Fresh file: CreateTables has just seeded "7", so nothing else runs. Existing
                // file holding "6": no seed happens, InitVersion returns 6 and Migrate7 rebuilds.
                if (InitVersion(context) < 7)
                {
                    Migrate7(context);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "UploaderInitializer.InitializeDatabase. Error initializing Uploader database");
                // Rethrowing keeps the original stack so the context's first use fails instead of
                // running on a half-built schema.
                throw;
            }
        }

        private void CreateTables(UploaderDbContext context)
        {
            var db = context.Database;
            int rowNumber = -1;
            // ExecuteSqlCommand returns 0 for this CREATE on this provider, whether or not the table
            // was already there, so the CREATE result does not tell a fresh file.
            rowNumber = db.ExecuteSqlCommand($"CREATE TABLE IF NOT EXISTS `__Settings` (`Name` TEXT NOT NULL PRIMARY KEY,`Value` TEXT)");
            // On an existing file that already has a version row, InitVersion returns that number
            // and the old version is left for InitializeDatabase to check.
            if (-1 != rowNumber && InitVersion(context) == 0)
            {
                // The Name column is the primary key, so a second insert of "version" would fail;
                // it is inserted only while InitVersion finds no version row.
                db.ExecuteSqlCommand($"INSERT INTO `__Settings` (`Name`, `Value`) VALUES (@p0, @p1)", SETTING_VERSION, DB_VERSION);
                Log.Info($"UploaderInitializer.CreateTables. __Settings table has been created. Schema version set to {DB_VERSION}");
            }
           
            // Column set mirrors the mapped properties of UploadFile, including the renamed
            // SourceIdsStored and ParentIdsStored; CloudConfiguration holds Base64 JSON.
            rowNumber = db.ExecuteSqlCommand(
                $"CREATE TABLE IF NOT EXISTS `UploadFiles` (\n" +
                $"\t`Id`\tINTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,\n" +
                $"\t`DateAdded`\tTEXT NOT NULL,\n" +
                $"\t`Storage`\tINTEGER NOT NULL,\n" +
                $"\t`Status`\tINTEGER NOT NULL,\n" +
                $"\t`BomDocumentType`\tTEXT NOT NULL,\n" +
                $"\t`BomDocumentId`\tTEXT NOT NULL,\n" +
                $"\t`RequestId`\tTEXT NOT NULL,\n" +
                $"\t`ProjectName`\tTEXT NOT NULL,\n" +
                $"\t`SourceIdsStored`\tTEXT NOT NULL,\n" +
                $"\t`ParentIdsStored`\tTEXT,\n" +
                $"\t`FilePath`\tTEXT NOT NULL,\n" +
                $"\t`FileType`\tTEXT NOT NULL,\n" +
                $"\t`FileDelete`\tINTEGER NOT NULL,\n" +
                $"\t`StorageLink`\tTEXT,\n" +
                $"\t`StorageId`\tTEXT,\n" +
                $"\t`IsProcessed`\tINTEGER NOT NULL,\n" +
                $"\t`CloudConfiguration` TEXT NOT NULL" +
                $"\n);");
            if (-1 != rowNumber)
            {
                Log.Info($"UploaderInitializer.CreateTables. UploadFiles table has been created. Schema version set to {DB_VERSION}");
            }
        }

        /// <summary>
        /// Reads the Value for the "version" name and parses each row as an int; the last parsable
        /// value wins. No row or text such as "abc" yields 0, while "6" yields 6.
        /// </summary>
        private int InitVersion(UploaderDbContext context)
        {
            var query = context.Database.SqlQuery(typeof(string), $"SELECT Value from `__Settings` WHERE Name = @p0", SETTING_VERSION);
            int version = 0;
            foreach(var item in query)
            {
                if(int.TryParse((string)item, out int iVersion))
                {
                    version = iVersion;
                }
            }
            Log.Debug("UploaderInitializer.InitVersion. Schema version is {0}", version);
            return version;
        }

        /// <summary>
        /// Builds the first layout, with the configuration spread over four Configuration_* columns
        /// and a `Delete` flag, then inserts version 1 into __Settings.
        /// </summary>
        private void Migrate1(UploaderDbContext context)
        {
            Log.Debug("UploaderInitializer.Migrate1. Applying migration 1");
            var db = context.Database;
            db.ExecuteSqlCommand(
                $"CREATE TABLE IF NOT EXISTS `UploadFiles` (\n" +
                    $"`Id` INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,\n" +
                    $"`Storage` INTEGER NOT NULL,\n" +
                    $"`BomDocumentId` TEXT NOT NULL,\n" +
                    $"`SourceIdsStored` TEXT NOT NULL,\n" +
                    $"`Status` INTEGER NOT NULL,\n" +
                    $"`Delete` INTEGER NOT NULL,\n" +
                    $"`DateAdded` TEXT NOT NULL,\n" +
                    $"`FilePath` TEXT NOT NULL,\n" +
                    $"`StorageLink` TEXT,\n" +
                    $"`Configuration_SelsaRixUrl` TEXT NOT NULL,\n" +
                    $"`Configuration_SelsaRixLogin` TEXT NOT NULL,\n" +
                    $"`Configuration_SelsaRixPassword` TEXT NOT NULL,\n" +
                    $"`Configuration_StorageToken` TEXT NOT NULL\n" +
                    $")");
            Log.Debug("UploaderInitializer.Migrate1. Table UploadFiles is created");
            db.ExecuteSqlCommand($"INSERT INTO `__Settings` (`Name`, `Value`) VALUES (@p0, @p1)", SETTING_VERSION, 1);
            Log.Debug("UploaderInitializer.Migrate1. Switched to version 1");
        }

        /// <summary>
        /// Each of the Migrate2 to Migrate5 steps adds nullable columns and then updates the
        /// version row, so a failure in the ALTER leaves the older number in place.
        /// </summary>
        private void Migrate2(UploaderDbContext context)
        {
            Log.Debug("UploaderInitializer.Migrate2. Applying migration 2");
            var db = context.Database;
            db.ExecuteSqlCommand($"ALTER TABLE `UploadFiles` ADD COLUMN `ProjectName` TEXT");
            Log.Debug("UploaderInitializer.Migrate2. Field ProjectName is added to table UploadFiles");
            db.ExecuteSqlCommand($"UPDATE `__Settings` SET `Value` = @p0 WHERE `Name` = @p1", 2, SETTING_VERSION);
            Log.Debug("UploaderInitializer.Migrate2. Switched to version 2");
        }

        private void Migrate3(UploaderDbContext context)
        {
            Log.Debug("UploaderInitializer.Migrate3. Applying migration3");
            var db = context.Database;
            db.ExecuteSqlCommand($"ALTER TABLE `UploadFiles` ADD COLUMN `RequestId` TEXT");
            Log.Debug("UploaderInitializer.Migrate3. Field RequestId is added to table UploadFiles");
            db.ExecuteSqlCommand($"UPDATE `__Settings` SET `Value` = @p0 WHERE `Name` = @p1", 3, SETTING_VERSION);
            Log.Debug("UploaderInitializer.Migrate3. Switched to version 3");
        }

        /// <summary>
        /// Adds both FileType and BomDocumentType in one step before setting version 4.
        /// </summary>
        private void Migrate4(UploaderDbContext context)
        {
            Log.Debug("UploaderInitializer.Migrate4. Applying migration4");
            var db = context.Database;
            db.ExecuteSqlCommand($"ALTER TABLE `UploadFiles` ADD COLUMN `FileType` TEXT");
            Log.Debug("UploaderInitializer.Migrate4. Field FileType is added to table UploadFiles");
            db.ExecuteSqlCommand($"ALTER TABLE `UploadFiles` ADD COLUMN `BomDocumentType` TEXT");
            Log.Debug("UploaderInitializer.Migrate4. Field FileType is added to table UploadFiles");
            db.ExecuteSqlCommand($"UPDATE `__Settings` SET `Value` = @p0 WHERE `Name` = @p1", 4, SETTING_VERSION);
            Log.Debug("UploaderInitializer.Migrate4. Switched to version 4");
        }

        private void Migrate5(UploaderDbContext context)
        {
            Log.Info("UploaderInitializer.Migrate5. Applying migration6");
            var db = context.Database;
            // Adds the columns that Migrate6 fills; CloudConfiguration starts as NULL for existing
            // rows.
            db.ExecuteSqlCommand($"ALTER TABLE `UploadFiles` ADD COLUMN `ParentIdsStored` TEXT");
            db.ExecuteSqlCommand($"ALTER TABLE `UploadFiles` ADD COLUMN `CloudConfiguration` TEXT");


            // Parameter order is swapped relative to Migrate2, @p0 being the name and @p1 the
            // value, matching the argument order.
            db.ExecuteSqlCommand($"UPDATE `__Settings` SET 'Value' = @p1 WHERE `Name` = @p0", SETTING_VERSION, 5);
            Log.Debug("UploaderInitializer.Migrate5. Switched to version 5");
        }

        /// <summary>
        /// Folds the four Configuration_* columns into a JSON object in CloudConfiguration,
        /// Base64-encodes it, then rebuilds UploadFiles in the new layout by renaming, recreating
        /// and copying rows before setting version 6.
        /// </summary>
        private void Migrate6(UploaderDbContext context)
        {
            Log.Info("UploaderInitializer.Migrate6. Applying migration6");
            var db = context.Database;
            
            // In an interpolated string "{{" produces a single "{"; the later "}}" likewise closes
            // the object. With values u, l, p, t the six passes build
            // {"SelsaRixUrl":"u","SelsaRixLogin":"l","SelsaRixPassword":"p","StorageToken":"t"}.
            db.ExecuteSqlCommand($"UPDATE UploadFiles SET CloudConfiguration = '{{'");
            db.ExecuteSqlCommand($"UPDATE UploadFiles SET CloudConfiguration = CloudConfiguration || '\"SelsaRixUrl\":\"' || Configuration_SelsaRixUrl || '\"'");
            db.ExecuteSqlCommand($"UPDATE UploadFiles SET CloudConfiguration = CloudConfiguration || ',\"SelsaRixLogin\":\"' || Configuration_SelsaRixLogin || '\"'");
            db.ExecuteSqlCommand($"UPDATE UploadFiles SET CloudConfiguration = CloudConfiguration || ',\"SelsaRixPassword\":\"' || Configuration_SelsaRixPassword || '\"'");
            db.ExecuteSqlCommand($"UPDATE UploadFiles SET CloudConfiguration = CloudConfiguration || ',\"StorageToken\":\"' || Configuration_StorageToken || '\"'");
            db.ExecuteSqlCommand($"UPDATE UploadFiles SET CloudConfiguration = CloudConfiguration || '}}'");

            // All JSON strings are read first. Each UPDATE matches on the old text, so rows with
            // identical configurations are encoded together, and a repeated value finds no
            // remaining match.
            var rows = db.SqlQuery<string>("SELECT CloudConfiguration FROM UploadFiles");
            foreach (var row in rows)
            {
                var json = Utils.Base64Encode(row);
                db.ExecuteSqlCommand($"UPDATE UploadFiles SET 'CloudConfiguration' = @p0 WHERE `CloudConfiguration` = @p1",
                    json, row);
            }

            // The old table is renamed so that CreateTables can create a fresh UploadFiles with
            // the current column set; rows are then copied across and the renamed table dropped.
            db.ExecuteSqlCommand($"ALTER TABLE 'UploadFiles' RENAME TO 'UploadFiles_v5'");
            CreateTables(context);

            db.ExecuteSqlCommand($"INSERT INTO \n" +
                $"UploadFiles(RequestId, Storage, BomDocumentId, BomDocumentType, ProjectName, SourceIdsStored, ParentIdsStored, Status, `Delete`, DateAdded, FilePath, FileType, StorageLink, CloudConfiguration)\n" +
                $"SELECT\t\tRequestId, Storage, BomDocumentId, BomDocumentType, ProjectName, SourceIdsStored, ParentIdsStored, Status, `Delete`, DateAdded, FilePath, FileType, StorageLink, CloudConfiguration \n" +
                $"FROM UploadFiles_v5");
            
            db.ExecuteSqlCommand($"DROP TABLE UploadFiles_v5");
            db.ExecuteSqlCommand($"UPDATE `__Settings` SET 'Value' = @p1 WHERE `Name` = @p0", SETTING_VERSION, 6);

            Log.Debug("UploaderInitializer.Migrate6. Switched to version 6");
        }

        /// <summary>
        /// Dropping __Settings is what lets CreateTables find no version row and seed DB_VERSION
        /// again. Without it the old number would stay and this rebuild would repeat on every
        /// start.
        /// </summary>
        private void Migrate7(UploaderDbContext context)
        {
            Log.Info("UploaderInitializer.Migrate6. Applying migration6");
            var db = context.Database;

            db.ExecuteSqlCommand($"DROP TABLE __Settings");
            db.ExecuteSqlCommand($"DROP TABLE UploadFiles");
            // Recreates both tables empty, so no upload rows survive this step.
            CreateTables(context);
        }

    }
}
