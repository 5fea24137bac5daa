using System.Reactive.Linq;
using MelraLin.TimeLine;
using MelraLin.Utils;
using MelraLin.Utils.Rx;
using MelraLin.Video.Core.Playback;
using TelnoRen.Utilities.Time;

namespace MelraLin.Video.Playback;

/// <summary>
/// Plays one timeline group. A child service hangs its group under the root of a player that
/// others share, so every child runs on one clock, rate and loop setting; a standalone service
/// owns its player, whose root is its own group.
/// </summary>
/// <remarks>
/// Play, pause, seek, stop and frame steps go through <see cref="Player"/> (see
/// <see cref="IPlaybackServiceExtensions"/>); <see cref="State"/> reports the position inside this
/// service's own group, so a child placed at an offset in the shared root sees its local time.
/// </remarks>
public sealed class PlaybackService : IPlaybackService, IDisposable
{
    private readonly TimeLineGroup _rootGroup;
    private readonly ITimeLineGroup? _parentGroup;
    private readonly bool _ownsPlayer;
    private readonly TimeLineStateObserver2 _observer;
    private readonly ObservableProperty<TimeSpan> _duration;
    private readonly ObservableProperty<TimeSpan> _resolution;
    private bool _isDisposed;

    private PlaybackService(TimeLinePlayer2 player, TimeLineGroup rootGroup, ITimeLineGroup? parentGroup, bool ownsPlayer)
    {
        Player = player;
        _rootGroup = rootGroup;
        _parentGroup = parentGroup;
        _ownsPlayer = ownsPlayer;

        // Duration and resolution are those of this service's group alone, e.g. a take's length,
        // not the length of the shared root it is placed in.
        _duration = new ObservableProperty<TimeSpan>(rootGroup.Duration);
        _resolution = new ObservableProperty<TimeSpan>(rootGroup.Resolution);
        rootGroup.DurationChanged += RootGroupOnDurationChanged;
        rootGroup.ResolutionChanged += RootGroupOnResolutionChanged;

        _observer = new TimeLineStateObserver2(player, rootGroup);

        // Nothing can be played while the group is empty or all its children have zero length.
        CanPlay = _duration.Select(v => v > TimeSpan.Zero).DistinctUntilChanged();
    }

    /// <summary>
    /// Creates a service whose group is added to <paramref name="parentGroup"/>, which must be in the
    /// tree played by <paramref name="player"/>. The player is shared and stays with the caller.
    /// </summary>
    public static PlaybackService CreateChildPlayer(TimeLinePlayer2 player, ITimeLineGroup parentGroup, string name)
    {
        ArgumentNullException.ThrowIfNull(player);
        ArgumentNullException.ThrowIfNull(parentGroup);

        var group = new TimeLineGroup(name ?? string.Empty);
        // The player is stopped while the tree changes, so no tick sees it half-changed.
        using (player.TemporaryStop())
            parentGroup.Add(group);

        return new PlaybackService(player, group, parentGroup, false);
    }

    /// <summary>
    /// Creates a service with its own player over its own group. The player ticks every
    /// <paramref name="updateInterval"/> and is disposed with the service; the clock factory is
    /// only borrowed.
    /// </summary>
    public static PlaybackService CreateStandalone(IPrecisionClockFactory clockFactory, IPrecisionTimerFactory timerFactory, string name, TimeSpan updateInterval)
    {
        ArgumentNullException.ThrowIfNull(clockFactory);
        ArgumentNullException.ThrowIfNull(timerFactory);

        var group = new TimeLineGroup(name ?? string.Empty);
        var timer = timerFactory.Create(updateInterval);
        var player = new TimeLinePlayer2(group, clockFactory, Owned.Give(timer));
        return new PlaybackService(player, group, null, true);
    }

    /// <summary>
    /// True while the group has something to play (a duration above zero).
    /// </summary>
    public IObservable<bool> CanPlay { get; }

    public IObservableProperty<TimeSpan> Duration => _duration;

    /// <summary>
    /// The finest non-zero resolution among the group's timelines; zero when none has one.
    /// </summary>
    public IObservableProperty<TimeSpan> Resolution => _resolution;

    /// <summary>
    /// Position inside this service's group and the play, pause or stop signal for it.
    /// </summary>
    public IObservableProperty<TimeLineState> State => _observer.State;

    public ITimeLineGroup RootGroup => _rootGroup;

    public TimeLinePlayer2 Player { get; }

    /// <summary>
    /// A disabled service keeps its last state: its observer stops passing on the player's
    /// position and state until it is enabled again.
    /// </summary>
    public bool Enabled
    {
        get => _observer.Enabled;
        set => _observer.Enabled = value;
    }

    public ITimeLineStateObserver2 Observer => _observer;

    /// <summary>
    /// Loops the player at its end. For a child service this is the shared player's setting.
    /// </summary>
    public bool Loop
    {
        get => Player.Loop;
        set => Player.Loop = value;
    }

    public string Name => _rootGroup.Name;

    /// <summary>
    /// A child takes its group out of the shared root; a standalone service disposes its player.
    /// Calling this again does nothing.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
            return;
        try
        {
            _rootGroup.DurationChanged -= RootGroupOnDurationChanged;
            _rootGroup.ResolutionChanged -= RootGroupOnResolutionChanged;
            _observer.Dispose();

            if (_parentGroup is not null && _parentGroup.Children.Contains(_rootGroup))
            {
                using (Player.TemporaryStop())
                    _parentGroup.Remove(_rootGroup);
            }

            if (_ownsPlayer)
                Player.Dispose();

            _rootGroup.Dispose();
            _duration.Dispose();
            _resolution.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public override string ToString() => Name;

    private void RootGroupOnDurationChanged(ITimeLine timeLine, TimeSpan duration) => _duration.Value = duration;

    private void RootGroupOnResolutionChanged(ITimeLine timeLine, TimeSpan resolution) => _resolution.Value = resolution;
}
