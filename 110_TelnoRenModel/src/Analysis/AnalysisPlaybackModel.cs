/*
 * Keeps a cache of take analyses keyed by take ID and exposes the analyses for the two playback
 * viewports, A and B. The constructor turns each viewport's active-take stream into an analysis
 * stream through GetOrCreateAnalysis and passes each stream to an entries model for that viewport.
 * Bookmark calls and SetBookmarkMessage go to whatever analysis is cached for a viewport's take.
 * GetOrCreateAnalysis builds outside the lock, then checks its result against a generation counter
 * that ClearCache bumps, a per-build sequence number and the disposed flag. The cache and its two
 * side dictionaries are guarded by _syncRoot and are always changed together.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData.Kernel;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics;
using MelraLin.Utils;
using MelraLin.Utils.Collections;
using Lock = System.Threading.Lock;
using MelraLin.Utils.Extensions.ObservableSelect;
using MelraLin.Utils.Profiling;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using TelnoRen.Model.Analysis.Entries;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.KeyMetrics;
using TelnoRen.Model.Interfaces.FeatureFlags;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Interfaces.Wrappers;
using TelnoRen.Model.UnitValue;
using TelnoRen.Utilities;
using LinqExtensions = System.ObservableExtensions;
using StaticConcurrency = System.Reactive.Concurrency.Scheduler;

namespace TelnoRen.Model.Analysis;

public sealed class AnalysisPlaybackModel : IAnalysisPlaybackModel
{
    private readonly ISchedulers _schedulers;
    private readonly IPlaybackModel _playbackModel;
    private readonly ISettingsModel _settings;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IAnalysisFactory _analysisFactory;
    private readonly IMetricRegistryModel _metricRegistryModel;
    private readonly IMetricProviderFactory _metricProviderFactory;
    private readonly IMessageDialogService _messageDialogService;
    /// <summary>
    /// Analyses keyed by take ID; each is wrapped in LockOnDispose when stored, and readers unwrap
    /// it through Object.
    /// </summary>
    private readonly CacheOfDisposables<int, LockOnDispose<ITakeAnalysis>> _analyses = new();
    private readonly DisposableGroup _cds = new();
    private readonly Lock _syncRoot = new();
    /// <summary>
    /// Sequence number of the build that registered each cached take ID; it settles races between
    /// builds of the same take.
    /// </summary>
    private readonly Dictionary<int, long> _cachedBuildSequence = [];
    /// <summary>
    /// Sensor plate gap each cached analysis was built with; a lookup with a different gap counts
    /// as a miss.
    /// </summary>
    private readonly Dictionary<int, double?> _cachedSensorPlateGap = [];
    private bool _isDisposed;
    /// <summary>
    /// Bumped by ClearCache so builds already in flight see that the cache was purged and skip
    /// inserting.
    /// </summary>
    private long _cacheGeneration;
    private long _buildSequence;

    public AnalysisPlaybackModel(
        IPlaybackModel playbackModel,
        ISettingsModel settings,
        IUnitOfWork unitOfWork,
        ISchedulers schedulers,
        FormatConfigFactory formatConfigFactory,
        IFeatureFlagsModel featureFlagsModel,
        IAnalysisViewModeModel viewModeModel,
        IAnalysisFactory analysisFactory,
        IMetricRegistryModel metricRegistryModel,
        IMetricProviderFactory metricProviderFactory,
        IMessageDialogService messageDialogService)
    {
        _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));
        _playbackModel = playbackModel ?? throw new ArgumentNullException(nameof(playbackModel));
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
        _analysisFactory = analysisFactory ?? throw new ArgumentNullException(nameof(analysisFactory));
        _metricRegistryModel = metricRegistryModel ?? throw new ArgumentNullException(nameof(metricRegistryModel));
        _metricProviderFactory = metricProviderFactory ?? throw new ArgumentNullException(nameof(metricProviderFactory));
        _messageDialogService = messageDialogService ?? throw new ArgumentNullException(nameof(messageDialogService));

        _cds.Add(
            LinqExtensions.Subscribe(playbackModel.ActivePlaybackTakes, list =>
            {
                Log.Model.Info(
                    $"ActivePlaybackTakes changed to take IDs [{string.Join(",", list.Select(x => x.Take?.Id))}] ");
            }));

        // A null active take becomes None. Replay(1).RefCount shares one upstream subscription
        // among all subscribers and replays the latest analysis to late ones, so
        // GetOrCreateAnalysis runs once per take change rather than once per subscriber.
        var analysisA = playbackModel.ActivePlaybackTakeA
            .Select(v => v is null ? Optional<PlaybackModelTakeEntry>.None : Optional.Some(v))
            .SelectOpt(takeEntry => GetOrCreateAnalysis(takeEntry.Take))
            .Replay(1).RefCount();

        var analysisB = playbackModel.ActivePlaybackTakeB
            .Select(v => v is null ? Optional<PlaybackModelTakeEntry>.None : Optional.Some(v))
            .SelectOpt(takeEntry => GetOrCreateAnalysis(takeEntry.Take))
            .Replay(1).RefCount();

        // Create public observables that the application can subscribe to.
        ActiveAnalysisA = analysisA;
        ActiveAnalysisB = analysisB;

        ActiveAnalysisEntriesModelA = new AnalysisEntriesPlaybackModel(
            analysisA, ViewPort.A,
            playbackModel.StateTakeA,
            playbackModel.DurationTakeA, schedulers, _settings, _unitOfWork, formatConfigFactory, featureFlagsModel,
            viewModeModel);
        ActiveAnalysisEntriesModelB = new AnalysisEntriesPlaybackModel(
            analysisB, ViewPort.B,
            playbackModel.StateTakeB,
            playbackModel.DurationTakeB, schedulers, _settings, _unitOfWork, formatConfigFactory, featureFlagsModel,
            viewModeModel);

        // Bookmark position messages from the messenger are handled by OnSetBookmarkMessage; the
        // registration is removed when _cds is disposed.
        Messenger.Default.Register<SetBookmarkMessage>(this, OnSetBookmarkMessage);
        _cds.Add(Disposable.Create(this, v => Messenger.Default.Unregister<SetBookmarkMessage>(v)));
    }

    public IObservable<Optional<ITakeAnalysis>> ActiveAnalysisA { get; }
    public IObservable<Optional<ITakeAnalysis>> ActiveAnalysisB { get; }

    public IAnalysisEntriesModel ActiveAnalysisEntriesModelA { get; }
    public IAnalysisEntriesModel ActiveAnalysisEntriesModelB { get; }

    public void ClearCache()
    {
        using var _ = _syncRoot.EnterScope();
        Log.Model.Info("Clearing analysis cache.");
        // An in-flight GetOrCreateAnalysis that captured the old generation returns its result to
        // its caller without caching it.
        _cacheGeneration++;
        _cachedBuildSequence.Clear();
        _cachedSensorPlateGap.Clear();
        _analyses.Clear();
    }

    public void Dispose()
    {
        using (var _ = _syncRoot.EnterScope())
        {
            // Repeated Dispose calls return here. Setting the flag under the lock lets a build
            // that finishes later see it and dispose its own result.
            if (_isDisposed) return;
            _isDisposed = true;

            _analyses.Dispose();
        }

        // These run outside the lock, after the flag is set.
        _cds.Dispose();
        ActiveAnalysisEntriesModelA.Dispose();
        ActiveAnalysisEntriesModelB.Dispose();
    }

    public ITakeAnalysis? GetOrCreateAnalysis(ITakeWithData? take)
    {
        if (take is null) return null;

        try
        {
            // A cache size of zero or less turns caching off: every call builds a new analysis and
            // nothing is stored.
            var cachingEnabled = _settings.Debug.TakeAnalysisCacheSize > 0;
            // May be null; two null gaps compare equal, so such a take can still hit the cache.
            var sensorPlateGap = take.Entity?.Data.SensorPlate?.Gap;
            long generation;
            long registrationSequence;
            using (_syncRoot.EnterScope())
            {
                if (cachingEnabled)
                {
                    // The lookup key is the take ID, the same key that entries are stored under. An
                    // entry built for another sensor plate gap is not reused, so a changed gap
                    // rebuilds the analysis.
                    var optional = _analyses.Lookup(take.Id);
                    if (optional.HasValue && _cachedSensorPlateGap.TryGetValue(take.Id, out var cachedGap) &&
                        cachedGap == sensorPlateGap) return optional.Value.Object;
                }

                // The generation and a fresh sequence number are taken under the same lock hold as
                // the miss, so they describe the cache state this build started from.
                generation = _cacheGeneration;
                registrationSequence = ++_buildSequence;
            }

            // Expensive conversion — runs outside the lock so cache hits by concurrent callers
            // are not blocked on this take's analysis build.
            var analysis = CreateAnalysis(take);

            using (_syncRoot.EnterScope())
            {
                if (_isDisposed)
                {
                    analysis.Dispose();
                    return null;
                }

                // ClearCache ran while we were building, so our result is for a purged take.
                // Return it directly for this caller without inserting into the cache.
                if (!cachingEnabled || generation != _cacheGeneration)
                {
                    return analysis;
                }

                // Another caller raced us and registered an analysis for this take while we
                // were building. Dispose ours and return the registered one.
                var existing = _analyses.Lookup(analysis.TakeId);
                // Only an entry from a build that started later (higher sequence) wins. For
                // example, builds 5 and 7 run for take 12 and build 7 registers first; build 5
                // then finds 7 > 5, disposes its own analysis and returns build 7's. If build 5
                // had registered first, build 7 would find 5 < 7 and add its own.
                if (existing.HasValue && _cachedBuildSequence.TryGetValue(analysis.TakeId, out var existingSequence) &&
                    existingSequence > registrationSequence)
                {
                    analysis.Dispose();
                    return existing.Value.Object;
                }

                _analyses.Add(analysis.TakeId, new LockOnDispose<ITakeAnalysis>(analysis));
                _cachedBuildSequence[analysis.TakeId] = registrationSequence;
                _cachedSensorPlateGap[analysis.TakeId] = sensorPlateGap;
                // Called while the lock is still held; RemoveExcessiveCache enters the same lock
                // again on this thread, which System.Threading.Lock allows.
                RemoveExcessiveCache();
                return analysis;
            }
        }
        catch (Exception ex)
        {
            // Any failure, including one thrown while building, is logged and shown to the user,
            // and the caller gets null; nothing is added to the cache in that case.
            Log.Model.Error(ex, "Creating take analysis failed");
            ShowAnalysisFailedDialog();
            return null;
        }
    }

    private void ShowAnalysisFailedDialog()
    {
        // The dialog is scheduled on the UI dispatcher, so this method can be called from any
        // thread. A failure while showing it is only logged.
        StaticConcurrency.Schedule(
            _schedulers.UiDispatcher,
            () =>
            {
                try
                {
                    _messageDialogService.ShowErrorDialog("Take analysis failed",
                        "A data analysis error occured when loading the take and analysis will not be available");
                }
                catch (Exception ex)
                {
                    Log.Model.Error(ex, "Showing the take analysis error failed");
                }
            });
    }

    public async Task SetBookmarks(ViewPort viewPort, params (Guid BookmarkTypeId, TimeSpan CurrentTime)[] bookmarksTypeIdAndTime)
    {
        // Reads the cache only and never builds; if the viewport's take has no cached analysis, no
        // bookmarks are set.
        var analysisChanged = TryGetAnalysis(viewPort);
        var analysis = analysisChanged.ValueOrDefault();
        if (analysis is not null)
        {
            await analysis.Bookmarks.UpdateBookmarksAsync(bookmarksTypeIdAndTime);
        }
    }

    public void ResetBookmarks(ViewPort viewPort)
    {
        var analysisChanged = TryGetAnalysis(viewPort);
        analysisChanged.ValueOrDefault()?.Bookmarks.ResetBookmarks();
    }

    public Optional<ITakeAnalysis> TryGetAnalysis(ViewPort viewPort)
    {
        // Converts between two ViewPort enums by casting, so their numeric values must line up.
        var takeEntry = _playbackModel.TryGetTakeFromViewPort((TelnoRen.Model.Interfaces.ViewPort)viewPort);
        return takeEntry?.Take is not null ? TryGetAnalysis(takeEntry.Take.Id) : Optional<ITakeAnalysis>.None;
    }

    private TakeAnalysis CreateAnalysis(ITakeWithData take)
    {
        ArgumentNullException.ThrowIfNull(take);

        using var span = DotNetProfiler.Span("PlaybackAnalysisModel:Create analysis");
        return new TakeAnalysis(take, _settings, _schedulers, _unitOfWork, _analysisFactory,
            _metricRegistryModel, _metricProviderFactory);
    }

    /// <summary>
    /// An exception escaping an async void method cannot be observed by its caller, so every
    /// failure here is caught and logged.
    /// </summary>
    private async void OnSetBookmarkMessage(SetBookmarkMessage m)
    {
        try
        {
            // The message's viewport index is cast straight to ViewPort; an index with no cached
            // analysis is ignored.
            var analysisChanged = TryGetAnalysis((ViewPort)m.ViewPortIndex);
            if (analysisChanged.HasValue)
            {
                await analysisChanged.Value.Bookmarks.UpdateBookmarkPositionAsync(m.BookmarkIndex, m.TakeTime);
            }
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, "Unexpected error handling message.");
        }
    }

    /// <summary> Call this when needing to to clean the take cache because of huge memory consumption.</summary>
    private void RemoveExcessiveCache()
    {
        using var _ = _syncRoot.EnterScope();
        try
        {
            // Example: with a cache size of 3 and 5 entries, removeCount is 2 and the two analyses
            // with the earliest Created time are removed. When the count is at or below the limit,
            // nothing happens.
            var removeCount = Math.Max(0, _analyses.Count - _settings.Debug.TakeAnalysisCacheSize);
            if (removeCount <= 0) return;

            var keys = _analyses.Values
                .Select(v => v.Object)
                .OrderBy(x => x.Created)
                .Take(removeCount)
                .Select(take => take.TakeId)
                .ToList();
            // The build-sequence and gap entries for the same keys are removed as well, so the
            // side dictionaries stay in step with the cache.
            _analyses.Remove(keys);
            foreach (var key in keys)
            {
                _cachedBuildSequence.Remove(key);
                _cachedSensorPlateGap.Remove(key);
            }

            Log.Model.Debug($"Removed {keys.Count} cached analyses.");
        }
        catch (Exception ex)
        {
            // A failure while trimming is logged and not rethrown, so the new analysis is still
            // returned from GetOrCreateAnalysis.
            Log.Model.Error(ex, "Error removing excessive cache.");
        }
    }

    /// <summary> Reads take analysis from cache.</summary>
    private Optional<ITakeAnalysis> TryGetAnalysis(int takeId)
    {
        using var _ = _syncRoot.EnterScope();
        var optional = _analyses.Lookup(takeId);
        // Unwraps the LockOnDispose wrapper; a take ID that is not cached gives None.
        return optional.Convert(v => v.Object);
    }
}
