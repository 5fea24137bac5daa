/*
 * Picks, for one camera viewport, which analysis entry and sub-view fills each data box slot, and
 * keeps that choice current as the system state, the analysis view mode, the saved GUI layout and
 * the live and playback entry lists change. The constructor wires these sources into one reactive
 * pipeline. Entries are merged into AllEntries, a per-slot selection is computed on every change,
 * and the result is published as EntryForSlot keyed by slot index. Each recomputation may also
 * seed the GUI layout settings when they hold nothing for the current mode, viewport and view
 * mode. Both published collections are held in a composite disposable that Dispose releases once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using MelraLin.Utils.Extensions;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.ProgramSettings.Gui;
using TelnoRen.Model.ProgramSettings.Program;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Windows.DebugViewer;

namespace TelnoRen.ViewModel.Analysis.DataBoxes
{
    public class DataBoxSlots : System.IDisposable
    {
        private bool _isDisposed;
        /// <summary>
        /// Owns AllEntries and EntryForSlot; disposing it tears down the subscriptions the
        /// constructor builds.
        /// </summary>
        private readonly CompositeDisposable _cds = new CompositeDisposable();
        private const bool SyncViewPorts = false;

        public DataBoxSlots(
            ViewPort viewport,
            ISystemStateModel systemStateModel,
            IAnalysisViewModeVM analysisViewModeVM,
            TelnoRen.Model.ProgramSettings.ISettingsModel settingsModel,
            IObservableList<AnalysisEntryWithToken> analysisEntriesPlayback,
            IObservableList<AnalysisEntryWithToken> analysisEntriesLive)
        {
            if (systemStateModel == null)
            {
                throw new ArgumentNullException(nameof(systemStateModel));
            }

            if (analysisViewModeVM == null)
            {
                throw new ArgumentNullException(nameof(analysisViewModeVM));
            }

            // Must be set before the pipelines below run, because their lambdas and the slot count
            // read _viewport.
            _viewport = viewport;

            // Repeated states are dropped so downstream lists and modes only recompute on a real
            // state change; the default box list below is emitted only for Live or Playback, so
            // Grid leaves the previous list in place.
            var systemStateObservable = systemStateModel.SystemStateObservable.DistinctUntilChanged();


            // Data box list depends on SystemState. Calculate here so it can be shared.
            var dataBoxLists = systemStateObservable
                .Where(v => v == SystemStateEnum.Live || v == SystemStateEnum.Playback)
                .Select(v => v == SystemStateEnum.Live ? DefaultDataBoxLists.ForLiveState : DefaultDataBoxLists.ForPlaybackState)
                .DistinctUntilChanged(new EnumerableSequenceEqualsComparer<IReadOnlyList<DataBoxType>, DataBoxType>());

            // Grid and any unlisted state map to DataBoxMode.Grid, so user layout entries are
            // matched against that mode outside Live and Playback.
            var dataBoxMode = systemStateObservable.Select(GetDataBoxMode).DistinctUntilChanged();

            // Layout updates arrive only through the Saved event, so StartWith seeds the current
            // layout and gives CombineLatest a value before the first save.
            var userPreferredDataBoxes = Observable
                .FromEvent<GuiSettings>(
                    h => ((TelnoRen.Model.ProgramSettings.SettingsFile<GuiSettings>)settingsModel.Gui).Saved += h,
                    h => ((TelnoRen.Model.ProgramSettings.SettingsFile<GuiSettings>)settingsModel.Gui).Saved -= h)
                .Select(v => v.Layout.CustomDataBoxLayout)
                .StartWith(settingsModel.Gui.Layout.CustomDataBoxLayout)
                .DistinctUntilChanged(new EnumerableSequenceEqualsComparer<List<DataBoxLayoutEntry>, DataBoxLayoutEntry>());

            var viewMode = analysisViewModeVM
                .WhenAnyValue(v => v.AnalysisViewMode)
                .DistinctUntilChanged();

            // CombineLatest emits only once all three sources have produced a value; the result
            // holds only the layout entries for this viewport in the current mode and view mode.
            var userPreferredDataBoxesForViewport = userPreferredDataBoxes
                .CombineLatest(
                    dataBoxMode,
                    viewMode,
                    (userPreference, dataBoxMode, viewMode) =>
                        userPreference
                            .Where(x => x.DataBoxMode == dataBoxMode)
                            .Where(x => x.ViewMode == viewMode)
                            .Where(x => x.ViewportIndex == (int) _viewport)
                            .ToList())
                .DistinctUntilChanged(new EnumerableSequenceEqualsComparer<List<DataBoxLayoutEntry>, DataBoxLayoutEntry>());

            // Only two viewports are supported: the left camera gets 4 slots, the right or down
            // camera 2, and any other viewport throws here.
            var numberOfDataBoxesForViewport =
                _viewport == ViewPort.LeftPrimaryCamera ? 4
                : _viewport == ViewPort.RightOrDownPrimaryCamera ? 2
                : throw new ArgumentOutOfRangeException();

            // All data box entries based on system state and viewport

            // Playback entries are updated as long as not disposed. However, have to filter out Live+AllOptionalAnalysis
            // because live data is the source for them.
            var playbackEntries = analysisEntriesPlayback
                .Connect()
                .Filter(v => v.AnalysisEntry != null)
                .Filter(a => !a.AnalysisEntry!.IsDisposed)
                .WhereNotNull()
                .Filter(systemStateModel.SystemStateObservable.Select(e => (Func<AnalysisEntryWithToken, bool>)(_ => e == SystemStateEnum.Playback)));

            // Live entries are also updated as long as not disposed.
            var liveEntries = _viewport switch
            {
                ViewPort.LeftPrimaryCamera => analysisEntriesLive.Connect()
                    .Filter(a => !a.AnalysisEntry!.IsDisposed)
                    .WhereNotNull()
                    .Filter(systemStateModel.SystemStateObservable.Select(e => (Func<AnalysisEntryWithToken, bool>)(_ => e == SystemStateEnum.Live))),
                _ => Observable.Return(ChangeSet<AnalysisEntryWithToken>.Empty)
            };

            // Live entries are only fed to the left camera; other viewports get an empty change
            // set, so their AllEntries holds playback entries only.
            AllEntries = liveEntries.Or(playbackEntries).AsObservableList();
            _cds.Add(AllEntries);

            // Selecting entries for each slot
            var entryForSlot = AllEntries.Connect()
                .ToCollection().CombineLatest(
                    dataBoxLists,
                    userPreferredDataBoxesForViewport,
                    (analysisEntries, defaultDataBoxes, userPreferredDataBoxes) =>
                    {
                        // Select entries for all slots (collapse)
                        var dataBoxes = GetDataBoxesByUserPreferenceOrDefaultList(
                            userPreferredDataBoxes,
                            defaultDataBoxes,
                            analysisEntries,
                            dataBoxCount: numberOfDataBoxesForViewport);

                        // ToArray enumerates the lazy selection exactly once, so the selection
                        // runs once per emission and the same slot array serves both the settings
                        // update and the returned value.
                        var indexDataBoxTuple = dataBoxes.Select((entry, index) => (Index: index, entry)).ToArray();

                        // Synchronize the collapsed selection to the user preferences
                        UpdatePreferredDataBoxesWithDefaultIfEmpty(systemStateModel, analysisViewModeVM, settingsModel, analysisEntries, indexDataBoxTuple);

                        return indexDataBoxTuple;
                    })
                .CreateChangeSetFromCollection(v => v.Index, new ValueComparer<(int Index, AnalysisEntryAndSubView)>(v => v.Item2)).Transform(v => v.Item2);

            // Keyed by slot index, so subscribers see per-slot changes rather than a whole new
            // list.
            EntryForSlot = entryForSlot.AsObservableCache();
            _cds.Add(EntryForSlot);
        }

        private void UpdatePreferredDataBoxesWithDefaultIfEmpty(
            ISystemStateModel systemStateModel,
            IAnalysisViewModeVM analysisViewModeVM,
            TelnoRen.Model.ProgramSettings.ISettingsModel settingsModel,
            IReadOnlyCollection<AnalysisEntryWithToken> analysisEntries,
            (int, AnalysisEntryAndSubView)[] orderedAnalysisEntries)
        {
            // Unlike GetDataBoxMode, every state other than Live maps to Playback here, Grid
            // included.
            var dataBoxMode = systemStateModel.SystemState == SystemStateEnum.Live ? DataBoxMode.Live : DataBoxMode.Playback;

            // Seeding happens only when the saved layout has no entry at all for this mode,
            // viewport and view mode; once any exists, user choices are left untouched.
            var alreadyExistsInEntireLayout = settingsModel.Gui.Layout.CustomDataBoxLayout.Any(dataBox => dataBox.DataBoxMode == dataBoxMode && dataBox.ViewportIndex == (int)_viewport
                                                                                                 && dataBox.ViewMode == analysisViewModeVM.AnalysisViewMode);


            var emptyForDataViewPort = !analysisEntries.Any();
            if (!alreadyExistsInEntireLayout && !emptyForDataViewPort)
            {
                // One layout entry is written per available analysis entry, not per slot, so
                // entries that got no slot are stored too.
                foreach (var analysisEntry in analysisEntries)
                {
                    // For an entry not placed in any slot, FirstOrDefault yields the default
                    // tuple, so its slot index becomes 0 and its sub-view null.
                    var orderedEntry = orderedAnalysisEntries.FirstOrDefault(f => f.Item2.AnalysisEntry == analysisEntry);

                    var dataBoxEntry = new DataBoxLayoutEntry(analysisViewModeVM.AnalysisViewMode, dataBoxMode, (int)_viewport, orderedEntry.Item1, analysisEntry!.AnalysisEntry?.Type ?? DataBoxType.NotAssigned, orderedEntry.Item2.SubView);
                    settingsModel.Gui.Layout.SetDataBoxSelection(dataBoxEntry);
                }
            }
        }

        /// <summary>
        /// Used as a method group by the constructor to turn each system state into the data box
        /// mode that layout entries are filtered by.
        /// </summary>
        public static DataBoxMode GetDataBoxMode(SystemStateEnum systemState)
        {
            return systemState switch
            {
                SystemStateEnum.Live => DataBoxMode.Live,
                SystemStateEnum.Playback => DataBoxMode.Playback,
                SystemStateEnum.Grid => DataBoxMode.Grid,
                _ => DataBoxMode.Grid
            };
        }

        public IObservableList<AnalysisEntryWithToken> AllEntries { get; }
        public IObservableCache<AnalysisEntryAndSubView, int> EntryForSlot { get; }

        private readonly ViewPort _viewport;

        /// <summary>
        /// Fills slots 0 to dataBoxCount-1 in order, taking the user's preference for a slot when
        /// one exists and otherwise the next default type. Example with 4 slots, defaults A,B,C,D,
        /// a preference C at slot 1 and entries of types A,B,C: the queue becomes A,B, giving A, C,
        /// B, then a NotAssigned lookup.
        /// </summary>
        private IEnumerable<AnalysisEntryAndSubView> GetDataBoxesByUserPreferenceOrDefaultList(
            List<DataBoxLayoutEntry> userPreferredDataBoxes,
            IReadOnlyList<DataBoxType> defaultDataBoxTypesInput,
            IReadOnlyCollection<AnalysisEntryWithToken> availableAnalysisEntries,
            int dataBoxCount)
        {
            // The iterator is lazy, so this counter increments when enumeration starts, not when
            // the method is called.
            PerformanceCounters.IncNumTimesSelectionRan(_viewport);

            // Types the user already placed are removed so the same type is not shown twice, and
            // types with no available entry are dropped so the queue holds only usable defaults.
            var defaultDataBoxTypes = defaultDataBoxTypesInput
                .Except(userPreferredDataBoxes.Select(x => x.DataBoxType))
                .Where(type => availableAnalysisEntries.Any(x => x.AnalysisEntry!.Type == type))
                .ToList();

            var defaultDataBoxTypesStack = new Queue<DataBoxType>(defaultDataBoxTypes.ToList());

            AnalysisEntryWithToken GetNextAvailableDefault()
            {
                // When the queue is empty the lookup falls back to an entry of type NotAssigned;
                // if none exists the slot gets a null entry.
                var dataBoxType = defaultDataBoxTypesStack.Count > 0 ? defaultDataBoxTypesStack.Dequeue() : DataBoxType.NotAssigned;
                return availableAnalysisEntries.FirstOrDefault(x => x.AnalysisEntry!.Type == dataBoxType);
            }

            for (var i = 0; i < dataBoxCount; i++)
            {
                // If several preferences share an index, only the first one counts.
                var userPreferenceDataBoxEntry = userPreferredDataBoxes.FirstOrDefault(x => x.DataBoxIndex == i);
                if (userPreferenceDataBoxEntry == null)
                {
                    // Slots without a preference carry no sub-view.
                    yield return new AnalysisEntryAndSubView(GetNextAvailableDefault(), subView: null);
                    continue;
                }

                // If not exist, use 'NotAssigned'. Contract is that there should always be an option to display,
                // therefore we should default and fallback to NotAssigned.
                var entry = availableAnalysisEntries.FirstOrDefault(x => x.AnalysisEntry.Type == userPreferenceDataBoxEntry.DataBoxType) ?? GetNextAvailableDefault();

                yield return new AnalysisEntryAndSubView(entry, userPreferenceDataBoxEntry.SelectedSubView);
            }
        }

        /// <summary>
        /// Slot value compared by content so unchanged slots can be recognised between
        /// recomputations.
        /// </summary>
        public readonly struct AnalysisEntryAndSubView : IEquatable<AnalysisEntryAndSubView>
        {
            public AnalysisEntryAndSubView(AnalysisEntryWithToken analysisEntry, string subView)
            {
                AnalysisEntry = analysisEntry;
                SubView = subView;
            }

            public AnalysisEntryWithToken AnalysisEntry { get; }
            public string SubView { get; }

            public bool Equals(AnalysisEntryAndSubView other)
            {
                // The entry is compared with object.Equals and the sub-view with string equality,
                // so two nulls are equal.
                return Equals(AnalysisEntry, other.AnalysisEntry) && SubView == other.SubView;
            }

            public override bool Equals(object? obj)
            {
                return obj is AnalysisEntryAndSubView other && Equals(other);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    // Unchecked lets the multiply by 397 wrap on overflow instead of throwing;
                    // null members hash as 0.
                    return ((AnalysisEntry != null ? AnalysisEntry.GetHashCode() : 0) * 397) ^ (SubView != null ? SubView.GetHashCode() : 0);
                }
            }

            public static bool operator ==(AnalysisEntryAndSubView left, AnalysisEntryAndSubView right)
            {
                return left.Equals(right);
            }

            public static bool operator !=(AnalysisEntryAndSubView left, AnalysisEntryAndSubView right)
            {
                return !left.Equals(right);
            }
        }

        public void Dispose()
        {
            // Repeat calls return at once, so Dispose is idempotent.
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
                // Set in finally so the object counts as disposed even if disposing the
                // subscriptions throws, and a later call does not try again.
                _isDisposed = true;
            }
        }
    }
}
