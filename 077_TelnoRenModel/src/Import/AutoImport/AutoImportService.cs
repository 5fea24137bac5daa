using System.Collections.Concurrent;
using System.Data;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using IFileDeleteHelper = MelraLin.MotionCatalyst.Services.Files.Interfaces.IFileDeleteHelper;
using MelraLin.MotionCatalyst.Services.Files.Interfaces.FileStorage;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Entities.Lessons;
using TelnoRen.Model.Entities.Takes;
using TelnoRen.Model.Interfaces.Export.AutoExport;
using TelnoRen.Model.Interfaces.Import.AutoImport;
using TelnoRen.Model.Persistence.Export;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Import.AutoImport;

/// <summary>
/// Service that monitors a folder for .take files and automatically imports them
/// </summary>
public sealed class AutoImportService : IAutoImportService, IDisposable
{
    /// <summary>
    /// Settings are read on every Start and on every post-import action, so changes to the
    /// auto-import settings take effect at the next restart or the next import.
    /// </summary>
    private readonly ISettingsModel _settingsModel;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IFileDeleteHelper _fileDeleteHelper;
    private readonly ITakeDataFilesService _takeDataFilesService;
    private readonly IFileStorageService _fileStorageService;
    private readonly IAutoExportHistoryService _historyService;

    private FileSystemWatcher? _watcher;
    private CancellationTokenSource? _cts;
    private volatile bool _isDisposed;
    /// <summary>
    /// Counts imports that have been admitted and are waiting on the gate. It is incremented before
    /// the wait and decremented after it, so a waiter that is cancelled or faults still leaves the
    /// count balanced.
    /// </summary>
    private int _importsWaiting;
    /// <summary>
    /// Stop generation. Stop bumps it; Start through StopCore does not. An import compares the
    /// value it was queued with against the current one, so imports queued before a Stop skip
    /// themselves and imports queued before a restart keep running.
    /// </summary>
    private int _stopCount;

    // Ownership for a file path is recorded by value: the stop generation it was queued in and whether
    // its import process is past the Stop check. A file is queued (or re-queued after a stop) only when
    // its path is free or its owner is still waiting, so exactly one import can ever be outstanding per
    // file, and a queued import can never run after a stop.
    private readonly ConcurrentDictionary<string, ImportOwner> _processingFiles = new();

    /// <summary>
    /// Gets how many file imports are queued behind the single-import gate.
    /// </summary>
    internal int ImportsWaiting => Volatile.Read(ref _importsWaiting);

    /// <summary>
    /// Raised when an import begins waiting for the single-import gate (or begins its import when the gate is free).
    /// </summary>
    internal event Action? ImportWaiting;

    /// <summary>
    /// Raised when a queued import is skipped after passing the gate: the service was stopped, another
    /// import took the path over, the file is gone, or it was already imported.
    /// </summary>
    internal event Action<string>? QueuedImportSkipped;

    // Track files that have been successfully imported to avoid re-importing on startup
    private readonly ConcurrentDictionary<string, byte> _importedFiles = new();

    // Track pending import tasks for proper cancellation
    private readonly ConcurrentBag<Task> _activeTasks = new();

    // Lock for start/stop to prevent race conditions
    private readonly Lock _syncLock = new();

    // Single-import gate: limits file imports to one at a time. The open-file ownership above tracks what
    // is actually open; this gate only limits concurrency.
    private readonly SemaphoreSlim _importGate = new(1, 1);

    public AutoImportService(
        ISettingsModel settingsModel,
        IUnitOfWork unitOfWork,
        IFileDeleteHelper fileDeleteHelper,
        ITakeDataFilesService takeDataFilesService,
        IFileStorageService fileStorageService,
        IAutoExportHistoryService historyService)
    {
        _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
        _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
        _fileDeleteHelper = fileDeleteHelper ?? throw new ArgumentNullException(nameof(fileDeleteHelper));
        _takeDataFilesService = takeDataFilesService ?? throw new ArgumentNullException(nameof(takeDataFilesService));
        _fileStorageService = fileStorageService ?? throw new ArgumentNullException(nameof(fileStorageService));
        _historyService = historyService ?? throw new ArgumentNullException(nameof(historyService));
    }

    /// <summary>
    /// Gets whether auto-import is currently enabled and being monitored
    /// </summary>
    public bool IsEnabled => _settingsModel.General.AutoExport.AutoImportEnabled;

    /// <summary>
    /// Event raised when an import operation succeeds
    /// </summary>
    public event Action<string>? ImportSucceeded;

    /// <summary>
    /// Event raised when an import operation fails
    /// </summary>
    public event Action<string, string>? ImportFailed;

    /// <summary>
    /// Restarts from scratch on every call. The watcher and token source are replaced, and imports
    /// queued earlier stay valid because StopCore is called without bumping the generation.
    /// </summary>
    public void Start()
    {
        lock (_syncLock)
        {
            if (_isDisposed)
            {
                return;
            }

            // Stop existing watcher if any, without skipping imports already queued.
            StopCore(skipWaitingImports: false);

            // A fresh token source is created even when auto-import turns out to be disabled.
            // Later manual imports then get a live, uncancelled token instead of None.
            _cts = new CancellationTokenSource();

            var settings = _settingsModel.General.AutoExport;

            if (!settings.AutoImportEnabled)
            {
                Log.Model.Debug("Auto-import is disabled");
                return;
            }

            if (string.IsNullOrWhiteSpace(settings.ImportWatchFolderPath))
            {
                Log.Model.Warn("Auto-import enabled but no watch folder configured");
                return;
            }

            var watchDir = new DirectoryInfo(settings.ImportWatchFolderPath);
            if (!watchDir.Exists)
            {
                Log.Model.Warn($"Auto-import watch folder does not exist: {settings.ImportWatchFolderPath}");
                return;
            }

            try
            {
                // Only Created and Renamed are subscribed. LastWrite in the filter raises Changed
                // events, which nothing handles, so rewrites of an existing file never trigger a
                // re-import.
                _watcher = new FileSystemWatcher(watchDir.FullName, "*.take")
                {
                    NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.CreationTime,
                    IncludeSubdirectories = settings.ImportIncludeSubfolders,
                    EnableRaisingEvents = true
                };

                _watcher.Created += OnFileCreated;
                _watcher.Renamed += OnFileRenamed;
                _watcher.Error += OnWatcherError;

                Log.Model.Info($"Auto-import started watching folder: {watchDir.FullName} (subfolders: {settings.ImportIncludeSubfolders})");

                // Process existing files on startup
                if (settings.ImportExistingFiles)
                {
                    // This runs while _syncLock is held. It only queues tasks; none of them is
                    // awaited here.
                    ProcessExistingFiles(watchDir, settings.ImportIncludeSubfolders);
                }
            }
            catch (Exception ex)
            {
                Log.Model.Error(ex, "Failed to start auto-import watcher");
                // A failure at any step, including the scan of existing files, tears the watcher
                // down again. Imports already queued by a partial scan keep running.
                _watcher?.Dispose();
                _watcher = null;
            }
        }
    }

    public void Stop()
    {
        StopCore(skipWaitingImports: true);
    }

    /// <summary>
    /// Holds _syncLock while waiting up to 5 seconds for active imports. An import that needs the
    /// lock would delay the stop until that timeout.
    /// </summary>
    private void StopCore(bool skipWaitingImports)
    {
        lock (_syncLock)
        {
            if (skipWaitingImports)
            {
                // Bump the generation so any import still queued behind the gate skips itself.
                Interlocked.Increment(ref _stopCount);
            }

            // Pending operations are cancelled only on a real stop; a restart lets queued imports
            // finish.
            if (skipWaitingImports)
            {
                _cts?.Cancel();
            }

            // Dispose the watcher
            if (_watcher != null)
            {
                // Raising events is switched off before the handlers are removed, so no handler
                // runs on a watcher that is half disposed.
                _watcher.EnableRaisingEvents = false;
                _watcher.Created -= OnFileCreated;
                _watcher.Renamed -= OnFileRenamed;
                _watcher.Error -= OnWatcherError;
                _watcher.Dispose();
                _watcher = null;
            }

            // Wait briefly (up to 5 seconds) for active tasks to complete
            var pendingTasks = _activeTasks.Where(t => !t.IsCompleted).ToArray();
            if (pendingTasks.Length > 0)
            {
                // With timeout to avoid blocking shutdown indefinitely
                try
                {
                    // The result is ignored. Tasks that are still running after 5 seconds keep
                    // running; on a real stop they see a cancelled token.
                    Task.WaitAll(pendingTasks, TimeSpan.FromSeconds(5));
                }
                catch (AggregateException ex)
                {
                    Log.Model.Warn(ex, "Some import tasks failed during shutdown");
                }
            }

            // Disposed after the wait. An import still running past the timeout holds a token from
            // this disposed source.
            _cts?.Dispose();
            _cts = null;

            Log.Model.Info("Auto-import watcher stopped");
        }
    }

    /// <summary>
    /// The disposed flag is set only after Stop has returned. A second call while the first is
    /// still stopping may run Stop again.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        Stop();
        _isDisposed = true;
    }

    /// <summary>
    /// Imports existing .take files from a specific folder (one-time operation).
    /// </summary>
    public void ImportExistingFilesFrom(string folderPath, bool includeSubfolders)
    {
        // This path does not need Start and uses the current token, or None if the service has
        // never started. Each file is still limited by the gate and the per-path ownership.
        if (_isDisposed || string.IsNullOrWhiteSpace(folderPath))
        {
            return;
        }

        var watchDir = new DirectoryInfo(folderPath);
        if (!watchDir.Exists)
        {
            Log.Model.Warn($"Import folder does not exist: {folderPath}");
            return;
        }

        ProcessExistingFiles(watchDir, includeSubfolders);
    }

    /// <summary>
    /// Gets the count of .take files in a folder.
    /// </summary>
    public int GetTakeFileCount(string folderPath, bool includeSubfolders)
    {
        if (string.IsNullOrWhiteSpace(folderPath))
        {
            return 0;
        }

        try
        {
            var dir = new DirectoryInfo(folderPath);
            if (!dir.Exists)
            {
                return 0;
            }

            var searchOption = includeSubfolders
                ? SearchOption.AllDirectories
                : SearchOption.TopDirectoryOnly;

            return dir.GetFiles("*.take", searchOption).Length;
        }
        catch (Exception ex)
        {
            Log.Model.Warn(ex, $"Failed to count take files in folder: {folderPath}");
            return 0;
        }
    }

    /// <summary>
    /// Gets the count of .take files in a folder asynchronously.
    /// </summary>
    public Task<int> GetTakeFileCountAsync(string folderPath, bool includeSubfolders, CancellationToken cancellationToken = default)
    {
        return Task.Run(() => GetTakeFileCount(folderPath, includeSubfolders), cancellationToken);
    }

    /// <summary>
    /// Imports existing .take files from a specific folder asynchronously.
    /// </summary>
    public Task ImportExistingFilesFromAsync(string folderPath, bool includeSubfolders, CancellationToken cancellationToken = default)
    {
        return Task.Run(() => ImportExistingFilesFrom(folderPath, includeSubfolders), cancellationToken);
    }

    /// <summary>
    /// All files are captured with the same generation and token. A Stop during or after the scan
    /// makes every queued file skip at the gate.
    /// </summary>
    private void ProcessExistingFiles(DirectoryInfo watchDir, bool includeSubfolders)
    {
        try
        {
            // The token and generation are read before listing the files, so a Stop that happens
            // during the listing still cancels or skips these imports.
            var token = _cts?.Token ?? CancellationToken.None;
            var stopCount = Volatile.Read(ref _stopCount);
            var searchOption = includeSubfolders
                ? SearchOption.AllDirectories
                : SearchOption.TopDirectoryOnly;

            var takeFiles = watchDir.GetFiles("*.take", searchOption);

            foreach (var file in takeFiles)
            {
                // _activeTasks is a bag that only grows. Completed tasks stay in it and are
                // filtered out only when StopCore waits.
                _activeTasks.Add(ProcessFileAsync(file.FullName, stopCount, token));
            }
        }
        catch (Exception ex)
        {
            Log.Model.Warn(ex, "Failed to process existing files in watch folder");
        }
    }

    private void OnFileCreated(object sender, FileSystemEventArgs e)
    {
        var token = _cts?.Token ?? CancellationToken.None;
        // The generation is read when the event fires, not when the delayed task runs, so a Stop
        // during the 500 ms delay still makes this import skip itself.
        _activeTasks.Add(ProcessFileWithDelayAsync(e.FullPath, Volatile.Read(ref _stopCount), token));
    }

    private void OnFileRenamed(object sender, RenamedEventArgs e)
    {
        // Watch for .take file extension
        if (e.FullPath.EndsWith(".take", StringComparison.OrdinalIgnoreCase))
        {
            var token = _cts?.Token ?? CancellationToken.None;
            _activeTasks.Add(ProcessFileWithDelayAsync(e.FullPath, Volatile.Read(ref _stopCount), token));
        }
    }

    private void OnWatcherError(object sender, ErrorEventArgs e)
    {
        Log.Model.Warn(e.GetException(), "FileSystemWatcher error in auto-import");

        // Attempt to restart the watcher
        _ = Task.Run(() =>
        {
            lock (_syncLock)
            {
                if (_isDisposed)
                {
                    return;
                }
                Start();
            }
        });
    }

    private async Task ProcessFileWithDelayAsync(string filePath, int stopCountWhenQueued, CancellationToken ct)
    {
        // Brief delay to ensure file write is complete before checking
        await Task.Delay(500, ct).ConfigureAwait(false);
        await ProcessFileAsync(filePath, stopCountWhenQueued, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Atomically claims <paramref name="waiting"/> for the path unless another import owns it. An owner that
    /// is still waiting and was queued in an older stop generation is reclaimed by the new one.
    /// </summary>
    private bool TryAdmit(string filePath, ImportOwner waiting)
    {
        while (true)
        {
            // Loops because the entry can change between calls. After a failed TryAdd it may have
            // been removed (retry the add), or after a failed TryUpdate it may have been replaced
            // (re-read the owner).
            if (_processingFiles.TryAdd(filePath, waiting))
            {
                return true;
            }

            if (!_processingFiles.TryGetValue(filePath, out var owner))
            {
                continue;
            }

            // The path is refused if its owner is already importing or was queued in the same or a
            // newer generation. Example: the owner has generation 2 and waits, this call has
            // generation 3, so the path is reclaimed; if both have generation 3, the path is
            // refused.
            if (owner.Importing || owner.StopCount >= waiting.StopCount)
            {
                return false;
            }

            // The owner is our previous-generation self still waiting for the gate: reclaim for this
            // generation.
            if (_processingFiles.TryUpdate(filePath, waiting, owner))
            {
                return true;
            }
        }
    }

    private async Task ProcessFileAsync(string filePath, int stopCountWhenQueued, CancellationToken ct = default)
    {
        // These are two distinct instances, compared by reference because the class does not
        // override equality. The finally removes only these exact objects, never an owner created
        // by another run.
        var waiting = new ImportOwner(stopCountWhenQueued, importing: false);
        var importing = new ImportOwner(stopCountWhenQueued, importing: true);

        if (!TryAdmit(filePath, waiting))
        {
            return;
        }

        try
        {
            // Check if file still exists
            if (!File.Exists(filePath))
            {
                Log.Model.Debug($"File no longer exists, skipping: {filePath}");
                return;
            }

            // Skip if already imported
            if (_importedFiles.ContainsKey(filePath))
            {
                Log.Model.Debug($"File already imported, skipping: {filePath}");
                return;
            }

            // Wait for file to be fully written using shared utility
            if (!await WaitForFileReadyAsync(filePath, 30000, ct).ConfigureAwait(false))
            {
                Log.Model.Warn($"Timed out waiting for file to be ready: {filePath}");
                return;
            }

            await ImportFileAsync(filePath, waiting, importing).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            Log.Model.Debug($"Auto-import cancelled for file: {filePath}");
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, $"Failed to process auto-import file: {filePath}");

            var fileName = Path.GetFileName(filePath);
            _historyService.RecordOperation(
                AutoExportOperationType.ImportTake,
                fileName,
                success: false,
                errorDetails: ex.Message);

            ImportFailed?.Invoke(fileName, ex.Message);
        }
        finally
        {
            // Give the path back only if this import still owns it; a late cancelled import carries a
            // stale owner and must not remove the owner that replaced it.
            _processingFiles.TryRemove(KeyValuePair.Create(filePath, waiting));
            _processingFiles.TryRemove(KeyValuePair.Create(filePath, importing));
        }
    }

    /// <summary>
    /// Waits for a file to be ready for reading by attempting to open it with exclusive access.
    /// </summary>
    internal static async Task<bool> WaitForFileReadyAsync(string filePath, int timeoutMs = 30000, CancellationToken ct = default)
    {
        // Uses wall-clock UTC. A jump in the system clock shortens or lengthens the 30 s window.
        var startTime = DateTime.UtcNow;

        while ((DateTime.UtcNow - startTime).TotalMilliseconds < timeoutMs)
        {
            ct.ThrowIfCancellationRequested();

            try
            {
                // FileShare.None succeeds only when no other handle is open, writers included. The
                // handle is closed at once, so another process can reopen the file before the
                // import reads it.
                using (File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    // File is ready
                    return true;
                }
            }
            catch (IOException)
            {
                // File is still being written, wait and retry
                await Task.Delay(100, ct).ConfigureAwait(false);
            }
        }

        return false;
    }

    /// <summary>
    /// Imports a single .take file without checking background state (called from background thread).
    /// </summary>
    private async Task ImportFileAsync(
        string filePath,
        ImportOwner waiting,
        ImportOwner importing)
    {
        var fileInfo = new FileInfo(filePath);
        var fileName = fileInfo.Name;
        try
        {
            // Skip if the service has been disposed
            if (_isDisposed)
            {
                return;
            }

            // Limit actual file imports to one at a time.
            Interlocked.Increment(ref _importsWaiting);
            try
            {
                ImportWaiting?.Invoke();
                // The wait ignores the token, so a cancelled import still queues at the gate and
                // is then rejected by the generation check.
                await _importGate.WaitAsync().ConfigureAwait(false);
            }
            finally
            {
                Interlocked.Decrement(ref _importsWaiting);
            }

            Take? savedTake = null;
            bool skipped;
            try
            {
                // Skip if the service was stopped while this import queued, or if another import run took
                // ownership of the path while it waited (a later scan re-enqueued it, or a stop happened and
                // the service was restarted) - double importing would hold the file open here and fail the
                // other run's archive. Taking importing ownership here doubles as the admission check: once
                // it succeeds, this run has ownership until it finishes. And once it has succeeded the file
                // was already imported; imports must run exactly once per file.
                skipped = _isDisposed
                    || waiting.StopCount != Volatile.Read(ref _stopCount)
                    || !_processingFiles.TryUpdate(filePath, importing, waiting)
                    || !File.Exists(filePath)
                    || _importedFiles.ContainsKey(filePath);

                if (!skipped)
                {
                    // Perform the import (this runs on a background thread via Task.Run)
                    savedTake = await Task.Run(() =>
                    {
                        var importer = TakeImporterFactory.Create(
                            _fileDeleteHelper,
                            _takeDataFilesService,
                            _fileStorageService);

                        // Import the take file
                        var importedTake = importer.Import(fileInfo);
                        if (importedTake == null)
                        {
                            return null;
                        }

                        // Set type to Learning for auto-imported takes
                        importedTake.Type = MelraLin.MotionCatalyst.DomainModel.TakeTypeEnum.Learning;

                        return _unitOfWork.Do(db =>
                        {
                            var instructor = db.GetDefaultInstructor();
                            return db.AddNewTakeAndCreateStudentAndSessionIfNotFound(
                                instructor.Id,
                                importedTake,
                                int.MaxValue,
                                fileInfo);
                        });
                    }).ConfigureAwait(false);
                }
            }
            finally
            {
                // The gate is released before the post-import action, so the move or delete of
                // this file can overlap with the next file's import.
                _importGate.Release();
            }

            if (skipped)
            {
                Log.Model.Debug($"Skipping queued auto-import file: the service was stopped, a later scan took it over, the file is gone, or it was already imported: {filePath}");
                QueuedImportSkipped?.Invoke(filePath);
                return;
            }

            if (savedTake != null)
            {
                // Handle successful import - mark or delete the file
                HandleSuccessfulImport(fileInfo);

                // Record success in history
                _historyService.RecordOperation(
                    AutoExportOperationType.ImportTake,
                    fileName,
                    success: true);

                ImportSucceeded?.Invoke(fileName);
            }
            else
            {
                Log.Model.Warn($"Import returned null for file: {fileName}");
                _historyService.RecordOperation(
                    AutoExportOperationType.ImportTake,
                    fileName,
                    success: false,
                    errorDetails: "Import returned null");

                ImportFailed?.Invoke(fileName, "Import returned null");
            }
        }
        catch (TakeImportException ex)
        {
            Log.Model.Warn(ex, $"Take import error for file: {fileName}");

            // Record failure in history
            _historyService.RecordOperation(
                AutoExportOperationType.ImportTake,
                fileName,
                success: false,
                errorDetails: ex.Message);

            ImportFailed?.Invoke(fileName, ex.Message);
        }
    }

    private void HandleSuccessfulImport(FileInfo fileInfo)
    {
        var action = _settingsModel.General.AutoExport.PostImportAction;

        switch (action)
        {
            case PostImportAction.RememberAndSkip:
                // Add to tracked files so we don't re-import on startup
                _importedFiles.TryAdd(fileInfo.FullName, 0);
                Log.Model.Debug($"Marked file as imported (will skip in future): {fileInfo.FullName}");
                break;

            case PostImportAction.MoveToImportedFolder:
                MoveToImportedFolder(fileInfo);
                break;

            case PostImportAction.Delete:
                DeleteImportedFile(fileInfo);
                break;

            default:
                Log.Model.Warn($"Unknown PostImportAction: {action}, defaulting to move");
                MoveToImportedFolder(fileInfo);
                break;
        }
    }

    private void MoveToImportedFolder(FileInfo fileInfo)
    {
        try
        {
            var importedFolder = Path.Combine(fileInfo.DirectoryName ?? string.Empty, "Imported");
            Directory.CreateDirectory(importedFolder);

            // Uses a unique name, so an earlier file with the same name in Imported is not
            // overwritten.
            var destinationPath = FileNameUtils.GetUniqueFilePath(importedFolder, fileInfo.Name);

            // The destination is inside the watched folder. With subfolders included, the watcher
            // reports this move as a rename that ends in .take, so the destination is tracked as
            // imported before the move and the queued import skips it.
            _importedFiles.TryAdd(destinationPath, 0);
            File.Move(fileInfo.FullName, destinationPath);
            Log.Model.Debug($"Moved imported file to: {destinationPath}");
        }
        catch (Exception ex)
        {
            // Non-fatal: file stays in place
            Log.Model.Warn(ex, $"Could not move imported file, leaving in place: {fileInfo.FullName}");
        }
    }

    private void DeleteImportedFile(FileInfo fileInfo)
    {
        try
        {
            // Only marks the file. It stays on disk until the helper deletes it, so until then a
            // rescan can import it again.
            _fileDeleteHelper.MarkFileForDeletion(fileInfo);
            Log.Model.Debug($"Marked imported file for deletion: {fileInfo.FullName}");
        }
        catch (Exception ex)
        {
            // Non-fatal: file stays in place
            Log.Model.Error(ex, $"Failed to mark file for deletion: {fileInfo.FullName}");
        }
    }

    /// <summary>
    /// The value recorded in <c>_processingFiles</c> per path: the stop generation the path was queued in
    /// and whether its owner's import process is past the Stop check.
    /// </summary>
    private sealed class ImportOwner(int stopCount, bool importing)
    {
        public int StopCount { get; } = stopCount;

        public bool Importing { get; } = importing;
    }
}
