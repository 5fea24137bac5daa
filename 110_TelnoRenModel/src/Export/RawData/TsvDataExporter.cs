/*
 * Exports recorded takes as TSV files, plus optional copies of their video files, into a chosen
 * directory. ExportAsync removes duplicate take IDs first. It can send key metrics for all takes
 * into one combined file through ExportSingleKeyMetricsFileAsync, and it starts ExportTakeAsync
 * for each take to cover the remaining data types, then awaits all of these together. Each path
 * either registers a job with the please-wait model, which gets the progress object and a linked
 * cancellation source, or runs the handler directly and disposes that source itself. For each
 * take, a read-only unit-of-work call loads the take and builds a TakeAnalysis, and
 * CreateWriteTasks then starts one writer task per requested flag, reporting progress as each one
 * finishes. Finished please-wait jobs are collected so that Clear can remove them from the model
 * later.
 */
using System.Collections.Concurrent;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;
using MelraLin.MotionCatalyst.DomainModel.Export.RawData;
using MelraLin.MotionCatalyst.Services.Files.FileStorage;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.Entities.Takes;
using TelnoRen.Model.Export.RawData.FileWriters;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.KeyMetrics;
using TelnoRen.Model.Interfaces.Entities.Extensions;
using TelnoRen.Model.Interfaces.Export.RawData;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Wrappers;
using TelnoRen.Model.Wrappers;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Processes;

namespace TelnoRen.Model.Export.RawData;

public sealed class TsvDataExporter : ITsvDataExporter
{
    public const TsvExportVersionEnum CurrentVersion = TsvExportVersionEnum.V1;

    private readonly IKeyMetricsFlagsModel _keyMetricsFlagsModel;


    private readonly ISchedulers _schedulers;
    private readonly ISettingsModel _settingsModel;
    private readonly IPleaseWaitModel _pleaseWaitModel;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ITakeDataFilesService _takeDataFiles;
    private readonly IAnalysisFactory _analysisFactory;
    private readonly IMetricRegistryModel _metricRegistryModel;
    private readonly IMetricProviderFactory _metricProviderFactory;
    /// <summary>
    /// Concurrent collection because the per-take and combined exports run at the same time, and
    /// each adds its own job once that job finishes.
    /// </summary>
    private readonly ConcurrentBag<IPleaseWaitJob> _pleaseWaitJobs = [];
    /// <summary>
    /// Holds the golf and baseball key-metrics flag values read once in the constructor, so later
    /// changes to those flags are not seen by this instance. An activity missing from the map
    /// counts as enabled; only an explicit false excludes it.
    /// </summary>
    private readonly Dictionary<ActivityEnum, bool> _whitelistedKeyMetricsList = new();

    public TsvDataExporter(
        IKeyMetricsFlagsModel keyMetricsFlagsModel,
        ISettingsModel settingsModel,
        ITakeDataFilesService takeDataFiles,
        IUnitOfWork unitOfWork,
        IPleaseWaitModel pleaseWaitModel,
        ISchedulers schedulers,
        IAnalysisFactory analysisFactory,
        IMetricRegistryModel metricRegistryModel,
        IMetricProviderFactory metricProviderFactory)
    {
        // Every dependency is required, and a null argument throws ArgumentNullException before
        // any field is used.
        _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));
        _keyMetricsFlagsModel =
            keyMetricsFlagsModel ?? throw new ArgumentNullException(nameof(keyMetricsFlagsModel));
        _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
        _takeDataFiles = takeDataFiles ?? throw new ArgumentNullException(nameof(takeDataFiles));
        _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
        _pleaseWaitModel = pleaseWaitModel ?? throw new ArgumentNullException(nameof(pleaseWaitModel));
        _analysisFactory = analysisFactory ?? throw new ArgumentNullException(nameof(analysisFactory));
        _metricRegistryModel = metricRegistryModel ?? throw new ArgumentNullException(nameof(metricRegistryModel));
        _metricProviderFactory =
            metricProviderFactory ?? throw new ArgumentNullException(nameof(metricProviderFactory));
        _whitelistedKeyMetricsList.Add(ActivityEnum.Golf, _keyMetricsFlagsModel.KeyMetricsGolf.Value);
        _whitelistedKeyMetricsList.Add(ActivityEnum.Baseball, _keyMetricsFlagsModel.KeyMetricsBaseball.Value);
    }
    /// <summary>
    /// Sends a Yes/No question through the default MvvmLight messenger. The dialog handler calls
    /// HandleOnClose with the user's answer, and only Yes starts the folder path. The method is
    /// static and touches no instance state.
    /// </summary>
    public static void AskUserThenOpenExportFolderOnYes(DirectoryInfo outputDir, string dialogMessage = "Do you want to open the folder?")
    {
        void HandleOnClose(MessageBoxResult result)
        {
            try
            {
                if (result == MessageBoxResult.Yes) outputDir.FullName.Start();
            }
            catch (Exception e)
            {
                // A failure to open the folder is logged and then shown to the user as an error
                // dialog, rather than being passed on to the dialog handler.
                Log.Model.Error(e, $"Error opening folder [{outputDir}].");

                Messenger.Default.Send(new TelnoRenDialogMessage("Could not open folder",
                    $"Could not open directory: {outputDir}", MessageBoxButton.OK, TelnoRenDialogsEnum.Error));
            }
        }
        
        // The notification text is null because only the callback matters here; the question text
        // travels in the dialog message itself.
        var openFolderNotificationMessage = new NotificationMessageAction<MessageBoxResult>(null, HandleOnClose);
        var telnoRenQuestionDialogMessage = new TelnoRenQuestionDialogMessage(
            "Open folder?",
            dialogMessage,
            MessageBoxButton.YesNo,
            openFolderNotificationMessage,
            showAsWarning: false);

        Messenger.Default.Send(telnoRenQuestionDialogMessage);
    }
    /// <summary>
    /// Takes a snapshot of the registered jobs and empties the bag before removing them. A failure
    /// to remove one job is logged, and the loop goes on with the rest.
    /// </summary>
    public void Clear()
    {
        var jobs = _pleaseWaitJobs.ToArray();

        _pleaseWaitJobs.Clear();

        foreach (var job in jobs)
        {
            try
            {
                _pleaseWaitModel.Remove(job);
            }
            catch (Exception e)
            {
                Log.Model.Error(e, "Failure trying to clean pleaseWaitModel");
            }
        }
    }

    public async Task ExportAsync(
        DirectoryInfo directory,
        IEnumerable<int> takeIds,
        TsvDataTypeEnum typesToExport,
        bool exportSingleKeyMetricsFile,
        bool createSubdirectory = true,
        bool showProgress = true,
        bool prefixFilesWithRecordingName = false,
        CancellationToken ct = default)
    {
        // Cancellation is checked before any take is loaded or any job is created.
        ct.ThrowIfCancellationRequested();

        // A repeated take ID is exported once instead of starting two exports of the same take.
        var uniqueTakeIds = takeIds.Distinct().ToArray();
        var tasks = new List<Task>();

        // When the combined file applies, key metrics are written once for all takes instead of
        // once per take.
        if (CheckForUniqueKeyMetricsFile(typesToExport, exportSingleKeyMetricsFile))
        {
            tasks.Add(
                ExportSingleKeyMetricsFileAsync(directory, uniqueTakeIds, createSubdirectory, prefixFilesWithRecordingName, showProgress, ct));
            // XOR clears the KeyMetrics bit, which is known to be set at this point. Example:
            // ForceData|KeyMetrics becomes ForceData. If only KeyMetrics was requested, the value
            // becomes None and no per-take tasks are started.
            typesToExport ^= TsvDataTypeEnum.KeyMetrics;
        }

        if (typesToExport != TsvDataTypeEnum.None)
        {
            foreach (var takeId in uniqueTakeIds)
            {
                tasks.Add(
                    ExportTakeAsync(directory, takeId, typesToExport, createSubdirectory, prefixFilesWithRecordingName, showProgress, ct));
            }
        }

        // Per-take and combined exports run concurrently. WhenAll completes after all of them, and
        // it faults if any of them failed.
        await Task.WhenAll(tasks).ConfigureAwait(false);
    }
    
    /// <summary>
    /// True only when KeyMetrics is requested, the global export flag is on and the caller asked
    /// for one file. In every other case KeyMetrics stays in the per-take flags, where
    /// CreateWriteTasks checks the global flag again.
    /// </summary>
    private bool CheckForUniqueKeyMetricsFile(TsvDataTypeEnum typesToExport, bool exportSingleKeyMetricsFile)
    {
        bool returnValue =
            (typesToExport.HasFlag(TsvDataTypeEnum.KeyMetrics)
             && _keyMetricsFlagsModel.ExportKeyMetrics.Value)
            && exportSingleKeyMetricsFile;

        return returnValue;
    }
    /// <summary>
    /// Export single file that contains combined _KeyMetrics content with every take ID specified
    /// </summary>
    private async Task ExportSingleKeyMetricsFileAsync(
        DirectoryInfo directory,
        IEnumerable<int> takesId,
        bool createSubdirectory,
        bool prefixFilesWithRecordingName,
        bool showProgress = true,
        CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        // The same Progress instance goes to the please-wait job for display, while the handler
        // reports through its IProgress view.
        var progress = new Progress<double>();
        var progressReporter = progress as IProgress<double>;
        // Linked source, so both the caller's token and a cancel from the please-wait job stop the
        // handler. In the progress path the source is handed to the please-wait model; only the
        // direct path disposes it here.
        var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);

        if (showProgress)
        {
            // The handler call is evaluated as an argument, so it starts running before the job is
            // registered.
            var job = _pleaseWaitModel.Add(
                "Export raw data",
                "Key Metrics File",
                HandleExportSingleKeyMetricsFileAsync(
                    takesId,
                    progressReporter!,
                    directory,
                    createSubdirectory,
                    prefixFilesWithRecordingName,
                    cts.Token),
                progress,
                cts);
            await job.Task.ConfigureAwait(false);
            // The job is recorded only after its task completes. If the task faults or is
            // cancelled, the await throws and the job is not added to the bag.
            _pleaseWaitJobs.Add(job);
        }
        else
        {
            try
            {
                await HandleExportSingleKeyMetricsFileAsync(
                    takesId,
                    progressReporter!,
                    directory,
                    createSubdirectory,
                    prefixFilesWithRecordingName,
                    cts.Token).ConfigureAwait(false);
            }
            finally
            {
                cts.Dispose();
            }
        }
    }

    private async Task ExportTakeAsync(
        DirectoryInfo directory,
        int takeId,
        TsvDataTypeEnum typesToExport,
        bool createSubdirectory = true,
        bool prefixFilesWithRecordingName = false,
        bool showProgress = true,
        CancellationToken ct = default)
    {
        ct.ThrowIfCancellationRequested();
        var progress = new Progress<double>();
        var progressReporter = progress as IProgress<double>; // This will be reported on UI thread
        var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);

        // Loads the take once to get the display name for the progress job. A missing ID throws
        // ArgumentException before any job exists, and HandleExportAsync loads the take again.
        var displayValue = await _unitOfWork.DoReadOnlyAsync(ctx =>
        {
            var take = ctx.GetTakeWithVideoAndData(takeId);
            if (take is null) throw new ArgumentException($"Take with ID {takeId} does not exist.", nameof(takeId));
            
            return FileStorageService.GetTakeFileName(take);
        }).ConfigureAwait(false);
        
        if (showProgress)
        {
            var job = _pleaseWaitModel.Add(
                "Export raw data",
                displayValue,
                HandleExportAsync(
                    takeId,
                    progressReporter!,
                    directory,
                    typesToExport,
                    createSubdirectory,
                    prefixFilesWithRecordingName,
                    cts.Token)
            , progress, cts);
            await job.Task.ConfigureAwait(false);
            _pleaseWaitJobs.Add(job);
        }
        else
        {
            try
            {
                await HandleExportAsync(
                    takeId,
                    progressReporter!,
                    directory,
                    typesToExport,
                    createSubdirectory,
                    prefixFilesWithRecordingName,
                    cts.Token).ConfigureAwait(false);
            }
            finally
            {
                cts.Dispose();
            }
        }
    }

    private async Task HandleExportAsync(
        int takeId,
        IProgress<double> progressReporter,
        DirectoryInfo directory,
        TsvDataTypeEnum typesToExport,
        bool createSubdirectory,
        bool prefixFilesWithRecordingName,
        CancellationToken ct)
    {
        // The read-only call returns the list of writer tasks it started, and the outer WhenAll
        // awaits those tasks after the read-only lambda has returned.
        await Task.WhenAll(await _unitOfWork.DoReadOnlyAsync(ctx =>
        {
            ct.ThrowIfCancellationRequested();
            var take = ctx.GetTakeWithVideoAndData(takeId);
            
            if (take is null) throw new ArgumentException($"Take with ID {takeId} does not exist.", nameof(takeId));

            var takeWithData = _takeDataFiles.GetTakeWithData(take);
           

            var analysis = new TakeAnalysis(
                takeWithData,
                _settingsModel,
                _schedulers,
                _unitOfWork,
                _analysisFactory,
                _metricRegistryModel,
                _metricProviderFactory);
            // The first 10% of progress covers loading and building the analysis, and the writers
            // share the remaining 90%. Example: with 4 writers, two finished give 0.1 + 0.9 × 0.5
            // = 0.55.
            progressReporter.Report(0.1);
            ct.ThrowIfCancellationRequested();

            return CreateWriteTasks(
                directory,
                takeWithData,
                analysis,
                progressReporter.CreateTransformProgress(p => 0.1 + 0.9 * p),
                typesToExport,
                createSubdirectory,
                prefixFilesWithRecordingName,
                ct);
        })).ConfigureAwait(false);
    }

    private async Task HandleExportSingleKeyMetricsFileAsync(
        IEnumerable<int> takesId,
        IProgress<double> progressReporter,
        DirectoryInfo directory,
        bool createSubdirectory,
        bool prefixFilesWithRecordingName,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        // Pairs each included take with a copy of its combined key-value metrics, which is the
        // input KeyMetricsTsv.Write needs for the combined file.
        var takesData = new List<(ITakeWithData TakeWithData,
            IReadOnlyDictionary<string, IBaseStatistic> combinedKeyValues)>();

        // Name of the last included take, used for the subdirectory and the file prefix. If no
        // take is included it stays null, and the file goes straight into the directory with no
        // prefix.
        string? lastTakeName = null;
        foreach (int takeId in takesId)
        {
            // Takes are loaded one after another, each in its own read-only call, rather than
            // concurrently.
            var (takeWithData, analysis) = await _unitOfWork.DoReadOnlyAsync(ctx =>
            {
                ct.ThrowIfCancellationRequested();
                
                var takeEntity = ctx.GetTakeWithVideoAndData(takeId);

                if (takeEntity is null)
                    throw new ArgumentException($"Take with ID {takeId} does not exist.");
                var takeWithData = _takeDataFiles.GetTakeWithData(takeEntity);

                var analysis = new TakeAnalysis(
                    takeWithData,
                    _settingsModel,
                    _schedulers,
                    _unitOfWork,
                    _analysisFactory,
                    _metricRegistryModel,
                    _metricProviderFactory);
                return (takeWithData, analysis);
            });
            
            // Waits for metric calculation to report not busy, with a 10-second limit, before the
            // combined values are read.
            await analysis.Metrics.IsBusy.WaitForCondition(isBusy => !isBusy, TimeSpan.FromSeconds(10), ct);
            // A take is skipped only when its activity maps to false. Example: with
            // KeyMetricsBaseball off, a baseball take is left out, while a take of an unmapped
            // activity is kept.
            if (!_whitelistedKeyMetricsList.TryGetValue(takeWithData.Entity.Activity, out var valueToCheck) || !valueToCheck.Equals(false))
            {
                ct.ThrowIfCancellationRequested();
                lastTakeName = FileStorageService.GetTakeFileName(takeWithData.Entity);
                // ToDictionary copies the values at this moment, so later changes to the analysis
                // do not reach the file.
                takesData.Add((takeWithData, analysis.Metrics.MetricsCombined.KeyValues.ToDictionary(kv => kv.Key, kv => kv.Value)));
            }
        }

        ct.ThrowIfCancellationRequested();
        // With several takes, the subdirectory is named after the last included take only.
        var dir = createSubdirectory && !string.IsNullOrEmpty(lastTakeName) ? new DirectoryInfo(Path.Combine(directory.FullName, lastTakeName)) : directory;
        // There is only one job, so progress goes from 0.1 straight to 1.0 when the write
        // finishes.
        const int totalJobs = 1;
        int completedCount = 0;

        progressReporter.Report(0.1);
        IProgress<double> progress = progressReporter.CreateTransformProgress(p => 0.1 + 0.9 * p);
        
        dir.Create(); // Create directory if it doesnt exist to write to
        // The prefix is used only when files share the target directory. Example: a take named
        // "Take A" gives "Take A - ".
        string prefix = prefixFilesWithRecordingName && !createSubdirectory && !string.IsNullOrEmpty(lastTakeName) ? lastTakeName + " - " : String.Empty;
        // The continuation takes the ct token, so if the token is cancelled before the
        // continuation runs, the continuation is cancelled and the await throws.
        await KeyMetricsTsv.Write(takesData, dir, _settingsModel.General.Units, prefix, ct).ContinueWith(task =>
        {
            // Rethrowing the AggregateException faults the continuation, so the writer's failure
            // reaches the caller instead of being swallowed.
            if (task is { IsFaulted: true, Exception: not null }) throw task.Exception;
            progress.Report(Interlocked.Increment(ref completedCount) / (double)totalJobs);
        }, ct).ConfigureAwait(false);
    }

    private List<Task> CreateWriteTasks(
        DirectoryInfo rootDirectory,
        ITakeWithData take,
        TakeAnalysis analysis,
        IProgress<double> progress,
        TsvDataTypeEnum typesToExport,
        bool createSubdirectory,
        bool prefixFilesWithRecordingName,
        CancellationToken ct)
    {
        // Each take gets its own subdirectory named after its take file name, which keeps the
        // files of different takes in a shared root apart.
        var directory = createSubdirectory ? new DirectoryInfo(Path.Combine(rootDirectory.FullName, FileStorageService.GetTakeFileName(take.Entity))) : rootDirectory;
        // DirectoryInfo.Create does nothing when the directory already exists, so concurrent takes
        // can call it safely.
        directory.Create(); // Create directory if it doesnt exist to write to
        string? prefix = prefixFilesWithRecordingName && !createSubdirectory? FileStorageService.GetTakeFileName(take.Entity) + " - " : String.Empty;

        ct.ThrowIfCancellationRequested();

        // The denominator is the number of flags set in typesToExport. Example:
        // ForceData|Bookmarks|Video gives 3, so each finished writer adds one third before the 0.1
        // + 0.9 × p transform.
        var totalJobs = typesToExport.GetFlags().Count;
        int completedCount = 0;

        ct.ThrowIfCancellationRequested();
        // Runs after each writer and rethrows its failure, so the task in the list faults.
        // Interlocked is used because continuations from several writers can run at the same time.
        void _ProgressFunc(Task task)
        {
            if (task is { IsFaulted: true, Exception: not null }) throw task.Exception;
            progress.Report(Interlocked.Increment(ref completedCount) / (double)totalJobs);
        }
        var tasks = new List<Task>();

        if (typesToExport.HasFlag(TsvDataTypeEnum.ForceData))
        {
            tasks.Add(ForceDataTsv.Write(directory, analysis, prefix, ct).ContinueWith(_ProgressFunc, ct));
        }
        ct.ThrowIfCancellationRequested();
        if (typesToExport.HasFlag(TsvDataTypeEnum.LaunchMonitor))
        {
            tasks.Add(LaunchMonitorTsv.Write(directory, take, prefix, ct).ContinueWith(_ProgressFunc, ct));
        }

        ct.ThrowIfCancellationRequested();
        if (typesToExport.HasFlag(TsvDataTypeEnum.Bookmarks))
        {
            tasks.Add(BookmarksTsv.Write(directory, take, prefix, ct).ContinueWith(_ProgressFunc, ct));
        }

        ct.ThrowIfCancellationRequested();
        // Golf facts are written only for takes whose sport is golf. The club name comes from a
        // separate synchronous read-only call.
        if (take.Entity.SportID == SportEnum.Golf && typesToExport.HasFlag(TsvDataTypeEnum.GolfFacts))
        {
            var selectedClub = _unitOfWork.DoReadOnly(ctx => ctx.GetClubNameToShow(take.Entity.Id));
            tasks.Add(
                GolfFactsTsv.Write(
                        directory,
                        take.Entity.GetBookmarks(),
                        selectedClub,
                        analysis,
                        prefix,
                        ct)
                    .ContinueWith(_ProgressFunc, ct));
        }

        ct.ThrowIfCancellationRequested();
        if (typesToExport.HasFlag(TsvDataTypeEnum.CoPDistribution))
        {
            tasks.Add(CoPDistributionTsv.Write(directory, analysis, prefix, ct).ContinueWith(_ProgressFunc, ct));
        }

        ct.ThrowIfCancellationRequested();
        if (typesToExport.HasFlag(TsvDataTypeEnum.PressureData))
        {
            tasks.Add(PressureDataTsv.Write(directory, analysis, prefix, ct).ContinueWith(_ProgressFunc, ct));
        }
        
        ct.ThrowIfCancellationRequested();
        // special case where we share a single key metrics file across multiple takes
        // but can still choose to not export individual key metrics files per take
        var isActivityNotEnabled = _whitelistedKeyMetricsList.TryGetValue(take.Entity.Activity, out var valueToCheck) && valueToCheck.Equals(false);
        // The global export flag is checked again here because this path also runs when no
        // combined file was chosen.
        if (typesToExport.HasFlag(TsvDataTypeEnum.KeyMetrics) && _keyMetricsFlagsModel.ExportKeyMetrics.Value && !isActivityNotEnabled)
        {
            tasks.Add(KeyMetricsTsv.Write(analysis.Metrics, directory, _settingsModel.General.Units, prefix, ct).ContinueWith(_ProgressFunc, ct));
        }

        if (typesToExport.HasFlag(TsvDataTypeEnum.CoPVelocity))
            tasks.Add(CoPVelocityTsv.Write(directory, analysis, prefix, ct).ContinueWith(_ProgressFunc, ct));

        if (typesToExport.HasFlag(TsvDataTypeEnum.VerticalForceByPressure))
            tasks.Add(VerticalForceByPressureTsv.Write(directory, analysis, _settingsModel.General, prefix, ct).ContinueWith(_ProgressFunc, ct));

        if (typesToExport.HasFlag(TsvDataTypeEnum.Video))
            tasks.Add(ExportVideoAsync(directory, take, ct).ContinueWith(_ProgressFunc, ct));
        
        if (typesToExport.HasFlag(TsvDataTypeEnum.Metadata))
            tasks.Add(MetadataTsv.Write(directory, take, _unitOfWork, prefix, ct).ContinueWith(_ProgressFunc, ct));
        
        if (typesToExport.HasFlag(TsvDataTypeEnum.DeviceLayout))
            tasks.Add(DeviceLayoutTsv.Write(directory, take, prefix, ct).ContinueWith(_ProgressFunc, ct));
           
        return tasks;
    }
    
    /// <summary>
    /// Copies each video that has a non-empty path, one at a time. Missing source files are logged
    /// and skipped, and a video with the same file name as an earlier one replaces it in the
    /// destination.
    /// </summary>
    private async Task ExportVideoAsync(DirectoryInfo exportDirectory, ITakeWithData take, CancellationToken ct)
    {
        var videos = take.Entity.Data.Videos;
        
        foreach (var video in videos)
        {
            if (!string.IsNullOrEmpty(video.VideoFilePathAbsolute))
            {
                string sourceFilePath = video.VideoFilePathAbsolute!;
                if (!File.Exists(sourceFilePath))
                {
                    Log.Model.Warn($"Video file does not exist, skipping: {sourceFilePath}");
                    continue;
                }

                string destinationFilePath = Path.Combine(exportDirectory.FullName, Path.GetFileName(sourceFilePath));
                // Task.Run moves the blocking copy off the caller. The token only stops a copy
                // that has not yet started; it does not interrupt one in progress.
                await Task.Run(() =>
                {
                    File.Copy(sourceFilePath, destinationFilePath, overwrite: true);
                }, ct);
            }
        }
    }
}
