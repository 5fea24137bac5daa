/*
 * Runs playback over a set of capture-source entries by hosting their timelines in one child
 * playback service. The constructor builds a player on an empty root timeline group and subscribes
 * to the entries' change set. Each entry joins only while its TimeLine is non-null. A PlayerEntry
 * then adds that timeline to the root group and forwards every playback-state change to the
 * entry's captured data. When an entry leaves the set or loses its timeline, its PlayerEntry is
 * disposed, which removes the timeline from the group again.
 */
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Time;
using DynamicData;
using MelraLin.Take.Export;
using MelraLin.TimeLine;
using MelraLin.Utils;
using MotionCatalyst.Settings;
using MelraLin.Video.Playback;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;

namespace TelnoRen.Model.Capture;

public sealed class TakeCapturePlayer : ITakeCapturePlayer
{
    private readonly Owned<IPrecisionClockFactory> _clockFactory;
    private readonly TimeLinePlayer2 _player;
    private readonly DisposableGroup _subscriptions = new();
    private readonly IPrecisionTimerObs _precisionTimer;

    /// <summary>
    /// Turns a fixed list into a change set and hands it to the change-set constructor; later
    /// changes to a plain list are not seen.
    /// </summary>
    public TakeCapturePlayer(IReadOnlyList<ITakeCaptureSourceEntry> dataSources, IPrecisionClockFactory clockFactory, IPrecisionTimerFactory timerFactory, TimeSpan playbackUpdateInterval, double rate, bool loop)
        : this(dataSources.AsObservableChangeSet(), clockFactory, timerFactory, playbackUpdateInterval, rate, loop)
    {
    }

    /// <summary>
    /// Connect() yields the list's current items as an initial change set, then every later change.
    /// </summary>
    public TakeCapturePlayer(IObservableList<ITakeCaptureSourceEntry> dataSources, IPrecisionClockFactory clockFactory, IPrecisionTimerFactory timerFactory, TimeSpan playbackUpdateInterval, double rate, bool loop)
        : this(dataSources.Connect(), clockFactory, timerFactory, playbackUpdateInterval, rate, loop)
    {

    }

    public TakeCapturePlayer(IObservable<IChangeSet<ITakeCaptureSourceEntry>> dataSourcesChangeSet, IPrecisionClockFactory clockFactory, IPrecisionTimerFactory timerFactory, TimeSpan playbackUpdateInterval, double rate, bool loop)
    {
        ArgumentNullException.ThrowIfNull(dataSourcesChangeSet, nameof(dataSourcesChangeSet));
        ArgumentNullException.ThrowIfNull(clockFactory, nameof(clockFactory));
        ArgumentNullException.ThrowIfNull(timerFactory, nameof(timerFactory));
        _clockFactory = Owned.Lend(clockFactory);
        _precisionTimer = timerFactory.Create(playbackUpdateInterval);
        TimeLineGroup root = new("");
        // The player shares the same root group that the playback service is built over, so
        // timelines added to it by PlayerEntry become part of playback.
        _player = new TimeLinePlayer2(root, _clockFactory.Object, Owned.Lend((IPrecisionTimerObs)_precisionTimer)) { Loop = loop };
        PlaybackService = MelraLin.Video.Playback.PlaybackService.CreateChildPlayer(_player, root, "Take Capture");
        // The initial rate is written to the child player's rate value.
        PlaybackService.Player.Rate.Value = rate;
        // AutoRefresh re-runs the filter whenever an entry's TimeLine property changes. An entry
        // whose timeline is still null is held back until it gets one, and it is removed again if
        // the timeline goes back to null.
        var dataSourceTimeLines = dataSourcesChangeSet
            .AutoRefresh(v=>v.TimeLine)
            .Filter(v=>v.TimeLine! is not null);

        // Transform makes one PlayerEntry per entry that passes the filter, and DisposeMany
        // disposes it when that entry is removed or filtered out. The subscription stays alive
        // until Dispose.
        _subscriptions.Add(dataSourceTimeLines
            .Transform(v => new PlayerEntry(_player, v, PlaybackService))
            .DisposeMany()
            .Subscribe());
    }
    public MelraLin.Video.Playback.PlaybackService PlaybackService { get; }

    /// <summary>
    /// Subscriptions go first so each PlayerEntry can still reach the live service and player while
    /// it removes its timeline. The service, player, clock wrapper and timer are disposed after
    /// that. The flag is set in finally, so even a throwing step marks the object disposed and a
    /// second call returns at once.
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
            return;
        try
        {
            _subscriptions.Dispose();
            PlaybackService.Dispose();
            _player.Dispose();
            _clockFactory.Dispose();
            _precisionTimer.Dispose();
        }
        finally
        {
            _disposed = true;
        }
    }

    private bool _disposed;
    /// <summary>
    /// Ties one entry's timeline to the shared player for as long as the entry stays in the
    /// filtered set.
    /// </summary>
    private sealed class PlayerEntry : IDisposable
    {
        private readonly DisposableGroup _subs = new();
        private readonly TimeLineStateObserver2 _observer;
        private readonly PlaybackService _playbackService;
        private readonly TimeLinePlayer2 _player;
        private readonly ITakeCaptureSourceEntry _takeCaptureSourceEntry;
        private bool _isDisposed;

        public PlayerEntry(TimeLinePlayer2 player, ITakeCaptureSourceEntry takeCaptureSourceEntry, PlaybackService playbackService)
        {
            _player = player ?? throw new ArgumentNullException(nameof(player));
            _takeCaptureSourceEntry = takeCaptureSourceEntry ?? throw new ArgumentNullException(nameof(takeCaptureSourceEntry));
            _playbackService = playbackService ?? throw new ArgumentNullException(nameof(playbackService));

            ITimeLine timeline = takeCaptureSourceEntry.TimeLine;
            // The player is held stopped by the using block only while the root group is changed.
            using (player.TemporaryStop())
                playbackService.RootGroup.Add(timeline);
            // The observer publishes the player's playback state with respect to this timeline.
            _observer = new TimeLineStateObserver2(_player, timeline);

            // WhenAnyValue emits the current CapturedData first, then each new value.
            var data = takeCaptureSourceEntry.WhenAnyValue(v => v.CapturedData);
            var state = _observer.State;

            //tell the captured data about every change of the playback state
            _subs.Add(data
                .CombineLatest(state, (d, s) => new { d, s })
                .Subscribe(v => v.d?.OnPlaybackStateChange(v.s)));

        }
        /// <summary>
        /// Forwarding stops before the observer is disposed, so no state reaches the data
        /// afterwards. The timeline removed is the one the entry holds at this moment.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;
            try
            {
                _subs.Dispose();
                _observer.Dispose();
                using (_player.TemporaryStop())
                    _playbackService.RootGroup.Remove(_takeCaptureSourceEntry.TimeLine);
            }
            finally
            {
                _isDisposed = true;
            }
        }
    }
}
