/*
 * Owns the application's file-based database and moves takes, videos and lessons into it. The
 * constructor builds a DatabaseManager and a TelnoRenDB from the application paths and points the
 * static EntityBaseClass.BaseDir at the database directory. InitAsync must then run once: it
 * checks the existing file's integrity, marks surplus old startup backups for deletion, makes a
 * new backup, initializes the database and imports any .take files waiting in the auto-import
 * directory. Each import builds a fresh TakeImporter to read the source into a Take, then writes
 * the result through Database.Repository.
 */
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.ObvaNex.Dto;
using MelraLin.WPF.Dialogs;
using MotionCatalyst.Logging;
using TelnoRen.Model.DatabaseTools;
using TelnoRen.Model.Interfaces.Entities.Wrappers;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.Persistence.FileStorage;
using TelnoRen.Model.Interfaces.Settings;
using TelnoRen.Model.Persistence.DB.NativeSQL;
using TelnoRen.Model.Persistence.Export;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Logging = MotionCatalyst.Logging;

namespace TelnoRen.Model.Persistence.DB;

public sealed class PersistenceModel : IDisposable
{
    private readonly ITakeDataFilesService _takeDataFilesService;
    private readonly IFileStorageService _fileStorageService;
    private readonly Installation.Info.IApplicationPaths _applicationPaths;
    private readonly IFileDeleteHelper _fileDeleteHelper;
    /// <summary>
    /// Set only at the very end of InitAsync, so a failed start (corrupt file, failing auto-import
    /// setup) leaves it false.
    /// </summary>
    private bool _initialized;
    private bool _isDisposed;
    private readonly IUsersFlagsModel _usersFlagsModel;
    private readonly INotificationSettingsModel _notificationSettingsModel;

    public PersistenceModel(IFileDeleteHelper fileDeleteHelper, Installation.Info.IApplicationPaths applicationPaths, ITakeDataFilesService takeDataFilesService, IFileStorageService fileStorageService, IUsersFlagsModel usersFlagsModel, INotificationSettingsModel notificationSettingsModel)
    {
        _takeDataFilesService = takeDataFilesService ?? throw new ArgumentNullException(nameof(takeDataFilesService));
        _fileStorageService = fileStorageService ?? throw new ArgumentNullException(nameof(fileStorageService));
        _fileDeleteHelper = fileDeleteHelper ?? throw new ArgumentNullException(nameof(fileDeleteHelper));
        _applicationPaths = applicationPaths ?? throw new ArgumentNullException(nameof(applicationPaths));
        _usersFlagsModel = usersFlagsModel ?? throw new ArgumentNullException(nameof(usersFlagsModel));
        _notificationSettingsModel = notificationSettingsModel ?? throw new ArgumentNullException(nameof(notificationSettingsModel));

        // Must exist before Database, because CreateFileDB receives it.
        DatabaseManager = new DatabaseManager(applicationPaths, true);
        Database = TelnoRenDB.CreateFileDB(applicationPaths, fileDeleteHelper, DatabaseManager);

        // BaseDir is assigned through the type name, so it is shared by every entity; the last
        // PersistenceModel constructed decides its value.
        EntityBaseClass.BaseDir = _applicationPaths.DatabaseDir;
    }

    public TelnoRenDB Database { get; }

    public DatabaseManager DatabaseManager { get; }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            // The finally sets the flag even if Database.Dispose throws, so a second Dispose call
            // never retries it.
            Database.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public async Task<Take> ImportJCVideoToDatabaseAsync(IStudentInfo student, Export.JC.JCVideo video, SportEnum sportId, Action<double> progressCallback)
    {
        ArgumentNullException.ThrowIfNull(student);
        ArgumentNullException.ThrowIfNull(video);
        ArgumentNullException.ThrowIfNull(progressCallback);

        Logging.Log.Model.Info("Importing from JC video file");

        TakeImporter importer = new TakeImporter(_fileDeleteHelper, _takeDataFilesService, _fileStorageService);
        // The importer is local to this call, so the subscription ends with it.
        importer.ImportProgressChanged += progressCallback;
        Take? take = await importer.ImportJCVideoAsync(video, student, Database.Repository, sportId).ConfigureAwait(false);

        // When the importer yields null, nothing is saved and null goes back to the caller.
        if (take != null)
        {
            await Database.Repository.DoAsync(db =>
            {
                db.SaveVideoToDatabase(student.id, take);
            }).ConfigureAwait(false);
        }

        return take;
    }

    public void ImportLessonToDatabaseFromRecordingDto(int instructorId, RecordingDto recordingDto, System.IO.FileInfo video, System.IO.FileInfo thumbnail)
    {
        // Passes default(DateTime), i.e. DateTime.MinValue, as the creation date.
        ImportLessonToDatabaseFromRecordingDto(instructorId, recordingDto, video, thumbnail, default);
    }

    public void ImportLessonToDatabaseFromRecordingDto(int instructorId, RecordingDto recordingDto, System.IO.FileInfo video, System.IO.FileInfo thumbnail, DateTime creationDate)
    {
        ArgumentNullException.ThrowIfNull(recordingDto);
        ArgumentNullException.ThrowIfNull(video);
        ArgumentNullException.ThrowIfNull(thumbnail);

        // The lesson stores the full paths of the video and thumbnail files.
        Lesson lesson = new Lesson(recordingDto.Title, video.FullName, thumbnail.FullName, creationDate);
        lesson.Comment = recordingDto.Comment;
        lesson.OnlineID = recordingDto.Id;

        Database.Repository.Do(ctx =>
        {
            // The delegate's return value is not used by this method.
            return ctx.AddLessonToInstructor(instructorId, lesson);
        });
    }

    /// <summary>
    /// Tries to find an existing take in the database matching the take file at the given path.
    /// </summary>
    public Take? TryGetTakeByFilePath(string filePath)
    {
        // Every failure, from loading the file to querying the database, is logged and turned into
        // null, so callers cannot tell "not found" from "failed".
        try
        {
            FileInfo fi = new FileInfo(filePath);

            if (!fi.Exists)
            {
                return null;
            }

            TakeImporter importer = new TakeImporter(_fileDeleteHelper, _takeDataFilesService, _fileStorageService);
            ITakeWithData twd = importer.Load(fi);
            DateTime takeDate = twd.Entity.Date;
            // Null when the take has no video entries; it is still passed to the lookup.
            string? videoName = twd.Entity.Data.Video.FirstOrDefault()?.Name;
            Take? foundTake = null;
            // The delegate writes into the captured foundTake, which is returned after Do
            // completes.
            Database.Repository.Do(db =>
            {
                foundTake = db.TryFindTakeByDateAndVideoName(takeDate, videoName);
                // The student is read inside the delegate only for the debug log.
                Student? student = foundTake?.Session?.Student;
                Logging.Log.Model.Debug($"Retrieved take with date {takeDate} and video name {videoName} for student {student?.FullName}");
            });

            return foundTake;
        }
        catch (Exception ex)
        {
            Logging.Log.Model.Error($"Error getting the take by its file path: {ex.Message}");
            return null;
        }
    }

    public Take ImportTakeToDatabase(int instructorId, System.IO.FileInfo filepath)
    {
        ArgumentNullException.ThrowIfNull(filepath);
        Logging.Log.Model.Info($"Importing take from file {filepath.FullName}");

        try
        {
            TakeImporter importer = new TakeImporter(_fileDeleteHelper, _takeDataFilesService, _fileStorageService);
            Take? take = importer.Import(filepath);
            if (take == null)
            {
                // Returns null despite the non-nullable signature; DoAutoImportOfTakes checks for
                // this.
                return null!;
            }

            RegisterHighlightFeatureForTake(take);

            return Database.Repository.Do(db =>
            {
                // MaxUsers.Value is passed as the limit when a missing student and session are
                // created for the take.
                return db.AddNewTakeAndCreateStudentAndSessionIfNotFound(instructorId, take, _usersFlagsModel.MaxUsers.Value, filepath);
            });
        }
        catch (Exception ex)
        {
            // Uses the last exception returned by GetInnerExceptions(5). A DatabaseWorkerException
            // there is rewrapped as TakeImportException with its message and the file path.
            // Anything else is rethrown by the bare throw, which keeps the original stack trace.
            Exception cause = ex.GetInnerExceptions(5).Last();
            if (cause is DatabaseWorkerException)
            {
                throw new TakeImportException(cause.Message, filepath.ToString());
            }
            else
            {
                throw;
            }
        }
    }

    private void RegisterHighlightFeatureForTake(Take take)
    {
        // Only highlight reels register a feature.
        if (take.TakeType != TakeTypeEnum.HighlightReel)
        {
            return;
        }

        // If Session or Student is null, concatenating a null name yields the label "DLC: " with
        // nothing after it.
        _notificationSettingsModel.AddHighlightFeatureIfNotExists("Explorer", "DLC: " + take.Session?.Student?.FullName);
    }

    public async Task<Take> ImportV1VideoToDatabaseAsync(IStudentInfo student, Export.V1.V1Video video, SportEnum sportId, Action<double> progressCallback)
    {
        ArgumentNullException.ThrowIfNull(student);
        ArgumentNullException.ThrowIfNull(video);
        ArgumentNullException.ThrowIfNull(progressCallback);

        Logging.Log.Model.Info("Importing from v1 video file");

        TakeImporter importer = new TakeImporter(_fileDeleteHelper, _takeDataFilesService, _fileStorageService);
        importer.ImportProgressChanged += progressCallback;
        // Unlike the JC import, this importer is not handed the repository.
        Take? take = await importer.ImportV1VideoAsync(video, student, sportId).ConfigureAwait(false);

        if (take != null)
        {
            // Whatever sportId the caller passed, the saved take gets BaseballBiomechanics.
            take.SportID = SportEnum.BaseballBiomechanics;

            await Database.Repository.DoAsync(db =>
            {
                db.SaveVideoToDatabase(student.id, take);
            }).ConfigureAwait(false);
        }

        return take;
    }

    public async Task<Take> ImportVideoToDatabaseAsync(IStudentInfo student, string videoFilePath, SportEnum sportId, Action<double> progressCallback)
    {
        ArgumentNullException.ThrowIfNull(student);
        ArgumentNullException.ThrowIfNull(videoFilePath);
        ArgumentNullException.ThrowIfNull(progressCallback);

        Logging.Log.Model.Info($"Importing video from file " + videoFilePath);

        TakeImporter importer = new TakeImporter(_fileDeleteHelper, _takeDataFilesService, _fileStorageService);
        importer.ImportProgressChanged += progressCallback;
        // Plain video files always become Play takes; the fourth argument is default and the last
        // is an empty string.
        Take? take = await importer.ImportVideoClipAsTakeAsync(videoFilePath, TakeTypeEnum.Play, student, default, sportId, "").ConfigureAwait(false);

        if (take != null)
        {
            await Database.Repository.DoAsync(db =>
            {
                db.SaveVideoToDatabase(student.id, take);
            }).ConfigureAwait(false);
        }

        return take;
    }

    public async Task InitAsync()
    {
        if (_initialized)
        {
            // A second call throws even if the first completed successfully.
            throw new InvalidOperationException("PersistenceModel already initialized");
        }

        // On a first run with no database file, integrity check and backup are skipped and
        // Database.InitAsync runs directly.
        if (File.Exists(_applicationPaths.DatabaseFile.FullName))
        {
            if (!IntegrityCheckHelper.DoIntegrityCheck(_applicationPaths.DatabaseFile.FullName, "startup"))
            {
                Logging.Log.Model.Error("Database file is corrupt");
                // Throwing here happens before the backup, so a corrupt file is never copied into
                // the backup directory.
                throw new SCDatabaseCorruptException("Database file is corrupt");
            }
            else
            {
                Logging.Log.Model.Debug("Integrity check OK.");
            }

            // Runs before Database.InitAsync, so the copy holds the file as it was before this
            // session touched it.
            BackupDatabaseFile(_applicationPaths.DatabaseFile.FullName);
        }

        // There is no ConfigureAwait(false) here, so the continuation resumes on the caller's
        // context, where DoAutoImportOfTakes may show error dialogs.
        await Database.InitAsync();

        DoAutoImportOfTakes();
        _initialized = true;
    }

    private void BackupDatabaseFile(string sourceFilepath)
    {
        ArgumentNullException.ThrowIfNull(sourceFilepath);

        try
        {
            // Cleanup and backup sit in separate try blocks, so a failed cleanup still lets the
            // backup run.
            DirectoryInfo backupDir = _applicationPaths.DatabaseBackupDir;

            if (!Directory.Exists(backupDir.FullName))
            {
                backupDir.Create();
            }

            // Cleanup old backups first.
            FileInfo[] oldBackups = backupDir.GetFiles("*startup*backup.s3db");
            // Pruning happens before the new backup. For example, 12 matching files leave 2 to
            // mark, so 10 remain and the new backup makes 11.
            DeleteOldestBackupFiles(oldBackups, 10);
        }
        catch (Exception ex)
        {
            Logging.Log.Model.Error(ex, "Unable to delete old backup files");
        }

        try
        {
            if (File.Exists(sourceFilepath))
            {
                // The glob above counts only names containing "startup" and ending in
                // "backup.s3db", so other backups are never pruned.
                DatabaseManager.BackupDatabase(TelnoRenDB.GetDataSourceStr(sourceFilepath), sourceFilepath, "startup");
            }
        }
        catch (Exception ex)
        {
            Logging.Log.Model.Error(ex, "Failed");
        }
    }

    /// <summary>
    /// Orders backup files by creation time, ascending, so the oldest sorts first.
    /// </summary>
    internal readonly struct SortableFileDate : IComparable<SortableFileDate>
    {
        public readonly FileInfo Info;
        private readonly DateTime _creationTime;

        public SortableFileDate(FileInfo info)
        {
            this.Info = info;
            // The creation time is captured once, so sorting does not re-read the file system.
            _creationTime = info.CreationTime;
        }

        public int CompareTo(SortableFileDate other)
        {
            return DateTime.Compare(_creationTime, other._creationTime);
        }
    }

    private void DeleteOldestBackupFiles(FileInfo[] filepaths, int maxBackupFileCount)
    {
        ArgumentNullException.ThrowIfNull(filepaths);

        // With maxBackupFileCount 10, ten files return here and thirteen go on to mark the three
        // oldest.
        if (filepaths.Length <= maxBackupFileCount)
        {
            return;
        }

        int filecountToDelete = filepaths.Length - maxBackupFileCount;
        if (filecountToDelete <= 0)
        {
            return;
        }

        try
        {
            List<SortableFileDate> sorted = filepaths.Select(s => new SortableFileDate(s)).ToList();
            // List.Sort is not stable, so files with equal creation times may be picked in any
            // order.
            sorted.Sort();

            for (int i = 0; i < filecountToDelete; i++)
            {
                string info = sorted[i].Info.FullName;
                Logging.Log.Model.Debug("Deleting backup file: " + info);

                try
                {
                    // A failure on one file is logged as a warning and the loop moves on to the
                    // next.
                    _fileDeleteHelper.MarkFileForDeletion(sorted[i].Info);
                }
                catch (Exception ex)
                {
                    Logging.Log.Model.Warn($"Error deleting backup file {info}: {ex}");
                }
            }
        }
        catch (Exception ex)
        {
            Logging.Log.Model.Error(ex, "Could not delete oldest backup file");
        }
    }

    private void DoAutoImportOfTakes()
    {
        // This call sits outside any try, so an error from GetFiles propagates out of InitAsync.
        FileInfo[] autoImportedFiles = _applicationPaths.AutoImportDir.GetFiles("*.take");

        // One default instructor owns every auto-imported take; it is read once, before the loop.
        Instructor defaultInstructor = Database.Repository.DoReadOnly(db => db.GetDefaultInstructor());

        foreach (FileInfo file in autoImportedFiles)
        {
            try
            {
                Take? imported = ImportTakeToDatabase(defaultInstructor.id, file);

                if (imported != null)
                {
                    // Only imported files are marked for deletion; a null result leaves the file
                    // in place, so it is seen again on the next InitAsync.
                    _fileDeleteHelper.MarkFileForDeletion(file);
                }
                else
                {
                    Logging.Log.Model.Error($"No take could be imported from file {file.FullName}");
                }
            }
            catch (Exception ex)
            {
                Logging.Log.Model.Error(ex, "Failed");
                // Each failing file shows its own dialog, and the loop continues with the
                // remaining files.
                MessageDialog.Current.ShowErrorDialog("Import failed", ex.Message);
            }
        }
    }
}
