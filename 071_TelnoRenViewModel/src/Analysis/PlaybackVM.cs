/*
 * Wraps one playback service as bindable transport controls. The constructor applies the
 * instant-replay loop and rate to the service's player and creates the step, stop and toggle
 * commands. It subscribes to the player's state and position, to the service's CanPlay and
 * Duration, and to the two sliders, keeping every subscription in one CompositeDisposable that
 * Dispose releases. The player's position flows into TimeCurrent, FramesCurrent and the position
 * slider, while dragged slider values flow back as seeks and rate changes. The controls are
 * enabled only while both Enable/Disable and the service's CanPlay allow it.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using MelraLin.TimeLine;
using MelraLin.Video.Core.Playback;
using ReactiveUI;
using MotionCatalyst.Settings;
using TelnoRen.ViewModel.Interfaces;
using InstantReplaySettings = MotionCatalyst.Settings.InstantReplaySettings;

namespace TelnoRen.ViewModel.Analysis;

/// <summary>
/// Transport controls over one playback service: play/pause, stop, frame steps, a position slider
/// in milliseconds and a rate slider (0..1). The instant-replay settings give the starting rate,
/// loop flag and whether playback starts paused.
/// </summary>
public sealed class PlaybackVM : ReactiveObject, IPlaybackVM
{
    private readonly IPlaybackService _playbackService;
    private readonly CompositeDisposable _subscriptions = new();
    /// <summary>
    /// Position values are milliseconds; Maximum is set from each Duration value, not here.
    /// </summary>
    private readonly PlaybackSliderVM _positionSlider = new() { Minimum = 0, TickFrequency = 1 };
    private readonly PlaybackSliderVM _rateSlider = new() { Minimum = 0, Maximum = 1, TickFrequency = 0.01 };
    private readonly ReactiveCommand<Unit, Unit> _stepBackwardCommand;
    private readonly ReactiveCommand<Unit, Unit> _stepForwardCommand;
    private readonly ReactiveCommand<Unit, Unit> _stopCommand;
    private readonly ReactiveCommand<Unit, Unit> _togglePlayCommand;
    private bool _enabled = true;
    private bool _canPlay;
    private bool _isVideoPlaybackControlsEnabled;
    private bool _playButtonChecked;
    private long _framesCurrent;
    private long _framesTotal;
    private TimeSpan _timeCurrent;
    private bool _isDisposed;

    public PlaybackVM(IPlaybackService playbackService, InstantReplaySettings instantReplaySettings, ISettingsModel settingsModel)
    {
        _playbackService = playbackService ?? throw new ArgumentNullException(nameof(playbackService));
        ArgumentNullException.ThrowIfNull(instantReplaySettings);
        ArgumentNullException.ThrowIfNull(settingsModel);

        // Loop and rate go to the player and the rate slider before any subscription, so the
        // slider starts at the rate the player uses.
        var player = _playbackService.Player;
        player.Loop = instantReplaySettings.Loop;
        player.Rate.Value = instantReplaySettings.Rate;
        _rateSlider.Value = instantReplaySettings.Rate;

        _stepBackwardCommand = ReactiveCommand.Create(() => _playbackService.StepFrames(-1));
        _stepForwardCommand = ReactiveCommand.Create(() => _playbackService.StepFrames(1));
        _stopCommand = ReactiveCommand.Create(() => _playbackService.Stop());
        _togglePlayCommand = ReactiveCommand.Create(() => _playbackService.StartOrPause());

        // DistinctUntilChanged stops two successive states other than Started from raising
        // PlayButtonChecked twice.
        IsPlaying = player.State.Select(state => state == TimeLinePlayerState.Started).DistinctUntilChanged();

        _subscriptions.Add(IsPlaying.Subscribe(playing =>
        {
            // The field is written directly, not through the PlayButtonChecked setter, because
            // that setter would call Play or Pause on the service again.
            _playButtonChecked = playing;
            this.RaisePropertyChanged(nameof(PlayButtonChecked));
        }));

        _subscriptions.Add(_playbackService.CanPlay.Subscribe(canPlay =>
        {
            _canPlay = canPlay;
            UpdateControlsEnabled();
        }));

        // The position slider runs in milliseconds; while its thumb is dragged, the player's
        // position does not move it, and each dragged value seeks the player.
        _subscriptions.Add(_playbackService.Duration.Subscribe(duration =>
        {
            // A 4.5 s duration gives a Maximum of 4500. FramesTotal uses the resolution current at
            // the moment the duration arrives.
            _positionSlider.Maximum = duration.TotalMilliseconds;
            FramesTotal = ToFrames(duration);
        }));

        _subscriptions.Add(player.Position
            .CombineLatest(_positionSlider.Dragging, (position, dragging) => (position, dragging))
            .Subscribe(v =>
            {
                TimeCurrent = v.position;
                FramesCurrent = ToFrames(v.position);
                // Skipping the update while dragging keeps player position updates from moving the
                // thumb away from the dragged value.
                if (!v.dragging) _positionSlider.Value = v.position.TotalMilliseconds;
            }));

        // Each dragged value is converted back from milliseconds, e.g. 1250 becomes a 1.25 s seek.
        _subscriptions.Add(_positionSlider.ThumbDragValues
            .Subscribe(ms => _playbackService.Seek(TimeSpan.FromMilliseconds(ms))));

        _subscriptions.Add(_rateSlider.ThumbDragValues.Subscribe(rate =>
        {
            // The slider value is set explicitly so it matches the rate just given to the player.
            _rateSlider.Value = rate;
            player.Rate.Value = rate;
        }));

        // With StartPaused false, the service's current state is left as it is.
        if (instantReplaySettings.StartPaused)
        {
            _playbackService.Pause();
        }
        // If CanPlay has not emitted yet, _canPlay is still false and the controls start disabled.
        UpdateControlsEnabled();
    }

    public bool IsVideoPlaybackControlsEnabled
    {
        get => _isVideoPlaybackControlsEnabled;
        private set => this.RaiseAndSetIfChanged(ref _isVideoPlaybackControlsEnabled, value);
    }

    /// <summary>
    /// Follows the player's state; setting it starts or pauses playback.
    /// </summary>
    public bool PlayButtonChecked
    {
        get => _playButtonChecked;
        set
        {
            // The setter never writes _playButtonChecked. The field changes only when the player's
            // state reaches IsPlaying, so the button reflects the player's actual state.
            if (value == _playButtonChecked) return;
            if (value) _playbackService.Play();
            else _playbackService.Pause();
        }
    }

    public IDragSliderVM PositionSliderVM => _positionSlider;

    public IDragSliderVM RateSliderVM => _rateSlider;

    public ICommand StepBackwardCommand => _stepBackwardCommand;

    public ICommand StepForwardCommand => _stepForwardCommand;

    public ICommand StopCommand => _stopCommand;

    public ICommand TogglePlayCommand => _togglePlayCommand;

    public long FramesCurrent
    {
        get => _framesCurrent;
        private set => this.RaiseAndSetIfChanged(ref _framesCurrent, value);
    }

    public long FramesTotal
    {
        get => _framesTotal;
        private set => this.RaiseAndSetIfChanged(ref _framesTotal, value);
    }

    public TimeSpan TimeCurrent
    {
        get => _timeCurrent;
        private set => this.RaiseAndSetIfChanged(ref _timeCurrent, value);
    }

    public bool LoopPlayback
    {
        get => _playbackService.Player.Loop;
        set
        {
            // Equal values return early, so a no-op assignment raises no PropertyChanged.
            if (_playbackService.Player.Loop == value) return;
            _playbackService.Player.Loop = value;
            this.RaisePropertyChanged();
        }
    }

    public IObservable<bool> IsPlaying { get; }

    /// <summary>
    /// Pauses playback and disables the controls until Enable.
    /// </summary>
    public void Disable()
    {
        _enabled = false;
        // If the player is already disposed, Pause is skipped, but the controls are still
        // disabled.
        if (!_playbackService.Player.IsDisposed) _playbackService.Pause();
        UpdateControlsEnabled();
    }

    public void Enable()
    {
        _enabled = true;
        UpdateControlsEnabled();
    }

    public void Dispose()
    {
        // Repeated calls return here, so subscriptions, commands and sliders are disposed once.
        if (_isDisposed) return;
        _isDisposed = true;
        _subscriptions.Dispose();
        _stepBackwardCommand.Dispose();
        _stepForwardCommand.Dispose();
        _stopCommand.Dispose();
        _togglePlayCommand.Dispose();
        _positionSlider.Dispose();
        _rateSlider.Dispose();
    }

    /// <summary>
    /// After Disable the controls stay off even while CanPlay is true. Enable turns them back on
    /// only if CanPlay is still true.
    /// </summary>
    private void UpdateControlsEnabled() => IsVideoPlaybackControlsEnabled = _enabled && _canPlay;

    /// <summary>
    /// Frames at the service's resolution (its frame time); zero while the resolution is unknown.
    /// </summary>
    private long ToFrames(TimeSpan time)
    {
        var resolution = _playbackService.Resolution.Value;
        // Integer division truncates. With a 40 ms resolution (400,000 ticks), 1.039 s (10,390,000
        // ticks) gives 25 frames.
        return resolution <= TimeSpan.Zero ? 0 : (long)(time.Ticks / resolution.Ticks);
    }

    /// <summary>
    /// A drag slider that exposes its drag state and dragged thumb values as streams.
    /// </summary>
    private sealed class PlaybackSliderVM : DragSliderVM
    {
        /// <summary>
        /// These expose the base slider's drag state and dragged values as streams for the
        /// constructor's subscriptions.
        /// </summary>
        public IObservable<bool> Dragging => _isDragging;

        public IObservable<double> ThumbDragValues => _thumbDragValue;
    }
}
