/*
 * Brings recorded takes, video clips and online lessons into the local database through a shared
 * unit of work, and prepares that database at startup. InitAsync must run once before use: if the
 * database file exists it is integrity-checked and backed up, old startup backups are trimmed to
 * ten, then the initializer runs and take files waiting in the auto-import folder are imported.
 * The three video import methods each build a fresh clip importer, forward its progress to the
 * caller and save any resulting take under the student's id. Take files go through an importer
 * from TakeImporterFactory and are handed to the database together with the instructor id and the
 * user limit.
 */
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.Contexts;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.Contexts.Persistence;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.MotionCatalyst.DomainModel.Entities.Lessons;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.DomainModel.Entities.Videos;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.MotionCatalyst.Services.Files.Interfaces.FileStorage;
using MelraLin.ObvaNex.Dto;
using Microsoft.EntityFrameworkCore;
using TelnoRen.Installation.Info;
using TelnoRen.Model.DatabaseTools;
using TelnoRen.Model.Entities.Lessons;
using TelnoRen.Model.Entities.Takes;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.Services;
using TelnoRen.Model.Interfaces.Settings;
using TelnoRen.Model.Interfaces.Wrappers;
using TelnoRen.Model.Persistence.Export;
using TelnoRen.Model.Persistence.Export.JC;
using TelnoRen.Model.Persistence.Export.V1;
using TelnoRen.Utilities.Extensions;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MotionCatalyst.Logging;
using SportEnum = MelraLin.DomainModel.Core.SportEnum;

namespace TelnoRen.Model.Persistence.DB;

public sealed class PersistenceModel : IDisposable
{
    /// <summary>
    /// Starts as an empty delegate so it can be invoked without a null check.
    /// </summary>
    public Action<string> Error = _ => { };

    private readonly ITakeDataFilesService _takeDataFilesService;
    private readonly IFileStorageService _fileStorageService;
    private readonly IApplicationPaths _applicationPaths;
    private readonly IFileDeleteHelper _fileDeleteHelper;
    private readonly IDatabaseInitializer _databaseInitializer;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IConnectionStringProvider _connectionStringProvider;
    /// <summary>
    /// Set only after every startup step succeeds, so an InitAsync that throws leaves it false and
    /// can be called again.
    /// </summary>
    private bool _initialized;
    private bool _isDisposed;
    private readonly IUsersFlagsModel _usersFlagsModel;
    private readonly INotificationSettingsModel _notificationSettingsModel;
    private readonly IMessageDialogService _messageDialogService;
    private readonly IVideoProbeService _videoProbeService;
    private readonly IThumbnailService _thumbnailService;

    public PersistenceModel
    (
        IFileDeleteHelper fileDeleteHelper
        , IApplicationPaths applicationPaths
        , ITakeDataFilesService takeDataFilesService
        , IFileStorageService fileStorageService
        , IUsersFlagsModel usersFlagsModel
        , INotificationSettingsModel notificationSettingsModel
        , IDatabaseInitializer databaseInitializer
        , DatabaseManager databaseManager
        , IUnitOfWork unitOfWork
        , IConnectionStringProvider connectionStringProvider
        , IMessageDialogService messageDialogService
        , IVideoProbeService videoProbeService
        , IThumbnailService thumbnailService
    )
    {
        // Every dependency is rejected up front, so the other methods use the fields without
        // checking them.
        ArgumentNullException.ThrowIfNull(takeDataFilesService);
        ArgumentNullException.ThrowIfNull(fileStorageService);
        ArgumentNullException.ThrowIfNull(fileDeleteHelper);
        ArgumentNullException.ThrowIfNull(applicationPaths);
        ArgumentNullException.ThrowIfNull(usersFlagsModel);
        ArgumentNullException.ThrowIfNull(notificationSettingsModel);
        ArgumentNullException.ThrowIfNull(databaseInitializer);
        ArgumentNullException.ThrowIfNull(databaseManager);
        ArgumentNullException.ThrowIfNull(unitOfWork);
        ArgumentNullException.ThrowIfNull(connectionStringProvider);
        ArgumentNullException.ThrowIfNull(messageDialogService);
        ArgumentNullException.ThrowIfNull(videoProbeService);
        ArgumentNullException.ThrowIfNull(thumbnailService);

        _takeDataFilesService = takeDataFilesService;
        _fileStorageService = fileStorageService;
        _fileDeleteHelper = fileDeleteHelper;
        _applicationPaths = applicationPaths;
        _usersFlagsModel = usersFlagsModel;
        _notificationSettingsModel = notificationSettingsModel;
        _databaseInitializer = databaseInitializer;
        DatabaseManager = databaseManager;
        _unitOfWork = unitOfWork;
        _connectionStringProvider = connectionStringProvider;
        _messageDialogService = messageDialogService;
        _videoProbeService = videoProbeService;
        _thumbnailService = thumbnailService;
    }

    public DatabaseManager DatabaseManager { get; }

    public void Dispose()
    {
        if (_isDisposed) { return; }
        _isDisposed = true;
    }

    /// <summary>
    /// The importer is created per call, so subscribing progressCallback to its event cannot leave
    /// the handler attached to later imports. This importer, unlike the V1 one, also receives the
    /// unit of work. A null take means nothing is saved and null is returned.
    /// </summary>
    public async Task<Take?> ImportJCVideoToDatabaseAsync(Student student, JCVideo video, SportEnum sportId, Action<double> progressCallback)
    {
        ArgumentNullException.ThrowIfNull(student);
        ArgumentNullException.ThrowIfNull(video);
        ArgumentNullException.ThrowIfNull(progressCallback);

        Log.Model.Info("Importing from JC video file");
        var clipImporter = new VideoClipImporter(_fileDeleteHelper, _fileStorageService, _videoProbeService, _thumbnailService);
        clipImporter.ImportProgressChanged += progressCallback;
        var take = await clipImporter.ImportJCVideoAsync(video, student, _unitOfWork, sportId).ConfigureAwait(false);
        if (take is not null)
        {
            await _unitOfWork.DoAsync(db =>
            {
                db.SaveVideoToDatabase(student.Id, take);
            });
        }

        return take;
    }

    /// <summary>
    /// Passes default(DateTime), which is DateTime.MinValue, as the lesson's creation date.
    /// </summary>
    public void ImportLessonToDatabaseFromRecordingDto(int instructorId, RecordingDto recordingDto, FileInfo video, FileInfo thumbnail)
        => ImportLessonToDatabaseFromRecordingDto(instructorId, recordingDto, video, thumbnail, default);

    public void ImportLessonToDatabaseFromRecordingDto(
            int instructorId
            , RecordingDto recordingDto
            , FileInfo video
            , FileInfo thumbnail
            , DateTime creationDate
        )
    {
        ArgumentNullException.ThrowIfNull(recordingDto);
        ArgumentNullException.ThrowIfNull(video);
        ArgumentNullException.ThrowIfNull(thumbnail);

        // The lesson keeps the full paths of the video and thumbnail files, and OnlineID ties it
        // back to the recording's id.
        var lesson = new Lesson
        {
            Title = recordingDto.Title,
            VideoFilenameRaw = video.FullName,
            ThumbnailFilenameRaw = thumbnail.FullName,
            CreationDate = creationDate,
            Comment = recordingDto.Comment,
            OnlineID = recordingDto.Id
        };

        _unitOfWork.Do(ctx => ctx.AddLessonToInstructor(instructorId, lesson));
    }

    /// <summary>
    /// Reads the take file without importing it, then looks for an existing take with the same date
    /// whose videos include the file's first video name. Returns null when the file is missing,
    /// that name is null or empty, no take matches, or anything throws, and only the last of these
    /// is logged.
    /// </summary>
    public Take? TryGetTakeByFilePath(string filePath)
    {
        try
        {
            var file = new FileInfo(filePath);
            if (!file.Exists)
            {
                return null;
            }

            var importer = TakeImporterFactory.Create(_fileDeleteHelper, _takeDataFilesService, _fileStorageService);
            var importedData = importer.Load(file);
            var takeDate = importedData.Entity.Date;
            var videoName = importedData.Entity.Data.Videos.FirstOrDefault()?.Name;
            // Only the first video's name is used for matching, so a file whose first video has no
            // name is never matched.
            if (string.IsNullOrEmpty(videoName)) return null;
            
            // Assigned inside the lambda because this Do call is used only for its side effect, so
            // the result has to leave through the captured variable.
            Take? take = null;
            _unitOfWork.Do(db =>
            {
                // Session, Student, Data and Videos are loaded eagerly so the log line below and
                // callers can read the student and videos from the returned take. Example: a file
                // dated at some time T whose first video is named "a" matches the first take dated
                // exactly T that has a video named "a".
                take = db.Takes
                    .Include(t => t.Session)
                    .ThenInclude((SessionStudent s) => s.Student)
                    .Include(t => t.Data)
                    .ThenInclude((HardwareData d) => d.Videos)
                    .FirstOrDefault(t => t.Date == takeDate && t.Data != null && t.Data.Videos.Any(v => v.Name == videoName));
                var student = take?.Session?.Student;
                Log.Model.Debug($"Retrieved take with date {takeDate} and video name {videoName} for student {student?.FullName}");
            });
            return take;

        }
        catch (Exception ex)
        {
            Log.Model.Error($"Error getting the take by its file path: {ex.Message}");
            return null;
        }
    }

    public Take? ImportTakeToDatabase(int instructorId, FileInfo filepath)
    {
        ArgumentException.ThrowIfNullOrEmpty(nameof(filepath));

        Log.Model.Info($"Importing take from file {filepath.FullName}");

        try
        {
            var takeImporter = TakeImporterFactory.Create(_fileDeleteHelper, _takeDataFilesService, _fileStorageService);

            // A null result from Import saves nothing and returns null.
            var take = takeImporter.Import(filepath);

            if (take is null) return null;

            // This runs before the take is added, so the highlight is registered even if the
            // database step then fails.
            RegisterHighlightFeatureForTake(take);

            // MaxUsers is forced with Value, so a null limit throws here, and the catch below
            // rethrows that exception unchanged.
            return _unitOfWork.Do(db => db.AddNewTakeAndCreateStudentAndSessionIfNotFound(
                instructorId
                , take
                , _usersFlagsModel.MaxUsers!.Value
                , filepath
            ));
        }
        catch (Exception ex)
        {
            // Takes the last exception returned by GetInnerExceptions. Only a
            // DatabaseWorkerException there is turned into a TakeImportException carrying its
            // message and the file path. Any other error is rethrown with "throw;" so its original
            // stack trace is kept.
            var innermostException = ex.GetInnerExceptions().Last();
            if (innermostException is not DatabaseWorkerException) throw;
            throw new TakeImportException(innermostException.Message, filepath.ToString());
        }
    }

    private void RegisterHighlightFeatureForTake(Take take)
    {
        // Only DLC takes register a highlight. With no session the conditional access yields null,
        // and concatenating null leaves just the "DLC: " prefix.
        if (take.Type != TakeTypeEnum.DLC) return;

        _notificationSettingsModel.AddHighlightFeatureIfNotExists("Explorer", "DLC: " + take.Session?.Student.FullName);
    }

    public async Task<Take?> ImportV1VideoToDatabaseAsync(Student student, V1Video video, SportEnum sportId, Action<double> progressCallback)
    {
        ArgumentNullException.ThrowIfNull(student);
        ArgumentNullException.ThrowIfNull(video);
        ArgumentNullException.ThrowIfNull(progressCallback);

        Log.Model.Info("Importing from v1 video file");
        var clipImporter = new VideoClipImporter(_fileDeleteHelper, _fileStorageService, _videoProbeService, _thumbnailService);
        clipImporter.ImportProgressChanged += progressCallback;
        // Unlike the JC path, no unit of work is passed to the importer here.
        var take = await clipImporter.ImportV1VideoAsync(video, student, sportId).ConfigureAwait(false);
        if (take is not null)
        {
            take.SportID = SportEnum.Golf;
            await _unitOfWork.DoAsync(db => db.SaveVideoToDatabase(student.Id, take));
        }

        return take;
    }

    public async Task<Take?> ImportVideoToDatabaseAsync(Student student, string videoFilePath, SportEnum sportId, Action<double> progressCallback)
    {
        ArgumentNullException.ThrowIfNull(student);
        ArgumentNullException.ThrowIfNull(videoFilePath);
        ArgumentNullException.ThrowIfNull(progressCallback);

        Log.Model.Info("Importing video from file " + videoFilePath);
        var clipImporter = new VideoClipImporter(_fileDeleteHelper, _fileStorageService, _videoProbeService, _thumbnailService);
        clipImporter.ImportProgressChanged += progressCallback;
        // The clip is imported as a Local take.
        var take = await clipImporter.ImportVideoClipAsTakeAsync(
            videoFilePath
            , TakeTypeEnum.Local
            , student
            , default
            , sportId
        ).ConfigureAwait(false);

        if (take is not null)
        {
            await _unitOfWork.DoAsync(db => db.SaveVideoToDatabase(student.Id, take));
        }
        return take;
    }

    /// <summary>
    /// Steps run in a fixed order: the integrity check comes first so a corrupt file stops startup
    /// before it is backed up, the backup is taken before the initializer runs, and auto-import
    /// runs last because it needs the default instructor from the database. A second call throws.
    /// When no database file exists yet, the check and the backup are both skipped.
    /// </summary>
    public async Task InitAsync()
    {
        if (_initialized)
        {
            throw new InvalidOperationException("PersistenceModel already initialized");
        }

        // Perform database integrity check before anything else
        if (File.Exists(_applicationPaths.DatabaseFile.FullName))
        {
            var isOk = IntegrityCheckHelper.DoIntegrityCheck(_applicationPaths.DatabaseFile.FullName, "startup");

            if (!isOk)
            {
                Log.Model.Error("Database file is corrupt");
                throw new SCDatabaseCorruptException("Database file is corrupt", null);
            }

            Log.Model.Debug("Integrity check OK.");

            BackupDatabaseFile(_applicationPaths.DatabaseFile.FullName);
        }

        // Any exception from the initializer or from auto-import propagates and leaves
        // _initialized false.
        await _databaseInitializer.InitializeAsync();

        DoAutoImportOfTakes();

        _initialized = true;
    }

    /// <summary>
    /// Pruning and backing up sit in separate try blocks, so a failure while pruning does not stop
    /// the new backup. Neither failure is rethrown, so a failed backup never blocks startup.
    /// </summary>
    private void BackupDatabaseFile(string sourceFilepath)
    {
        ArgumentNullException.ThrowIfNull(sourceFilepath);

        try
        {
            var backupDir = _applicationPaths.DatabaseBackupDir;

            if (!Directory.Exists(backupDir.FullName))
            {
                backupDir.Create();
            }

            // Matches only names that contain "startup" and end in "backup.s3db", so backups made
            // under other labels are never pruned here.
            var filepaths = backupDir.GetFiles("*startup*backup.s3db");

            // Pruning happens before the new backup is written, so ten existing backups are kept,
            // not counting the one about to be made.
            DeleteOldestBackupFiles(filepaths, 10);
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, "Unable to delete old backup files");
        }

        try
        {
            if (File.Exists(sourceFilepath))
            {

                DatabaseManager.BackupDatabase(_connectionStringProvider.GetConnectionString(), sourceFilepath, "startup");
            }
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, "Failed");
        }
    }

    /// <summary>
    /// Orders the files by creation time, oldest first, and marks the surplus for deletion.
    /// Example: 13 files with a maximum of 10 gives a deleteCount of 3, so the three oldest files
    /// are marked. Ten files or fewer mark nothing.
    /// </summary>
    private void DeleteOldestBackupFiles(FileInfo[] filepaths, int maxBackupFileCount)
    {
        ArgumentNullException.ThrowIfNull(filepaths);

        // No need to delete any files
        if (filepaths.Length <= maxBackupFileCount) return;

        var deleteCount = filepaths.Length - maxBackupFileCount;

        if (deleteCount <= 0) return;

        try
        {
            var sortedFiles = filepaths.Select(s => new SortableFileDate(s)).ToList();
            sortedFiles.Sort();

            for (var i = 0; i < deleteCount; i++)
            {
                var filepath = sortedFiles[i].Info.FullName;
                Log.Model.Debug("Deleting backup file: " + filepath);

                // Each file has its own try, so one file that cannot be marked does not stop the
                // rest.
                try
                {
                    _fileDeleteHelper.MarkFileForDeletion(sortedFiles[i].Info);
                }
                catch (Exception ex)
                {
                    Log.Model.Warn($"Error deleting backup file {filepath}: {ex}");
                }
            }
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, "Could not delete oldest backup file");
        }
    }

    /// <summary>
    /// Captures CreationTime once, at construction, so the sort compares a fixed value for each
    /// file. List.Sort is not stable, so files with equal creation times can end up in any order.
    /// </summary>
    internal readonly struct SortableFileDate : IComparable<SortableFileDate>
    {
        public readonly FileInfo Info;
        private readonly DateTime _creationTime;

        public SortableFileDate(FileInfo info)
        {
            Info = info;
            _creationTime = info.CreationTime;
        }

        public int CompareTo(SortableFileDate other)
        {
            return _creationTime.CompareTo(other._creationTime);
        }
    }

    /// <summary>
    /// Imports every *.take file in the auto-import folder for the default instructor. A folder
    /// that cannot be listed, including a missing one, since DirectoryNotFoundException is an
    /// IOException, skips the whole step with a warning. Other listing errors propagate out of
    /// InitAsync.
    /// </summary>
    private void DoAutoImportOfTakes()
    {
        var autoImportDir = _applicationPaths.AutoImportDir;

        FileInfo[] fileInfos;
        try
        {
            fileInfos = autoImportDir.GetFiles("*.take");
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Log.Model.Warn(ex, $"Skipped the take auto-import: could not list the folder {autoImportDir.FullName}");
            return;
        }
        // Fetched once, read-only, before the loop, so every file is attached to the same
        // instructor.
        var instructor = _unitOfWork.DoReadOnly(ctx => ctx.GetDefaultInstructor());
        foreach (var filepath in fileInfos)
        {
            try
            {
                ImportTakeToDatabase(instructor.Id, filepath);
                // A file is marked for deletion only after ImportTakeToDatabase returns without
                // throwing. A null result also counts as success, so such a file is marked too.
                // Files whose import throws stay in the folder, so a later auto-import sees them
                // again.
                _fileDeleteHelper.MarkFileForDeletion(filepath);
            }
            catch (Exception ex)
            {
                Log.Model.Error(ex, $"Auto-import failed for file: {filepath.Name}");
            }
        }
    }
}
