namespace TelnoRen.Model;

using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DatabaseTools;
using MotionCatalyst.Logging;
using Interfaces;
using Interfaces.Messages.Recordings;
using Interfaces.Persistence.DB;
using Interfaces.State;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using GalaSoft.MvvmLight.Messaging;
using Persistence.DB;

/// <summary>
/// Public API model for loading and importing take (.take) files.
/// </summary>
/// <remarks>
/// <para>
/// <strong>Primary API Methods:</strong>
/// </para>
/// <list type="bullet">
/// <item>
/// <description><see cref="LoadOrImportTakeFileAsync"/> - Async loading or import of a single file</description>
/// </item>
/// <item>
/// <description><see cref="ImportTakeFiles"/> - Batch import with progress tracking</description>
/// </item>
/// <item>
/// <description><see cref="ValidateAllFilesTakeExtension"/> - Extension-based validation (no file I/O)</description>
/// </item>
/// </list>
/// </remarks>
public sealed class TakeLoadModel : ITakeLoadModel
{
    /// <summary>
    /// Collaborators used to build import workers and to record each imported take on the view
    /// stack; all are required and checked once at construction.
    /// </summary>
    private readonly IDbRepository _dbRepository;
    private readonly PersistenceModel _persistenceModel;
    private readonly IActiveStudentService _activeStudentService;
    private readonly ISportActivityModel _sportActivityModel;
    private readonly IStackModel _stackModel;

    public TakeLoadModel(
        IDbRepository dbRepository,
        PersistenceModel persistenceModel,
        IActiveStudentService activeStudentService,
        ISportActivityModel sportActivityModel,
        IStackModel stackModel)
    {
        _dbRepository = dbRepository ?? throw new ArgumentNullException(nameof(dbRepository));
        _persistenceModel = persistenceModel ?? throw new ArgumentNullException(nameof(persistenceModel));
        _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
        _sportActivityModel = sportActivityModel ?? throw new ArgumentNullException(nameof(sportActivityModel));
        _stackModel = stackModel ?? throw new ArgumentNullException(nameof(stackModel));
    }

    /// <summary>
    /// Asynchronously loads an existing take file or imports a new take file from disk.
    /// Checks persistence first and imports the file only if no take exists for that path.
    /// </summary>
    /// <param name="filePath">Absolute path to a .take file on disk.</param>
    /// <param name="actionAfterLoadOrImport">
    /// Callback invoked with the Take and Student entities after a successful load, or after a completed import.
    /// </param>
    /// <returns>
    /// True if the file was successfully loaded or imported; false if the file was invalid or an error occurred.
    /// </returns>
    public async Task<bool> LoadOrImportTakeFileAsync(string filePath, Action<Take, Student> actionAfterLoadOrImport)
    {
        // Every failure path, including exceptions thrown by the import worker, ends in false, so
        // callers never see an exception from this method.
        try
        {
            // Validate file path exists
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                Log.App.Error($"Invalid file path: {filePath}");
                return false;
            }

            // Validate file extension
            if (!ValidateAllFilesTakeExtension(new[] { filePath }))
            {
                Log.App.Error($"File is not a .take file: {filePath}");
                return false;
            }

            // Check persistence before attempting a redundant import
            Take? cachedTake = _persistenceModel.TryGetTakeByFilePath(filePath);
            // A path already in persistence is not imported again: the existing take is pushed
            // onto the stack and the callback gets its student, which may be null when the take
            // has no session.
            if (cachedTake != null)
            {
                _stackModel.Add(cachedTake.id);
                actionAfterLoadOrImport?.Invoke(cachedTake, cachedTake.Session?.Student);
                return true;
            }

            // No student is passed, so a fresh import is not tied to a student. The worker is
            // disposed when this method returns, after the run below has finished.
            using var worker = new DatabaseImportWorker(
                _persistenceModel,
                _dbRepository,
                _activeStudentService.ActiveInstructorId,
                null,
                _sportActivityModel.Sport.Value,
                new[] { filePath }
            );

            // Every completed item is added to the stack, even before progress reaches 100; only
            // the callback waits for completion.
            worker.ItemComplete += (_, _, take, progress) =>
            {
                _stackModel.Add(take.id);

                // Only invoke action callback on 100% completion
                if (!progress.Percent.Equals(100))
                {
                    return;
                }

                // Takes of type REANALYSIS still reach the stack but never trigger the callback.
                if (take.TakeType != TakeTypeEnum.REANALYSIS)
                {
                    actionAfterLoadOrImport?.Invoke(take, take.Session?.Student);
                }
            };

            // The import is run on a thread-pool thread and waited there, so the calling thread
            // stays free while the import runs.
            await Task.Run(() => worker.RunAsync().Wait());

            // Return true only if import succeeded with results
            return worker.NumWorkItems > 0;
        }
        catch (Exception ex)
        {
            // The exception is logged, not rethrown, which keeps the true/false contract of this
            // method.
            Log.App.Error(ex, "Failed to import take file");
            return false;
        }
    }

    /// <summary>
    /// Imports multiple .take files with progress tracking.
    /// Creates an import worker, adds each completed take to the stack model and sends
    /// a <see cref="ProcessImportRecordingsMessage"/> for the worker.
    /// </summary>
    /// <param name="filePaths">Array of absolute paths to .take files. Must not be null or empty.</param>
    /// <param name="student">
    /// Optional student assignment. If null, takes are imported without student assignment.
    /// </param>
    /// <param name="actionAfterLoadOrImport">
    /// Optional callback invoked for each take whose import reached 100% progress.
    /// </param>
    /// <returns>
    /// IDatabaseImportWorker instance used for the batch import.
    /// </returns>
    /// <exception cref="ArgumentException">
    /// Thrown if filePaths is null or empty array.
    /// </exception>
    public IDatabaseImportWorker ImportTakeFiles(string[] filePaths, IStudentInfo? student, Action<Take, Student>? actionAfterLoadOrImport)
    {
        // Unlike ValidateAllFilesTakeExtension, which returns false for empty input, this method
        // throws, because a worker with no files has nothing to import.
        if (filePaths == null || filePaths.Length == 0)
        {
            throw new ArgumentException("File paths cannot be null or empty", nameof(filePaths));
        }

        var worker = new DatabaseImportWorker(
            _persistenceModel,
            _dbRepository,
            _activeStudentService.ActiveInstructorId,
            student,
            _sportActivityModel.Sport.Value,
            filePaths
        );

        // Same rule as the single-file path: every completed take goes onto the stack, and the
        // callback runs only at 100% for takes that are not REANALYSIS.
        worker.ItemComplete += (_, _, take, progress) =>
        {
            _stackModel.Add(take.id);

            // Only invoke action callback on 100% completion
            if (progress.Percent.Equals(100))
            {
                // Skip generated takes
                if (take.TakeType != TakeTypeEnum.REANALYSIS)
                {
                    actionAfterLoadOrImport?.Invoke(take, take.Session?.Student);
                }
            }
        };

        // The worker is not started here. Whoever handles the message is expected to run it and
        // follow its progress.
        Messenger.Default.Send(new ProcessImportRecordingsMessage(worker));
        return worker;
    }

    /// <summary>
    /// Validates that all provided file paths have the .take extension.
    /// </summary>
    /// <param name="filePaths">Array of file paths to validate. Null or empty array returns false.</param>
    /// <returns>
    /// True only if all files have .take extension (case-insensitive check).
    /// Returns false if filePaths is null, empty, or any file has non-.take extension.
    /// </returns>
    /// <remarks>
    /// Only checks the file extension, not the file contents or whether the file exists.
    /// </remarks>
    public bool ValidateAllFilesTakeExtension(string[] filePaths)
    {
        if (filePaths == null || filePaths.Length == 0)
        {
            return false;
        }

        // The extension comes from FileInfo, so "a.TAKE" passes while "a.take.bak" and a path
        // without an extension fail. The file does not need to exist.
        return filePaths
            .Select(fileName => new FileInfo(fileName))
            .All(info => info.Extension.Equals(".take", StringComparison.OrdinalIgnoreCase));
    }
}
