/*
 * Lets the user line up two recordings, A and B, by picking a bookmark type they share. Enable
 * flags are derived from the system state and the two active playback takes. The list of entries
 * is built from analysis A's bookmarks only when both takes have the same sport, and it is bound
 * to a read-only collection on the UI scheduler. Choosing an entry marks it and syncs playback on
 * that bookmark's time in each analysis; choosing the marked entry again, or null, clears the
 * marks and syncs both sides at zero. Messenger messages select an entry by index, and bookmark
 * changes in either analysis re-apply the current selection.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using DynamicData;
using DynamicData.Binding;
using DynamicData.Kernel;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Extensions.ObservableSelect;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads;
using SystemStateEnum = TelnoRen.Model.Interfaces.SystemStateEnum;
using ViewPort = MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort;

namespace TelnoRen.ViewModel.Analysis.Tools;

public class SyncToolVM : ReactiveObject, ISyncToolVM
{
    // Disposables
    private readonly DisposableGroup _subs;

    // Properties
    private ISyncToolEntryVM _selectedSyncType;
    /// <summary>
    /// True only while an entry is selected and CanSync holds.
    /// </summary>
    private readonly ReactiveUI.ObservableAsPropertyHelper<bool> _isSyncedProp;
    private readonly ReactiveUI.ObservableAsPropertyHelper<bool> _enableSyncButtonProp;
    private readonly ReactiveUI.ObservableAsPropertyHelper<bool> _canSyncProp;

    // Services
    private readonly AnalysisPlaybackModel _analysisPlaybackModel;
    private readonly IPlaybackModel _playbackModel;

    // Collections
    private readonly SourceList<ISyncToolEntryVM> _syncTypes = new();
    private readonly ReadOnlyObservableCollection<ISyncToolEntryVM> _syncTypesCollection;
    /// <summary>
    /// Lock shared by the list-binding pipeline and OnSynchronizeOnBookmarkMessage, so reading the
    /// bound collection by index does not interleave with a binding update.
    /// </summary>
    private readonly object _syncRoot = new();

    // Misc
    private bool _isDisposed;

    public SyncToolVM(
        ISystemStateModel systemStateModel,
        AnalysisPlaybackModel analysisPlaybackModel,
        IPlaybackModel playbackModel)
    {
        // The system state model is only needed to build the event observable below, so it is
        // checked here but not stored.
        ArgumentNullException.ThrowIfNull(systemStateModel);
        _analysisPlaybackModel = analysisPlaybackModel ?? throw new ArgumentNullException(nameof(analysisPlaybackModel));
        _playbackModel = playbackModel ?? throw new ArgumentNullException(nameof(playbackModel));

        _subs = new DisposableGroup();

        // Any emission from A's bookmark chain re-applies the current selection, keeping sync
        // points current when bookmarks change.
        _subs.Add(
            _analysisPlaybackModel
                .ActiveAnalysisA
                .SelectOpt(v => v.Bookmarks)
                .SelectOpt(v => v.Bookmarks)
                .Subscribe(
                    _ => HandleAnalysisChanged()));

        _subs.Add(
            _analysisPlaybackModel
                .ActiveAnalysisB
                .SelectOpt(v => v.Bookmarks)
                .SelectOpt(v => v.Bookmarks)
                .Subscribe(
                    _ => HandleAnalysisChanged()));

        Messenger.Default.Register<SynchronizeOnBookmarkMessage>(
            this,
            OnSynchronizeOnBookmarkMessage);

        // FromEvent has no starting value, so every CombineLatest built on it stays silent until
        // the first SystemStateChanged; until then EnableSyncButton and CanSync read false.
        var systemStateChanged =
            Observable
                .FromEvent<SystemStateEnum>(
                    h => systemStateModel.SystemStateChanged += h,
                    h => systemStateModel.SystemStateChanged -= h);

        // DistinctUntilChanged keeps a repeated take from re-triggering the checks below.
        var playbackTakeA = playbackModel.ActivePlaybackTakeA.Select(v => v?.Take).DistinctUntilChanged();
        var playbackTakeB = playbackModel.ActivePlaybackTakeB.Select(v => v?.Take).DistinctUntilChanged();

        var playbackTakeASportId = playbackTakeA.WhereNotDefault().Select(v => v.Entity.SportID).DistinctUntilChanged();
        var playbackTakeBSportId = playbackTakeB.WhereNotDefault().Select(v => v.Entity.SportID).DistinctUntilChanged();

        // CombineLatest keeps each side's last sport id, so it first emits once both sides have
        // had a take.
        var isSameSportTakeSelected =
            playbackTakeASportId
                .CombineLatest(playbackTakeBSportId, (a, b) => a == b)
                .DistinctUntilChanged();

        // Needs two different takes and a stopped system. For example, the same take (id 5) on
        // both sides gives false. On an error, Catch ends the stream and the property keeps its
        // last value.
        var canSync =
            systemStateChanged
                .CombineLatest(
                    playbackTakeA,
                    playbackTakeB,
                    (systemState, playbackTakeA, playbackTakeB)
                        => playbackTakeA is not null 
                               && playbackTakeB is not null
                               && playbackTakeA.Id != playbackTakeB.Id
                               && systemState == SystemStateEnum.Stopped)
                .ObserveOn(ThreadingDiscipline.UiScheduler)
                .DistinctUntilChanged()
                .Catch<bool, Exception>(e =>
                {
                    Log.VM.Error(e, "Error when determining whether to enable the sync button or not");
                    return Observable.Empty<bool>();
                });
        _enableSyncButtonProp = canSync.ToProperty(this, vm => vm.EnableSyncButton);

        // Adds the same-sport rule on top of canSync, so it can be false while the sync button is
        // enabled.
        var canSyncBoth =
            canSync
                .CombineLatest(
                    isSameSportTakeSelected,
                    (syncBtnEnabled, sameSportsSelected) =>
                        syncBtnEnabled && sameSportsSelected)
                .ObserveOn(ThreadingDiscipline.UiScheduler)
                .DistinctUntilChanged()
                .Catch<bool, Exception>(e =>
                {
                    Log.VM.Error(e, "Error when determining whether we can sync or not");
                    return Observable.Empty<bool>();
                });
        _canSyncProp = canSyncBoth.ToProperty(this, vm => vm.CanSync);

        // Switch drops the previous analysis' bookmark stream when A changes. When A becomes
        // empty, Where emits nothing, so the list keeps its last entries.
        var analysisWithBookmark =
            _analysisPlaybackModel
                .ActiveAnalysisA
                .Where(v => v.HasValue)
                .Select(v => v!.Value.Bookmarks)
                .Select(v => v.Bookmarks)
                .Switch();

        // The entries always come from A's bookmarks. When the sports differ, the list is emptied
        // in the same batch, so the binding sees one change set.
        _subs.Add(
            analysisWithBookmark
                .CombineLatest(
                    isSameSportTakeSelected,
                    (bookmarks, isSameSport) =>
                        (bookmarks, isSameSport))
                .Subscribe(
                    v =>
                    {
                        _syncTypes.Edit(l =>
                        {
                            l.Clear();
                            if (v.isSameSport)
                            {
                                foreach (var q in v.bookmarks)
                                {
                                    l.Add(new SyncToolEntryVM(q));
                                }
                            }
                        });
                    }));

        // Changes reach the bound collection on the UI scheduler and under _syncRoot.
        _subs.Add(
            _syncTypes
                .Connect()
                .ObserveOn(ThreadingDiscipline.UiScheduler)
                .Synchronize(_syncRoot)
                .Bind(out _syncTypesCollection)
                .Subscribe());

        // Clearing the selection goes through the setter, which calls ResetSync and syncs both
        // sides at zero.
        _subs.Add(
            canSyncBoth
                .Subscribe(
                    v =>
                    {
                        if (!v)
                        {
                            // You can't select something unless its enabled
                            SelectedSyncType = null;
                        }
                    }));
        

        _isSyncedProp = 
            this
                .WhenAnyValue(vm => vm.SelectedSyncType)
                .Select(v => v != null)
                .CombineLatest(
                    canSyncBoth,
                    (a, b) =>
                        a && b)
                .Catch<bool, Exception>(e =>
                {
                    Log.VM.Error(e, "Error when determining whether the recordings are synced or not");
                    return Observable.Empty<bool>();
                })
                .ToProperty(this, vm => vm.IsSynced);
    }

    public bool IsSynced =>
        _isSyncedProp.Value;

    public bool EnableSyncButton =>
        _enableSyncButtonProp.Value;

    public bool CanSync =>
        _canSyncProp.Value;
    
    /// <summary>
    /// The stored value can differ from the value passed in. Passing the entry that is already
    /// marked stores null instead, which makes selection a toggle.
    /// </summary>
    public ISyncToolEntryVM SelectedSyncType
    {
        get => _selectedSyncType;
        set
        {
            // IsSelected is read before any marks change, so only an entry that was already marked
            // takes this path.
            if (value is SyncToolEntryVM { IsSelected: true })
            {
                ResetSync();
                value = null;
            }
            else
            {
                if (value is SyncToolEntryVM syncToolEntryVM)
                {
                    foreach (var syncTypes in SyncTypes)
                    {
                        // Every entry whose BookmarkTypeID matches is marked and all others are
                        // unmarked. Two entries with the same type id would both be marked.
                        syncTypes.IsSelected =
                            syncTypes
                                .BookmarkTypeID
                                .Equals(syncToolEntryVM.BookmarkTypeID);
                    }

                    SyncVideoPlayback(new Guid(syncToolEntryVM.BookmarkTypeID));
                }
                else
                {
                    ResetSync();
                }
            }

            // Runs after the side effects, so the sync has already been applied when listeners are
            // notified.
            this.RaiseAndSetIfChanged(ref _selectedSyncType, value);
        }
    }

    public ReadOnlyObservableCollection<ISyncToolEntryVM> SyncTypes =>
        _syncTypesCollection;

    /// <summary>
    /// Can be called more than once. The flag is set in finally, so a dispose that throws is not
    /// repeated.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _enableSyncButtonProp.Dispose();
            _isSyncedProp.Dispose();
            _canSyncProp.Dispose();
            _subs.Dispose();
            _syncTypes.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Re-syncs on the selected type against the new bookmark times and leaves the marks unchanged.
    /// </summary>
    private void HandleAnalysisChanged()
    {
        if (SelectedSyncType != null)
        {
            SyncVideoPlayback(new Guid(SelectedSyncType.BookmarkTypeID));
        }
    }

    /// <summary>
    /// A message index outside the list clears the selection rather than throwing. For example,
    /// with 3 entries, index 3 logs a warning and resets sync.
    /// </summary>
    private void OnSynchronizeOnBookmarkMessage(SynchronizeOnBookmarkMessage m)
    {
        lock (_syncRoot) // There's no real need to lock, as this is running on the GUI thread anyway, might change that in the future though
        {
            if (m.BookmarkIndex < 0 || _syncTypesCollection.Count <= m.BookmarkIndex)
            {
                Log.VM.Warn($"Unable to sync on bookmark {m.BookmarkIndex} as there are only {_syncTypesCollection.Count} bookmarks");
                SelectedSyncType = null;
                return;
            }

            SelectedSyncType = _syncTypesCollection[m.BookmarkIndex];
        }
    }

    /// <summary>
    /// Zero offsets on both sides, which clears any alignment set before.
    /// </summary>
    private void ResetSync()
    {
        foreach (var syncTypes in SyncTypes)
        {
            syncTypes.IsSelected = false;
        }

        _playbackModel.Sync(
            new SyncInfo
            {
                SyncPointA = TimeSpan.Zero,
                SyncPointB = TimeSpan.Zero,
            });
    }

    /// <summary>
    /// A bookmark missing from one side falls back to zero on that side. For example, A at 2.5 s
    /// and B missing gives SyncInfo(2.5 s, 0).
    /// </summary>
    private void SyncVideoPlayback(Guid bookmarkTypeGuid)
    {
        // Get which bookmark to sync on
        TimeSpan leftBookmarkTime = TimeSpan.Zero;
        TimeSpan rightBookmarkTime = TimeSpan.Zero;

        ITakeAnalysis? viewAAnalysis = _analysisPlaybackModel.TryGetAnalysis(ViewPort.A).ValueOrDefault();
        if (viewAAnalysis is not null)
        {
            leftBookmarkTime = viewAAnalysis.Bookmarks.TryGetBookmark(bookmarkTypeGuid) ?? TimeSpan.Zero;
        }

        ITakeAnalysis? viewBAnalysis = _analysisPlaybackModel.TryGetAnalysis(ViewPort.B).ValueOrDefault();
        if (viewBAnalysis is not null)
        {
            rightBookmarkTime = viewBAnalysis.Bookmarks.TryGetBookmark(bookmarkTypeGuid) ?? TimeSpan.Zero;
        }

        // Sync only runs when both analyses exist; otherwise the playback alignment is left as it
        // was.
        if (viewAAnalysis != null && viewBAnalysis != null)
        {
            _playbackModel.Sync(new SyncInfo(leftBookmarkTime, rightBookmarkTime));
        }
    }
}
