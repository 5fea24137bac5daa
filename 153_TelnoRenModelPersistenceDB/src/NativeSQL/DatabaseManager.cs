/*
 * Checks a database file's schema version against the version this build expects. An older file is
 * backed up and then migrated, and a newer file is rejected. A backup is copied only after the
 * file passes an integrity check, and its name includes a tag, a timestamp and the version. The
 * constructor loads the SQLite native library and creates the MigrationManager. VerifyDatabase
 * reads the version first, then backs up, then migrates.
 */
using System;
using System.IO;
using TelnoRen.Common.Exceptions;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Persistence.DB.Interop;
using TelnoRen.Model.Persistence.DB.Migration;
using TelnoRen.Services.Logging;

namespace TelnoRen.Model.Persistence.DB.NativeSQL
{
    public class DatabaseManager
    {
        public DatabaseManager()
        {
            SQLiteLoader.Initialize();
            MigrationManager = new MigrationManager();
        }

        #region properties

        public MigrationManager MigrationManager { get; private set; }

        #endregion

        /// <summary>
        /// dataSource is the connection string and filepath is the file that gets copied. A missing
        /// file does nothing. A failed integrity check skips the backup without an exception, and
        /// other errors are only logged, so callers cannot tell from this method whether a backup
        /// exists.
        /// </summary>
        public void BackupDatabase(string dataSource, string filepath, string filenameTag)
        {
            if(!new FileInfo(filepath).Exists)
                return;
            
            try
            {
                var versionText = "";
                
                using (var db = new NativeDB())
                {
                    db.Connect(dataSource);
                    var goodIntegrity = IntegrityCheckHelper.DoIntegrityCheck(db, "backup");
                    if (!goodIntegrity)
                        return;

                    // The copy below happens after this using block has disposed the connection.
                    versionText = GetVersionText(db, dataSource);
                }

                var backupPath = GetBackupPath(filepath, versionText, filenameTag);
                
                var backupFileInfo = new FileInfo(backupPath);
                if (!backupFileInfo.Directory.Exists)
                    backupFileInfo.Directory.Create();

                File.Copy(filepath, backupPath, true);

                Log.Model.Info("DatabaseManager.BackupDatabase: Database backup saved to " + backupPath);
            }
            catch (Exception ex)
            {
                Log.Model.Error("Error backing up database file.\n" + ex);
            }
            
        }

        /// <summary>
        /// Returns, for example, "v26", or "unknown version" on any error, so a version problem
        /// never stops the backup.
        /// </summary>
        private string GetVersionText(NativeDB db, string dataSource)
        {
            try
            {
                db.Connect(dataSource);
                var dbVersion = GetDatabaseVersion(db);
                return "v" + dbVersion;
            }
            catch (Exception)
            {
                return "unknown version";
            }
        }

        private string GetBackupPath(string filepath, string versionText, string filenameTag)
        {
            var fileName = Path.GetFileNameWithoutExtension(filepath);
            var backupFolderName = ApplicationPaths.DatabaseBackupFolderPath;
            // For example, "Main.s3db" with the tag "migration" and version "v26" gives "Main
            // migration <yyyy-MM-dd HHmmss> v26 - backup.s3db" in the backup folder.
            var backupFileName = string.Format("{0} {1} {2} {3} - backup.s3db", fileName, filenameTag, DateTime.Now.ToString("yyyy-MM-dd HHmmss"), versionText);
            return Path.Combine(backupFolderName.FullName, backupFileName);
        }

        /// <summary>
        /// If Connect fails, NativeDB only logs the error. GetDataTable then returns null, reading
        /// its rows throws, and the error surfaces as "Failed to retrieve database version."
        /// </summary>
        public void VerifyDatabase(string dataSource, string filepath)
        {
            using (var db = new NativeDB())
            {
                db.Connect(dataSource);
                long dbVersion;
                try
                {
                    dbVersion = GetDatabaseVersion(db);
                }
                catch (Exception e)
                {
                    throw new Exception("Failed to retrieve database version.", e);
                }

                // With equal versions nothing happens. A file at version 25, for example, is
                // backed up with the tag "migration" and then migrated from 25 to 27 on the same
                // open connection.
                const int CURRENT_DATABASE_VERSION = 27;

                if (dbVersion < CURRENT_DATABASE_VERSION)
                {
                    try
                    {
                        BackupDatabase(dataSource, filepath, "migration");
                        MigrationManager.MigrateDatabase(db, (int) dbVersion, CURRENT_DATABASE_VERSION);
                    }
                    catch (MigrationFailedException)
                    {
                        throw;
                    }
                    catch (Exception e)
                    {
                        throw new Exception("Error during backup or migration of database.", e);
                    }
                }
                else if (dbVersion > CURRENT_DATABASE_VERSION)
                {
                    // A newer file version is rejected with both the product version and the file
                    // version in the message.
                    throw new SCDatabaseVersionNotSupportedException(
                        string.Format("This version ({0}) of the software does not support the current database file version ({1}).\r\n\r\nPlease install the latest version of TelnoRen or contact support for help.",
                        ProductInformation.Version,
                        dbVersion), null);
                }
            }
        }

        /// <summary>
        /// Reads the first row of DatabaseInfo and requires its second column to be a boxed long,
        /// which is how System.Data.SQLite returns INTEGER values. An empty table or any other
        /// value type throws.
        /// </summary>
        public long GetDatabaseVersion(NativeDB db)
        {
            var versionTable = db.GetDataTable("SELECT * FROM DatabaseInfo");
            if (versionTable.Rows == null || versionTable.Rows.Count <= 0 )
            {
                throw new Exception("No DatabaseInfo in database");
            }
            var dr = versionTable.Rows[0];
            if ( dr == null )
            {
                throw new Exception("No DatabaseInfo row in database");
            }
            var versionValue = dr[1]; // the versionstring
            if ( versionValue is long == false )
            {
                throw new Exception("Error reading versionstring in DatabaseInfo table" );
            }
            var versionNumber = (long) versionValue;
            return versionNumber;
        }



    }
}
