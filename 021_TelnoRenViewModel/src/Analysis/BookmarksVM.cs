/*
 * Keeps two sets of six bookmark markers, one set for viewport A and one for B, and rebuilds a set
 * whenever that viewport's analysis bookmarks, the playback durations, the take offset or the sync
 * state change. Edits go the other way: SetBookmarks removes the stored timeline offset and hands
 * the times to the analysis playback model on a background task, asking the user whether to reset
 * if that fails. The lock state flips on a messenger message and is relocked on some system state
 * changes. Drag state is passed on to the playback model and raised as events. Dispose releases
 * the Rx subscriptions, the property helpers, the commands and the system state handler.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DynamicData.Kernel;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Extensions.ObservableSelect;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.Model.Analysis;
using ObservableExtensions = TelnoRen.Utilities.ObservableExtensions;
using ViewPort = MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort;
using SystemStateEnum = TelnoRen.Model.Interfaces.SystemStateEnum;

namespace TelnoRen.ViewModel.Analysis;

public sealed partial class BookmarksVM : ReactiveObject, IBookmarksVM
{
    private readonly IPlaybackModel _playbackModel;
    private readonly AnalysisPlaybackModel _analysisPlaybackModel;
    private bool _isDragging;
    private bool _isUnlocked;
    /// <summary>
    /// Last take offset given to UpdateBookmarks for B; SetBookmarks subtracts it. It stays zero
    /// until the first update.
    /// </summary>
    private TimeSpan _timeLineOffsetB;
    /// <summary>
    /// Same as the B offset but for viewport A.
    /// </summary>
    private TimeSpan _timeLineOffsetA;
    private readonly ISystemStateModel _systemStateModel;

    /// <summary>
    /// Holds the Rx subscriptions made in the constructor so that Dispose can end them together.
    /// </summary>
    private readonly DisposableGroup _subscriptions = [];
    private readonly ReactiveCommand<bool, Unit> _resetBookmarksB;
    private readonly ReactiveCommand<bool, Unit> _resetBookmarksA;

    private readonly ObservableAsPropertyHelper<bool> _showMarkersAProp;
    private readonly ObservableAsPropertyHelper<bool> _showMarkersBProp;
    /// <summary>
    /// Makes a second Dispose call return at once.
    /// </summary>
    private bool _isDisposed;

    public BookmarksVM(
        IPlaybackVM playbackVM,
        IPlaybackModel playbackModel,
        AnalysisPlaybackModel analysisPlaybackModel,
        ISystemStateModel systemStateModel,
        IAnalysisViewModeModel analysisViewModeModel,
        ISchedulers schedulers
    )
    {
        ArgumentNullException.ThrowIfNull(analysisViewModeModel);
        ArgumentNullException.ThrowIfNull(schedulers);
        Playback = playbackVM ?? throw new ArgumentNullException(nameof(playbackVM));
        _playbackModel = playbackModel ?? throw new ArgumentNullException(nameof(playbackModel));
        _analysisPlaybackModel = analysisPlaybackModel ?? throw new ArgumentNullException(nameof(analysisPlaybackModel));
        _systemStateModel = systemStateModel ?? throw new ArgumentNullException(nameof(systemStateModel));

        // Placeholder markers built from a default bookmark list and a zero offset, so bindings
        // see non-null markers before the first update. The first argument picks the slot, 0 to 5.
        MarkerA1 = new BookmarkMarkerVM(0, default, default, false);
        MarkerA2 = new BookmarkMarkerVM(1, default, default, false);
        MarkerA3 = new BookmarkMarkerVM(2, default, default, false);
        MarkerA4 = new BookmarkMarkerVM(3, default, default, false);
        MarkerA5 = new BookmarkMarkerVM(4, default, default, false);
        MarkerA6 = new BookmarkMarkerVM(5, default, default, false);
        MarkerB1 = new BookmarkMarkerVM(0, default, default, false);
        MarkerB2 = new BookmarkMarkerVM(1, default, default, false);
        MarkerB3 = new BookmarkMarkerVM(2, default, default, false);
        MarkerB4 = new BookmarkMarkerVM(3, default, default, false);
        MarkerB5 = new BookmarkMarkerVM(4, default, default, false);
        MarkerB6 = new BookmarkMarkerVM(5, default, default, false);

        // StartWith gives CombineLatest a first value, because CombineLatest emits only once every
        // source has emitted; without it no marker update would happen until the first SyncChanged
        // event.
        var syncChanged = Observable.FromEvent(
                h => playbackModel.SyncChanged += h,
                h => playbackModel.SyncChanged -= h
            )
            .StartWith(Unit.Default);

        // When there is no active analysis or it has no bookmarks, the optional chain falls back
        // to the default BookmarkList, whose IsDefault is then passed to the markers.
        var bookmarksA = _analysisPlaybackModel.ActiveAnalysisA
            .SelectOpt(v => v.Bookmarks)
            .SelectOpt(v => v.Bookmarks)
            .ValueOr(default(BookmarkList));

        // Both durations are discarded and act only as triggers: a change to any of the five
        // sources rebuilds the A markers with the latest offset.
        _subscriptions.Add(
            bookmarksA.CombineLatest(
                    _playbackModel.Duration,
                    _playbackModel.DurationTakeA,
                    _playbackModel.OffsetTakeA,
                    syncChanged,
                    (bookmarks, _, _, offsetTakeA, _) =>
                    {
                        UpdateBookmarks(ViewPort.A, bookmarks, offsetTakeA);
                        return Unit.Default;
                    })
                .SubCatchLog());

        // Same fallback as for A: a missing analysis or bookmark set gives the default
        // BookmarkList.
        var bookmarksB = _analysisPlaybackModel.ActiveAnalysisB
            .SelectOpt(v => v.Bookmarks)
            .SelectOpt(v => v.Bookmarks)
            .ValueOr(default(BookmarkList));

        // Mirrors the A pipeline, using B's duration and offset.
        _subscriptions.Add(
            bookmarksB.CombineLatest(
                    _playbackModel.Duration,
                    _playbackModel.DurationTakeB,
                    _playbackModel.OffsetTakeB,
                    syncChanged,
                    (bookmarks, _, _, offsetTakeB, _) =>
                    {
                        UpdateBookmarks(ViewPort.B, bookmarks, offsetTakeB);
                        return Unit.Default;
                    })
                .SubCatchLog());

        // Detached again in Dispose.
        _systemStateModel.SystemStateChanged += HandleSystemStateChanged;

        // The field is already false, so no property change is raised. The setter still invokes
        // IsOpenChanged, but nothing can be subscribed yet.
        IsUnlocked = false;

        // Each toggle message flips the lock, so two messages in a row leave it unchanged.
        Messenger.Default.Register<ToggleBookmarkLockMessage>(this, _ => IsUnlocked = !IsUnlocked);

        // The command body is empty; the reset runs in the subscription below. Can-execute follows
        // whether analysis A exists and is observed on the UI dispatcher, because it drives
        // CanExecuteChanged for the view.
        _resetBookmarksA = ReactiveCommand.Create<bool>(_ => { },
            _analysisPlaybackModel.ActiveAnalysisA.Select(v => v.HasValue).ObserveOn(schedulers.UiDispatcher));

        // WithLatestFrom pairs each execution with the current analysis A, and WhereHasValue drops
        // executions when there is none. The bool parameter is ignored.
        _subscriptions.Add(_resetBookmarksA
            .WithLatestFrom(_analysisPlaybackModel.ActiveAnalysisA, (_, a) => a)
            .WhereHasValue()
            .SubCatchLog(v => v.Bookmarks.ResetBookmarks()));

        // Same as the A command, with its can-execute tied to analysis B.
        _resetBookmarksB = ReactiveCommand.Create<bool>(_ => { },
            _analysisPlaybackModel.ActiveAnalysisB.Select(v => v.HasValue).ObserveOn(schedulers.UiDispatcher));

        _subscriptions.Add(_resetBookmarksB
            .WithLatestFrom(_analysisPlaybackModel.ActiveAnalysisB, (_, a) => a)
            .WhereHasValue()
            .SubCatchLog(v => v.Bookmarks.ResetBookmarks()));

        // True when the active playback take A exists and holds a take; a null playback take gives
        // false.
        _showMarkersAProp = _playbackModel.ActivePlaybackTakeA
            .Select(v => v?.Take != null)
            .ToProperty(this, vm => vm.ShowMarkersA);
        // Markers for B show only if B has a take and the view mode is one of the two dual modes (Compare, Overlay),
        // so B's markers stay hidden in single view.
        _showMarkersBProp = _playbackModel.ActivePlaybackTakeB
            .Select(v => v?.Take != null)
            .CombineLatest(analysisViewModeModel.AnalysisViewMode,
                (takeNotNull, viewMode) =>
                    takeNotNull &&
                    (viewMode == MotionCatalyst.Settings.Gui.ViewMode.Compare ||
                     viewMode == MotionCatalyst.Settings.Gui.ViewMode.Overlay))
            .ToProperty(this, vm => vm.ShowMarkersB);
    }

    public IPlaybackVM Playback
    {
        get;
        set;
    }

    /// <summary>
    /// Exposes the reset command as ICommand so the view can bind to it.
    /// </summary>
    public ICommand ResetBookmarksA => _resetBookmarksA;

    public ICommand ResetBookmarksB => _resetBookmarksB;

    [Reactive]
    [ExcludeFromCodeCoverage]
    public partial IBookmarkMarkerVM MarkerA1 { get; private set; }

    [Reactive]
    [ExcludeFromCodeCoverage]
    public partial IBookmarkMarkerVM MarkerA2 { get; private set; }

    [Reactive]
    [ExcludeFromCodeCoverage]
    public partial IBookmarkMarkerVM MarkerA3 { get; private set; }

    [Reactive]
    [ExcludeFromCodeCoverage]
    public partial IBookmarkMarkerVM MarkerA4 { get; private set; }

    [Reactive]
    [ExcludeFromCodeCoverage]
    public partial IBookmarkMarkerVM MarkerA5 { get; private set; }

    [Reactive]
    [ExcludeFromCodeCoverage]
    public partial IBookmarkMarkerVM MarkerA6 { get; private set; }

    [Reactive]
    [ExcludeFromCodeCoverage]
    public partial IBookmarkMarkerVM MarkerB1 { get; private set; }

    [Reactive]
    [ExcludeFromCodeCoverage]
    public partial IBookmarkMarkerVM MarkerB2 { get; private set; }

    [Reactive]
    [ExcludeFromCodeCoverage]
    public partial IBookmarkMarkerVM MarkerB3 { get; private set; }

    [Reactive]
    [ExcludeFromCodeCoverage]
    public partial IBookmarkMarkerVM MarkerB4 { get; private set; }

    [Reactive]
    [ExcludeFromCodeCoverage]
    public partial IBookmarkMarkerVM MarkerB5 { get; private set; }

    [Reactive]
    [ExcludeFromCodeCoverage]
    public partial IBookmarkMarkerVM MarkerB6 { get; private set; }

    public event Action<bool>? IsOpenChanged;

    /// <summary>
    /// Disposes the property helpers, the subscriptions, the state handler and the commands, in
    /// that order.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _showMarkersAProp.Dispose();
            _showMarkersBProp.Dispose();

            _subscriptions.Dispose();

            _systemStateModel.SystemStateChanged -= HandleSystemStateChanged;

            _resetBookmarksA.Dispose();
            _resetBookmarksB.Dispose();
        }
        finally
        {
            // The flag is set in finally, so once a dispose attempt has run, later calls return
            // early even if a step threw.
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Replaces all six markers of one viewport with new instances instead of changing the old
    /// ones, so each reactive property raises a change. It stores the offset for SetBookmarks.
    /// Example: offset 2 s is stored here, and a later SetBookmarks for a bookmark at 5 s sends 3
    /// s.
    /// </summary>
    private void UpdateBookmarks(ViewPort viewPort, BookmarkList bookmarks, TimeSpan timeLineOffset)
    {
        switch (viewPort)
        {
            case ViewPort.A:
                _timeLineOffsetA = timeLineOffset;
                MarkerA1 = new BookmarkMarkerVM(0, bookmarks, timeLineOffset, bookmarks.IsDefault);
                MarkerA2 = new BookmarkMarkerVM(1, bookmarks, timeLineOffset, bookmarks.IsDefault);
                MarkerA3 = new BookmarkMarkerVM(2, bookmarks, timeLineOffset, bookmarks.IsDefault);
                MarkerA4 = new BookmarkMarkerVM(3, bookmarks, timeLineOffset, bookmarks.IsDefault);
                MarkerA5 = new BookmarkMarkerVM(4, bookmarks, timeLineOffset, bookmarks.IsDefault);
                MarkerA6 = new BookmarkMarkerVM(5, bookmarks, timeLineOffset, bookmarks.IsDefault);
                break;
            case ViewPort.B:
                _timeLineOffsetB = timeLineOffset;
                MarkerB1 = new BookmarkMarkerVM(0, bookmarks, timeLineOffset, bookmarks.IsDefault);
                MarkerB2 = new BookmarkMarkerVM(1, bookmarks, timeLineOffset, bookmarks.IsDefault);
                MarkerB3 = new BookmarkMarkerVM(2, bookmarks, timeLineOffset, bookmarks.IsDefault);
                MarkerB4 = new BookmarkMarkerVM(3, bookmarks, timeLineOffset, bookmarks.IsDefault);
                MarkerB5 = new BookmarkMarkerVM(4, bookmarks, timeLineOffset, bookmarks.IsDefault);
                MarkerB6 = new BookmarkMarkerVM(5, bookmarks, timeLineOffset, bookmarks.IsDefault);
                break;
            default:
                // Any ViewPort value other than A or B throws from inside the CombineLatest
                // selector.
                throw new ArgumentOutOfRangeException(nameof(viewPort), viewPort, null);
        }
    }

    private void HandleSystemStateChanged(SystemStateEnum currentstate)
    {
        switch (currentstate)
        {
            // Entering analysis (Playback) or display (Initialized, no take) always relocks the markers. Capture leaves the lock as
            // it is, and any other state throws.
            case SystemStateEnum.Playback or SystemStateEnum.Initialized:
                IsUnlocked = false;
                break;
            case SystemStateEnum.Capture:
                //dev null
                break;
            default:
                // The handler runs inside the SystemStateChanged event, so this exception goes to
                // whatever raised that event.
                throw new ArgumentOutOfRangeException(nameof(currentstate));
        }
    }

    /// <summary>
    /// Read the latest values pushed into the helpers by the take and view mode streams.
    /// </summary>
    public bool ShowMarkersA => _showMarkersAProp.Value;
    public bool ShowMarkersB => _showMarkersBProp.Value;

    /// <summary>
    /// Passes the dragged position to the playback model unchanged; unlike SetBookmarks, no
    /// timeline offset is removed.
    /// </summary>
    public void FireBookmarkPositionChanged(TimeSpan val)
    {
        _playbackModel.BookMarkDragValueChanged(val);
    }

    /// <summary>
    /// Each tuple pairs a bookmark type id with its position on the owner viewport's timeline.
    /// </summary>
    public void SetBookmarks(
        ViewPort ownerViewPort,
        params (Guid bookmarkTypeID, TimeSpan bookmarkPosition)[] bookmarksTypeIdAndTime)
    {
        //we have to remove the timeline offset to make it sync across timelines
        var viewPortSyncOffset = ownerViewPort switch
        {
            ViewPort.A => _timeLineOffsetA,
            ViewPort.B => _timeLineOffsetB,
            _ => throw new ArgumentOutOfRangeException(nameof(ownerViewPort), ownerViewPort, null)
        };

        // Example: with a stored offset A of 1.5 s, a bookmark dragged to 4 s is sent as 2.5 s. An
        // empty array produces an empty array.
        var correctedBookmarksTypeAndTime = bookmarksTypeIdAndTime
            .Select(v => (BookmarkTypeID: v.bookmarkTypeID, Time: v.bookmarkPosition - viewPortSyncOffset))
            .ToArray();

        // The call returns at once without awaiting. Work runs on the thread pool, and a failure
        // goes to the OnError callback, which logs it and asks the user through the messenger.
        Task.Run(() => _analysisPlaybackModel.SetBookmarks(ownerViewPort, correctedBookmarksTypeAndTime))
            .OnError(e =>
            {
                Log.VM.Error(e,
                    "Failed to set bookmarks, asking user if they want to reset bookmarks");
                // Runs when the dialog answers. Only Yes resets the owner viewport's bookmarks,
                // and a failing reset is logged here rather than rethrown.
                var ra = new NotificationMessageAction<MessageBoxResult>(null, result =>
                {
                    try
                    {
                        if (result == MessageBoxResult.Yes)
                        {
                            _analysisPlaybackModel.ResetBookmarks(ownerViewPort);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Model.Error(ex, $"Failed to reset bookmarks");
                    }
                });

                // Sends the question dialog with Yes/No buttons and the callback above.
                Messenger.Default.Send(new TelnoRenQuestionDialogMessage(
                    "Unknown error setting bookmarks",
                    "There was an error when trying to set the bookmarks, do you want to reset bookmarks?",
                    MessageBoxButton.YesNo, ra));
            });
    }

    //this is used for video analysis, it signifies that we are adjusting bookmarks on the analysis screen
    public bool IsUnlocked
    {
        get => _isUnlocked;
        // IsOpenChanged is invoked on every assignment, even when the value does not change. For
        // example, a Playback state while already locked raises IsOpenChanged(false) again.
        set
        {
            this.RaiseAndSetIfChanged(ref _isUnlocked, value);

            IsOpenChanged?.Invoke(value);
        }
    }

    //this is used when a user drags and drops a bookmark, and we show the code screen and start analysis
    public event Action<ViewPort>? DraggingEnded;

    //this is used for video analysis, it signifies that a marker is currently being dragged or not
    public bool IsDragging
    {
        get => _isDragging;
        set
        {
            // Only a real change raises the property: true calls BookMarkDragStart and false calls
            // BookMarkDragEnd.
            if (_isDragging != value)
            {
                this.RaiseAndSetIfChanged(ref _isDragging, value);

                if (value)
                {
                    _playbackModel.BookMarkDragStart();
                }
                else
                {
                    _playbackModel.BookMarkDragEnd();
                }
            }
        }
    }

    /// <summary>
    /// Passes the clicked time to the playback model unchanged.
    /// </summary>
    public void FireBookmarkClicked(TimeSpan time)
    {
        _playbackModel.BookMarkClick(time);
    }

    public void FireBookmarkIsDraggingChanged(ViewPort viewPort, bool dragging, Guid bookmarkTypeID)
    {
        // Read before the assignment so the branches below can tell a real transition from a
        // repeated call.
        var oldDragValue = IsDragging;

        // The setter already notifies the playback model on a change; the branches below notify it
        // again on every call where an analysis exists.
        IsDragging = dragging;

        // With no analysis for the viewport, the method returns after updating IsDragging, so
        // neither dragging event fires.
        var analysis = _analysisPlaybackModel.TryGetAnalysis(viewPort).ValueOrDefault();
        if (analysis == null)
        {
            return;
        }

        if (dragging)
        {
            _playbackModel.BookMarkDragStart();

            // Logs only on a false-to-true transition, while DraggingStarted below fires on every
            // call with dragging true.
            if (!oldDragValue)
            {
                // A bookmark type not found in the analysis is logged as 0 ms.
                var x = analysis.Bookmarks.TryGetBookmark(bookmarkTypeID) ?? TimeSpan.Zero;
                Log.VM.Debug($"Dragging started. {bookmarkTypeID} at {x.TotalMilliseconds}ms");
            }

            DraggingStarted?.Invoke(viewPort);
        }
        else
        {
            _playbackModel.BookMarkDragEnd();

            // Logs only on a true-to-false transition; DraggingEnded below fires on every call
            // with dragging false.
            if (oldDragValue)
            {
                var x = analysis.Bookmarks.TryGetBookmark(bookmarkTypeID) ?? TimeSpan.Zero;
                Log.VM.Debug($"Dragging stopped. {bookmarkTypeID} at {x.TotalMilliseconds}ms");
            }

            DraggingEnded?.Invoke(viewPort);
        }
    }

    //this is used when a user drags and drops a bookmark, and we show the code screen and start analysis
    public event Action<ViewPort>? DraggingStarted;
}
