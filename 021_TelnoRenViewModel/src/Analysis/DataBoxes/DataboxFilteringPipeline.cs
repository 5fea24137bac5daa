/*
 * Builds one sorted, observable list of data box view models for a viewport by merging three
 * change-set streams: a single empty placeholder box, boxes made from playback analysis entries,
 * and, for the primary viewport only, boxes made from live entries. Each stream is filtered by the
 * current system state, so the visible set changes whenever that state changes. A layout (normal
 * or large), derived from the analysis view mode, is passed to both lifetime scopes and to the
 * placeholder. The scopes and the final list are all held in one CompositeDisposable that Dispose
 * releases.
 */
namespace TelnoRen.ViewModel.Analysis.DataBoxes
{
    using global::Autofac;
    using global::DynamicData;
    using global::DynamicData.Binding;
    using global::DynamicData.PLinq;
    using global::MelraLin.TimeLine;
    using global::MelraLin.Utils.Extensions;
    using global::MelraLin.Utils.NetFx.Extensions;
    using global::MelraLin.Utils.Rx;
    using global::ReactiveUI;
    using global::TelnoRen.Model.ProgramSettings.Gui;
    using global::TelnoRen.Services.Logging;

    using global::TelnoRen.ViewModel.Analysis.DataBoxVMs;
    using global::TelnoRen.ViewModel.Interfaces;

    using System;
    using System.Collections.Generic;
    using System.Reactive;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;

    using global::TelnoRen.Model.Interfaces;
    using global::TelnoRen.Model.Interfaces.Analysis;

    public class DataboxFilteringPipeline : IDisposable
    {
        private readonly IObservableList<IDataBoxVM> _availableDataBoxes;
        private bool _isDisposed;
        /// <summary>
        /// Holds both data box lifetime scopes and the materialised list, so disposing it ends the
        /// subscriptions and releases the scopes.
        /// </summary>
        private readonly CompositeDisposable _cds = new CompositeDisposable();

        public DataboxFilteringPipeline(ViewPort viewport, IObservableProperty<TimeLineState> takeState, IObservableProperty<TimeSpan> takeDuration, ViewModelLifeTimeScope viewModelLifeTimeScope, IAnalysisViewModeVM analysisViewModeVM, ISystemStateModel systemStateModel, IObservableList<AnalysisEntryWithToken> analysisEntriesPlayback, IObservableList<AnalysisEntryWithToken> analysisEntriesLive, ISchedulers schedulers)
        {
            // All argument checks run before any scope or subscription is created, so a failed
            // check leaves nothing behind to dispose.
            if (takeState == null)
            {
                throw new ArgumentNullException(nameof(takeState));
            }

            if (takeDuration == null)
            {
                throw new ArgumentNullException(nameof(takeDuration));
            }

            if (viewModelLifeTimeScope == null)
            {
                throw new ArgumentNullException(nameof(viewModelLifeTimeScope));
            }

            if (systemStateModel == null)
            {
                throw new ArgumentNullException(nameof(systemStateModel));
            }

            if (analysisEntriesPlayback == null)
            {
                throw new ArgumentNullException(nameof(analysisEntriesPlayback));
            }

            if (analysisEntriesLive == null)
            {
                throw new ArgumentNullException(nameof(analysisEntriesLive));
            }

            if (schedulers == null)
            {
                throw new ArgumentNullException(nameof(schedulers));
            }

            // Sorting by Name runs after the streams are merged, so boxes from all three sources
            // are interleaved alphabetically rather than grouped by source.
            IComparer<IDataBoxVM> comparer = SortExpressionComparer<IDataBoxVM>.Ascending(p => p.Name);

            // Re-evaluated on every AnalysisViewMode change; for example, switching to SlowMotion
            // emits DataBoxLayout.Large.
            var layoutObservable = analysisViewModeVM
                .WhenAnyValue(v => v.AnalysisViewMode)
                .Select(GetDataBoxLayout);

            // create fake playback analysis container for data boxes
            ILifetimeScope takeAnalysisLifetimeCdsPlayback = DataBoxVMFactory.CreateDataboxesLifetimeScope(takeState, takeDuration, viewModelLifeTimeScope, layoutObservable);
            // Kept in _cds so the playback scope outlives every box resolved from it and is
            // released only with the pipeline.
            _cds.Add(takeAnalysisLifetimeCdsPlayback);

            // add empty data boxes
            var filterObservableEmptyDataBoxes = DynamicData.ObservableChangeSet.Create<IDataBoxVM>(v =>
            {
                // One placeholder is created per subscription and is disposed through the returned
                // CompositeDisposable when that subscription ends.
                var emptyDataBox = new DataBoxEmptyVM(layoutObservable, schedulers);
                v.Add(emptyDataBox);
                return new CompositeDisposable(emptyDataBox);
            });

            // The predicate ignores the item and depends only on the state, so each state change
            // re-filters the whole set: the placeholder shows in Playback and PlaybackWithoutBalls
            // and is hidden otherwise.
            var filterObservableDataBoxes = filterObservableEmptyDataBoxes
                    .Filter(systemStateModel.SystemStateObservable.Select(e => { return new Func<IDataBoxVM, bool>(_ => e == SystemStateEnum.Playback || e == SystemStateEnum.PlaybackWithoutBalls); }));

            // Drops entries whose AnalysisEntry is null or already disposed, and passes the rest
            // only while the state is Playback.
            var playbackDataBoxChanges = analysisEntriesPlayback
                .Connect()
                .Filter(v => v.AnalysisEntry != null)
                .Filter(a => !a.AnalysisEntry.IsDisposed)
                .WhereNotNull()
                .Filter(systemStateModel.SystemStateObservable.Select(e => { return new Func<AnalysisEntryWithToken, bool>(_ => e == SystemStateEnum.Playback); }))
                .AddKey(v => v.GetHashCode())
                .TransformWithLock(entry =>
                {
                    // Each entry is keyed by its hash code for the keyed parallel transform, and
                    // RemoveKey afterwards turns the result back into a list change set.
                    return DataBoxVMFactory.CreateDataBox(
                        takeAnalysisLifetimeCdsPlayback,
                        $"Playback{viewport}",
                        entry.AnalysisEntry,
                        entry.Token);
                }, new ParallelisationOptions(ParallelType.Parallelise))
                .WhereNotNull()
                .RemoveKey()
                .DisposeManyWithLock() // data boxes created (above) and disposed when the upstream analysis entries are removed from the live or playback entry cache (by their release(...) methods)
                .Catch((ObjectDisposedException e) =>
                {
                    // Both handlers log the error and replace the stream with an empty, completed
                    // one, so this source sends no further changes for the rest of the pipeline's
                    // life.
                    Log.Collect.Error(e, $"Error in RX analysis entry => VM transform chain");
                    return Observable.Empty<IChangeSet<IDataBoxVM>>();
                })
                .Catch((Exception e) =>
                {
                    Log.Collect.Error(e, $"Error in RX analysis entry => VM transform chain");
                    return Observable.Empty<IChangeSet<IDataBoxVM>>();
                });

            // The live scope is fed a constant default TimeLineState and zero duration, whereas
            // the playback scope follows the take's state and duration.
            var takeAnalysisLifetimeCdsLive = DataBoxVMFactory.CreateDataboxesLifetimeScope(Observable.Return<TimeLineState>(default(TimeLineState)), Observable.Return<TimeSpan>(TimeSpan.Zero), viewModelLifeTimeScope, layoutObservable);
            _cds.Add(takeAnalysisLifetimeCdsLive);

            IObservable<IChangeSet<IDataBoxVM>> liveDataBoxChanges;
            // Only the primary viewport builds boxes from live entries. Other viewports get a
            // single empty change set so that Or still has a source to combine.
            if (viewport == ViewPort.Primary)
            {
                // Live boxes pass only in the PlaybackWithoutBalls state.
                liveDataBoxChanges = analysisEntriesLive
                    .Connect()
                    .Filter(a => !a.AnalysisEntry.IsDisposed)
                    .WhereNotNull()
                    .Filter(systemStateModel.SystemStateObservable.Select(e => { return new Func<AnalysisEntryWithToken, bool>(_ => e == SystemStateEnum.PlaybackWithoutBalls); }))
                    .AddKey(v => v.GetHashCode())
                    .TransformWithLock(analysisEntry =>
                    {
                        return DataBoxVMFactory.CreateDataBox(
                            takeAnalysisLifetimeCdsLive,
                            $"Live{viewport}",
                            analysisEntry.AnalysisEntry,
                            analysisEntry.Token);
                    }, new ParallelisationOptions(ParallelType.Parallelise))
                    .WhereNotNull()
                    .RemoveKey()
                    .DisposeManyWithLock() // data boxes created (above) and disposed when the upstream analysis entries are removed from the live or playback entry cache (by their release(...) methods)
                    .Catch((ObjectDisposedException e) =>
                    {
                        Log.Collect.Error(e, $"Error in RX analysis entry => VM transform chain");
                        return Observable.Empty<IChangeSet<IDataBoxVM>>();
                    })
                    .Catch((Exception e) =>
                    {
                        Log.Collect.Error(e, $"Error in RX analysis entry => VM transform chain");
                        return Observable.Empty<IChangeSet<IDataBoxVM>>();
                    });
            }
            else
            {
                liveDataBoxChanges = Observable.Return(ChangeSet<IDataBoxVM>.Empty);
            }

            // Or forms the union of the sources. In Playback the list holds the placeholder plus
            // the playback boxes; in PlaybackWithoutBalls it holds the placeholder plus the live
            // boxes (primary viewport only); in any other state it is empty.
            var analysisList = liveDataBoxChanges
                .Or(new[] { playbackDataBoxChanges, filterObservableDataBoxes })
                .Sort(comparer)
                .AsObservableList();

            // AsObservableList keeps the merged subscription alive and holds the current items; it
            // is added to _cds so that Dispose ends it.
            _availableDataBoxes = analysisList;
            _cds.Add(analysisList);
        }

        public IObservableList<IDataBoxVM> AvailableDataBoxes => _availableDataBoxes;

        public void Dispose()
        {
            // Repeated calls do nothing. The flag is set in finally, so even if disposal throws, a
            // later call will not try again.
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _cds.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        /// <summary>
        /// For example, Scorecard maps to Large and Comparison maps to Normal.
        /// </summary>
        private static DataBoxLayout GetDataBoxLayout(ViewMode viewMode)
        {
            return !GetShouldUseLargeDataBoxes(viewMode) ? DataBoxLayout.Normal : DataBoxLayout.Large;
        }

        private static bool GetShouldUseLargeDataBoxes(ViewMode viewMode)
        {
            switch (viewMode)
            {
                case ViewMode.TwoD:
                case ViewMode.ThreeD:
                    return false;
                case ViewMode.SlowMotion:
                    return true;
                case ViewMode.Comparison:
                    return false;
                case ViewMode.Overlap:
                    return false;
                case ViewMode.Scorecard:
                    return true;
                default:
                    // Any view mode not listed throws here, and the exception is raised inside the
                    // layout observable built in the constructor.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
