/*
 * Keeps a small cache of take analyses and publishes the current analysis for the two playback
 * viewports A and B. Each change of a viewport's take in the playback model becomes a cache
 * lookup, or a creation under the shared lock. Creation first runs the take through the registered
 * preprocessors, then stores the analysis by take id and trims the cache to five entries, dropping
 * the oldest by creation time. The two replayed analysis streams each feed their own entries
 * model. Disposal releases the cache, the subscriptions and both entries models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using DynamicData.Kernel;
using MelraLin.Utils;
using MelraLin.Utils.NetFx.Profiling;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types.Extensions;
using TelnoRen.Model.Analysis.TakePreprocessors;
using TelnoRen.Model.Capture;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Entities.Wrappers;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Services.Logging;

namespace TelnoRen.Model.Analysis
{
    public class PlaybackAnalysisModel : IDisposable
    {
        private const int MaxSwingAnalysisCacheCount = 5;
        /// <summary>
        /// Keyed by take id; adds, clears, trims and disposal all happen under _syncRoot.
        /// </summary>
        private readonly CacheOfDisposables<int, LockOnDispose<TakeAnalysis>> _analyses = new CacheOfDisposables<int, LockOnDispose<TakeAnalysis>>();

        private readonly CompositeDisposable _cds = new CompositeDisposable();
        private readonly IPlaybackModel _playbackModel;
        private readonly object _syncRoot = new object();
        private readonly IList<ITakePreprocessor> _takePreProcessors = new List<ITakePreprocessor>();
        private readonly ISettingsModel _settings;
        private readonly IDbRepository _repository;
        private bool _isDisposed;
        private readonly ISchedulers _schedulers;

        public PlaybackAnalysisModel(
            IPlaybackModel playbackModel,
            ISettingsModel settings,
            IDbRepository repository,
            ISchedulers schedulers
        ) {
            _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));
            _playbackModel = playbackModel ?? throw new ArgumentNullException(nameof(playbackModel));
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));

            // Preprocessors run in the order added here, so each later one sees whatever the
            // earlier ones did to the take.
            AddTakePreProcessor(new LegacySyncOfForcePlateDataV0());
            AddTakePreProcessor(new ForcePlateCalibrationV1());
            AddTakePreProcessor(new SetDefaultLegacyBookmarksIfNone());

            _cds.Add(playbackModel.ActivePlaybackTakes.Subscribe(
                list => {
                    Log.Model.Info($"ActivePlaybackTakes changed to take IDs [{string.Join(",", list.Select(x => x.Take?.id))}] ");
                }
            ));

            // DistinctUntilChanged stops a repeated take from causing another lookup, and a take
            // with no Take maps to None. Replay(1).RefCount shares one upstream subscription
            // between all subscribers and hands the latest analysis to late subscribers.
            var analysisA = playbackModel.ActivePlaybackTakeA
                .DistinctUntilChanged()
                .Select(take =>
                    take.Take == null ? Optional<TakeAnalysis>.None
                        : GetOrCreateAnalysis(take.Take)
                )
                .Replay(1)
                .RefCount();

            // Same pipeline for viewport B; both use one cache, so the same take shown in both
            // viewports gets the same analysis instance.
            var analysisB = playbackModel.ActivePlaybackTakeB
                .DistinctUntilChanged()
                .Select(take =>
                    take.Take == null ? Optional<TakeAnalysis>.None
                        : GetOrCreateAnalysis(take.Take)
                )
                .Replay(1)
                .RefCount();

            ActiveAnalysisA = analysisA;
            ActiveAnalysisB = analysisB;
            ActiveAnalysisEntriesModelA = new AnalysisEntriesModel(analysisA, "ViewPort A", schedulers, _settings, _repository);
            ActiveAnalysisEntriesModelB = new AnalysisEntriesModel(analysisB, "ViewPort B", schedulers, _settings, _repository);
        }

        public IObservable<Optional<TakeAnalysis>> ActiveAnalysisA { get; }
        public IObservable<Optional<TakeAnalysis>> ActiveAnalysisB { get; }

        public AnalysisEntriesModel ActiveAnalysisEntriesModelA { get; }

        public AnalysisEntriesModel ActiveAnalysisEntriesModelB { get; }

        public void ClearCache()
        {
            // Taking the lock keeps the clear from interleaving with a creation or a trim.
            lock (_syncRoot) {
                Log.Model.Info("Clearing analysis cache.");
                _analyses.Clear();
            }
        }

        public void Dispose()
        {
            // Repeated calls do nothing; the flag is set in finally, so a dispose that throws
            // partway is not run again.
            if (_isDisposed)
                return;

            try {
                // Taking the lock lets a creation that is already running finish before the cache
                // is torn down.
                lock (_syncRoot) _analyses.Dispose();
                _cds.Dispose();
                ActiveAnalysisEntriesModelA.Dispose();
                ActiveAnalysisEntriesModelB.Dispose();
            }
            finally {
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Returns the cached analysis of the take, or creates it
        /// </summary>
        /// <param name="take"></param>
        /// <returns></returns>
        public TakeAnalysis GetOrCreateAnalysis(TakeWithData take)
        {
            if(take == null) throw new ArgumentNullException(nameof(take));
            // The lock is held through creation, so two requests for the same take build it once.
            // RemoveExcessiveCache takes the same lock again on this thread, which is allowed
            // because Monitor locks are reentrant.
            lock (_syncRoot)
            {
                try {
                    var lookup = _analyses.Lookup(take.id);
                    if(lookup.HasValue)
                        return lookup.Value.Object;
                    else 
                        return CreateAnalysis(take);
                } catch (Exception e) {
                    // A failure does not propagate: it is logged, shown as an error dialog, and
                    // the caller receives null.
                    Log.Model.Error(e, "Creating take analysis failed");
                    MessageDialog.Current.ShowErrorDialog("Take analysis failed",
                        "A data analysis error occured when loading the take and analysis will not be available");
                    return null;
                }
            }
        }

        /// <summary>
        /// Assuming the ViewPort would have a take assigned, set bookmarks to take analysis. 
        /// 
        /// If bookmarks were deined previously or if not, save it to the analysis so we could retrieve it back later.
        /// </summary>
        /// <param name="viewPort"></param>
        /// <param name="bookmarksTypeIdAndTime"></param>
        public void SetBookmarks(ViewPort viewPort, params (Guid bookmarksTypeId, TimeSpan time)[] bookmarksTypeIdAndTime)
        {
            // This only looks in the cache and never creates; with no take in the viewport, or no
            // cached analysis, nothing is set.
            var analysis = TryGetAnalysis(viewPort).ValueOrDefault();
            if(analysis == null) return;
            
            try
            {
                analysis.Bookmarks.UpdateBookmarksAsync(bookmarksTypeIdAndTime);
            }
            catch (Exception e)
            {
                // Logs and then rethrows with the original stack trace.
                Log.Model.Error(e, "Failed");
                throw;
            }
        }

        public Optional<TakeAnalysis> TryGetAnalysis(ViewPort viewPort)
        {
            var take = _playbackModel.TryGetTakeFromViewPort(viewPort);
            // Uses the take's id for a cache-only lookup; a viewport without a take yields None.
            if(take.Take != null) return TryGetAnalysis(take.Take.id);
            else return Optional<TakeAnalysis>.None;
        }

        private void AddTakePreProcessor(ITakePreprocessor p)
        {
            lock (_syncRoot) _takePreProcessors.Add(p);

        }

        private TakeAnalysis CreateAnalysis(TakeWithData take)
        {
            if (take == null) throw new ArgumentNullException(nameof(take));
            using (DotNetProfiler.Span("PlaybackAnalysisModel:Create analysis"))
            {
                using (DotNetProfiler.Span("PlaybackAnalysisModel:Take pre-processors"))
                {
                    // Each preprocessor gets the take before TakeAnalysis is built, inside a
                    // profiling span named after the preprocessor's type.
                    foreach (var processor in _takePreProcessors)
                        using (DotNetProfiler.Span("PlaybackAnalysisModel:Take pre processor [" +
                                                   processor.GetType().Name + "]"))
                        {
                            processor.Process(take);
                        }
                }

                var analysis = new TakeAnalysis(take, _settings.Debug, _schedulers, _repository);

                // The entry is added before trimming, so the cache briefly holds one entry over
                // the limit until RemoveExcessiveCache runs.
                _analyses.Add(analysis.TakeId, new LockOnDispose<TakeAnalysis>(analysis));

                RemoveExcessiveCache();
                return analysis;
            }
        }
        
        /// <summary>
        /// Keep the most recent (per creation time)
        /// </summary>
        private void RemoveExcessiveCache()
        {
            lock (_syncRoot)
            {
                try {

                    // The most recent (per creation time), that we will retain to avoid unnecessary computation
                    var retentionCount = Math.Max(0, _analyses.Count - MaxSwingAnalysisCacheCount);
                    // The value computed above is the number of entries to remove. With 7 cached:
                    // 7 - 5 = 2, so the two oldest go. With 5 or fewer it is 0 and nothing is
                    // removed.
                    if(retentionCount <= 0) return;

                    // Sorting ascending by Created makes Take pick the oldest analyses.
                    var removeRequired = _analyses.Values
                        .Select(v => v.Object)
                        .OrderBy(x => x.Created)
                        .Take(retentionCount)
                        .Select(take => take.TakeId)
                        .ToList();

                    _analyses.Remove(removeRequired);

                    Log.Model.Debug($"Removed {removeRequired.Count} cached analyses.");

                } catch (Exception e) {
                    // Errors are swallowed, so a failed trim does not fail the creation that
                    // triggered it.
                    Log.Model.Error(e, "Error removing excessive cache.");
                }
            }
        }

        /// <summary>
        /// Maps a cache entry to the analysis it wraps; None when the take id is not cached.
        /// </summary>
        private Optional<TakeAnalysis> TryGetAnalysis(int takeId) => _analyses.Lookup(takeId).Convert(v => v.Object);
    }
}
