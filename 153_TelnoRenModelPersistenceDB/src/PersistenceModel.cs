/*
 * Owns the application's database. The constructor creates the DatabaseManager and file database
 * objects, and Init is called once to check, back up, open and populate the database. When the
 * file exists, Init runs an integrity check and throws SCDatabaseCorruptException on failure;
 * otherwise it keeps the ten newest older backups and writes a startup backup. Init then
 * initializes the database and imports waiting .take files. The import methods turn files into
 * takes through TakeImporter and save them through the repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Persistence.DB.ExportImport;
using TelnoRen.Model.Persistence.DB.NativeSQL;
using TelnoRen.Services.Logging;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Persistence.DB.Entities;
using TelnoRen.Present.MyDialogs;
using TelnoRen.Common.Exceptions;
using System.IO;

namespace TelnoRen.Model.Persistence.DB
{
    public class PersistenceModel : IDisposable
    {
        private bool _initialized = false;

        public PersistenceModel()
        { 
            DatabaseManager = new DatabaseManager();
            Database = TelnoRenDB.CreateFileDB(DatabaseManager, null, false, false);
        }


        public void Init()
        {
            // Concurrent calls are serialized by the lock, and any call after a successful one
            // throws.
            lock (this)
            {
                if (_initialized)
                {
                    throw new Exception("PersistenceModel already initialized");
                }

                // With no database file yet, the integrity check and backup are skipped and Init
                // goes straight to Database.Init.
                var databaseFile = ApplicationPaths.DatabaseFilepath;
                if (databaseFile.Exists)
                {
                    var check = IntegrityCheckHelper.DoIntegrityCheck(ApplicationPaths.DatabaseFilepath.FullName, "startup");
                    if (!check)
                    {
                        Log.Model.Error("PersistenceModel.Init(): Database file is corrupt");
                        throw new SCDatabaseCorruptException("Database file is corrupt", null);
                    }
                    
                    Log.Model.Debug("PersistenceModel.Init(): Integrity check OK.");
                    
                    // Backup the db file sinfce we just did an integrity check
                    BackupDatabaseFile(ApplicationPaths.DatabaseFilepath.FullName);
                }

                Database.Init();
                DoAutoImportOfTakes();

                // Set only at the end, so if any step above throws, Init can be called again.
                _initialized = true;
                
            }
        }

        private void DoAutoImportOfTakes()
        {
            var takeFiles = ApplicationPaths.AutoImportPath.GetFiles("*.take");
            foreach (var takeFile in takeFiles)
            {
                // A file is deleted only when its import does not throw; a failing file stays in
                // the folder for the next start and is reported in an error dialog. A
                // TakeImportException is caught inside ImportTakeToDatabase and returns null, so
                // such a file is still deleted.
                try
                {
                    ImportTakeToDatabase(TelnoRenDB.DefaultInstructor, takeFile.FullName);
                    takeFile.Delete();
                }
                catch (Exception ex)
                {
                    Log.Model.Error("TelnoRenApplication.DoAutoImportOfTakes failed: " + ex);
                    MessageDialog.ShowErrorDialog("Import failed", ex.Message);
                }
            }
        }

        private void BackupDatabaseFile(string sourceFilepath)
        {
            // purge the old backups
            try
            {
                var backupFolder = ApplicationPaths.DatabaseBackupFolderPath;
                if (!backupFolder.Exists)
                {
                    backupFolder.Create();
                }

                // Trimming runs before the new backup is written, so the newest ten older files
                // are kept and the new backup is added on top of them.
                var backupFiles = backupFolder.GetFiles("*startup*backup.s3db");
                DeleteOldestBackupFiles(backupFiles);

            }
            catch (Exception ex)
            {
                Log.Model.Warn("TelnoRenApplication.BackupDatabaseFile: Unable to delete old backup files " + ex);
            }

            // The purge and the backup use separate try blocks, so a failed purge still lets the
            // backup run, and a failed backup is logged without stopping Init.
            try
            {
                if (File.Exists(sourceFilepath))
                {
                    DatabaseManager.BackupDatabase(TelnoRenDB.GetDataSourceStr(sourceFilepath, false, false, false), sourceFilepath, "startup");

                }
            }
            catch (Exception iex)
            {
                Log.Model.Error("TelnoRenApplication.BackupDatabaseFile(): " + iex);
            }

        }

        private void DeleteOldestBackupFiles(FileInfo[] filepaths, int maxBackupFileCount = 10)
        {
            if (filepaths.Length <= maxBackupFileCount)
            {
                return;
            }

            // This is the surplus over the limit; with 13 files and the default of 10 it is 3, so
            // the three oldest are removed.
            int numBackupFiles = filepaths.Length - maxBackupFileCount;
            if (numBackupFiles <= 0)
            {
                return;
            }

            try
            {

                // transform array to list of SortableFileDate
                List<SortableFileDate> sortedList = filepaths
                    .Select((s) => new SortableFileDate(s))
                    .ToList();

                // Sorting compares the cached creation times in ascending order, so the first
                // entries are the oldest files.
                sortedList.Sort();

                // remove the extra ones
                for (int i = 0; i < numBackupFiles; i++)
                {
                    var filename = sortedList[i].Info.FullName;
                    Log.Model.Debug("PersistenceModel.DeleteOldestBackupFiles: Deleting backup file: " + filename);
                    try
                    {
                        // A failed delete is logged and the loop moves on to the next file.
                        sortedList[i].Info.Delete();
                    }
                    catch (Exception ex)
                    {
                        Log.Model.Warn("PersistenceModel.DeleteOldestBackupFiles: Error deleting backup file " + filename + ": " + ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Model.Warn("PersistenceModel.DeleteOldestBackupFiles: Could not delete oldest backup file.\n" + ex);
            }
        }

        #region SortableFileDate struct

        /// <summary>
        /// Reads CreationTime once at construction, so comparisons during the sort use fixed
        /// values.
        /// </summary>
        internal struct SortableFileDate : IComparable<SortableFileDate>
        {
            public readonly FileInfo Info;
            private readonly DateTime _creationTime; // unfortunately there is no read only access without retrieving it from the fileinfo object

            public SortableFileDate(FileInfo info)
            {
                Info = info;
                _creationTime = info.CreationTime;
            }

            public int CompareTo(SortableFileDate other)
            {
                return DateTime.Compare(_creationTime, other._creationTime);
            }
        }

        #endregion

        public TelnoRenDB Database { get; private set; }
        public DatabaseManager DatabaseManager { get; private set; }

        /// <summary>
        /// Returns null when the importer yields no take; a take it does yield is saved through the
        /// repository, and the repository's result is returned. Only TakeImportException is turned
        /// into null; other exceptions reach the caller.
        /// </summary>
        public ITake ImportTakeToDatabase(IInstructor activeInstructor, string filepath)
        {
            Log.Model.Info("PersistenceModel.ImportTakeToDatabase(): Importing take from file " + filepath);
            try
            {
                var take = TakeImporter.ImportTakeV1(filepath, Database.Repository);

                if (take != null)
                {
                    take = (Take)Database.Repository.SaveTakeToStudentOrDeleteIfAlreadyExists(activeInstructor, take);
                }

                return take;
            }
            catch (TakeImportException te)
            {
                Log.Model.Warn("PersistenceModel.ImportTakeToDatabase: Failed to import take: " + te);
                return null;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// After Dispose both properties are null, so the model cannot be used again.
        /// </summary>
        public void Dispose()
        {
            Database.Dispose();
            Database = null;
            DatabaseManager = null;
        }

        #endregion

        /// <summary>
        /// Unlike the take import, exceptions from TakeImporter are not caught here; a null take is
        /// returned without saving.
        /// </summary>
        public ITake ImportVideoToDatabase(IInstructor activeInstructor, IStudent student, ISession session, string fullName)
        {
            Log.Model.Info("PersistenceModel.ImportVideoToDatabase(): Importing video from file " + fullName);
            var take = (Take)TakeImporter.ImportVideoClipAsTake(fullName, TakeTypeEnum.Video, student, session);

            if (take != null)
            {
                Database.Repository.SaveVideoToDatabase(student, session, take);
            }

            return take;
        }
    }
}
