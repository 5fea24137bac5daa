/*
 * Wraps a take's launch-monitor data for its data box, together with the take's bookmarks and the
 * playback state and duration streams it is given. The data is read once at construction and
 * emitted as a single optional value, from which HasData is derived. Nothing here is subscribed,
 * so disposal only runs the base class's cleanup.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData.Kernel;
using MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors;
using MelraLin.MotionCatalyst.DomainModel.Text;
using MelraLin.TimeLine;
using MotionCatalyst.Settings.Gui;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;

namespace TelnoRen.Model.Analysis.Entries;

public sealed class
    AnalysisEntryLaunchMonitor : AnalysisEntryBase, IAnalysisEntryLaunchMonitor, IAnalysisEntryPlayback
{
    public const DataBoxType TypeStatic = DataBoxType.LaunchMonitor;

    private const string TitleStatic = "Launch Monitor";
    private const string ShortTitleStatic = "Launch Monitor";
    private const DataBoxGroup GroupStatic = DataBoxGroup.User;
    private const string OrientationTitleStatic = "";

    private bool _isDisposed;

    public AnalysisEntryLaunchMonitor(
        ITakeDataView takeDataView,
        IBookmarksModel bookmarks,
        IObservable<TimeLineState> playbackStateObs,
        IObservable<TimeSpan> durationObs
    )
    {
        ArgumentNullException.ThrowIfNull(takeDataView);
        ArgumentNullException.ThrowIfNull(bookmarks);
        ArgumentNullException.ThrowIfNull(durationObs);

        State = playbackStateObs ?? throw new ArgumentNullException(nameof(playbackStateObs));
        Duration = durationObs ?? throw new ArgumentNullException(nameof(durationObs));

        // Optional.Create yields an empty optional when the take has no launch-monitor data, so
        // HasData then emits a single false.
        LaunchMonitorData = Observable.Return(Optional<LaunchMonitorData>.Create(takeDataView.LaunchMonitor));
        HasData = LaunchMonitorData.Select(v => v.HasValue);
        // Bookmarks are passed through as the model's own stream.
        Bookmarks = bookmarks.Bookmarks;
    }


    public IObservable<BookmarkList> Bookmarks { get; }

    public IObservable<Optional<LaunchMonitorData>> LaunchMonitorData { get; }

    public override IObservable<string> Title => Observable.Return(TitleStatic);

    public override IObservable<string> ShortTitle => Observable.Return(ShortTitleStatic);

    public override IObservable<string> OrientationTitle => Observable.Return(OrientationTitleStatic);

    public override IObservable<string> Group => Observable.Return(GroupStatic.GetStringValue());

    public override DataBoxType Type => TypeStatic;

    /// <summary>
    /// The flag makes repeat calls return early, so the base disposal runs only on the first call.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }

    public override bool IsDisposed => _isDisposed;

    public override IObservable<bool> HasData { get; }

    /// <summary>
    /// State and Duration are the streams handed to the constructor, forwarded unchanged.
    /// </summary>
    public IObservable<TimeLineState> State { get; }
    public IObservable<TimeSpan> Duration { get; }
}
