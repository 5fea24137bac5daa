/*
 * Wraps a MediaPlaybackService in a templated WPF control that shows frames in a
 * VideoWithOverlayItemsControl and exposes playback as dependency properties and commands. Player
 * state, duration and resolution arrive as observables and are copied into read-only properties on
 * the dispatcher. Position, Rate, Loop and UseDxRendering flow the other way, into the player or
 * the sink. A counter marks writes that come from the player, so they are not sent back as seeks
 * or visual-state changes. VideoPlayerControlFile adds a file path property. It defers the load
 * until the control is loaded and visible, and cancels any earlier load before starting a new one.
 */
using System;
using System.IO;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using MotionCatalyst.Installation.Windows;
using MotionCatalyst.Logging;
using TelnoRen.Installation.Info;
using TelnoRen.Utilities;
using MelraLin.Collect.Core.Video;
using MelraLin.TimeLine;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Playback;
using MelraLin.Video.FFMS2;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.Filtering.DirectX.EffectSystem;
using MelraLin.Video.Playback;
using MelraLin.WpfFramework;
using MelraLin.WpfFramework.Helpers;
using MelraLin.WpfFramework.VM;
using ObservableExtensions = TelnoRen.Utilities.ObservableExtensions;

namespace MelraLin.Video.GUI.WPF;

/// <summary>
/// Template states are named after StateEnum members, because SetState passes the enum's ToString
/// to VisualStateManager. Renaming a member therefore also requires renaming the state in the
/// control template.
/// </summary>
[TemplatePart(Name = PART_Video, Type = typeof(VideoWithOverlayItemsControl))]
[TemplateVisualState(GroupName = "State", Name = nameof(StateEnum.NotLoaded))]
[TemplateVisualState(GroupName = "State", Name = nameof(StateEnum.Loading))]
[TemplateVisualState(GroupName = "State", Name = nameof(StateEnum.FailedToLoad))]
[TemplateVisualState(GroupName = "State", Name = nameof(StateEnum.Stopped))]
[TemplateVisualState(GroupName = "State", Name = nameof(StateEnum.Paused))]
[TemplateVisualState(GroupName = "State", Name = nameof(StateEnum.Playing))]
public abstract class VideoPlayerControl : Control, IDisposable
{
    /// <summary>
    /// State is read-only to bindings. It is written by SetStateFromPlayer and by the loading code
    /// here and in the subclass, and its change callback moves the visual state.
    /// </summary>
    private static readonly DependencyPropertyKey StatePropertyKey = MelraLin.WpfFramework.Helpers.For<VideoPlayerControl>.RegisterReadOnly<StateEnum>(o => o.State, StateEnum.NotLoaded, OnStateChanged);
    public static readonly DependencyProperty StateProperty = StatePropertyKey.DependencyProperty;
    private static readonly DependencyPropertyKey ResolutionPropertyKey = MelraLin.WpfFramework.Helpers.For<VideoPlayerControl>.RegisterReadOnly<double>(o => o.Resolution, 0.0);
    public static readonly DependencyProperty ResolutionProperty = ResolutionPropertyKey.DependencyProperty;
    private static readonly DependencyPropertyKey DurationPropertyKey = MelraLin.WpfFramework.Helpers.For<VideoPlayerControl>.RegisterReadOnly<double>(o => o.Duration, 0.0);
    public static readonly DependencyProperty DurationProperty = DurationPropertyKey.DependencyProperty;
    /// <summary>
    /// LoadBehavior decides whether playback is paused or started after a successful load and
    /// whenever the control becomes visible.
    /// </summary>
    public static readonly DependencyProperty LoadBehaviorProperty = For<VideoPlayerControl>.Register(o => o.LoadBehavior, LoadBehaviorEnum.Pause);
    public static readonly DependencyProperty PositionProperty = For<VideoPlayerControl>.Register(o => o.Position, 0.0, OnPositionChanged);
    public static readonly DependencyProperty RateProperty = For<VideoPlayerControl>.Register(o => o.Rate, 1.0, OnRateChanged);
    public static readonly DependencyProperty LoopProperty = For<VideoPlayerControl>.Register(o => o.Loop, true, OnLoopChanged);
    public static readonly DependencyProperty UseDxRenderingProperty = For<VideoPlayerControl>.Register(o => o.UseDxRendering, true, OnRenderingChanged);
    private const string PART_Video = "PART_Video";

    /// <summary>
    /// The field is static, so the counter is shared by every instance. While it is above zero,
    /// OnPositionChanged skips seeking and OnStateChanged skips the visual-state change.
    /// </summary>
    private static long _isUpdatingState;

    /// <summary>
    /// VideoPlayerControlFile sets this when a file is requested before the control is loaded and
    /// visible. The deferred load consumes and clears it.
    /// </summary>
    protected bool DelayLoadFile;

    private bool _isDisposed;
    /// <summary>
    /// Holds the token source of the load in progress. Each new file load replaces it, and
    /// ClearVideoSourceAsync and Dispose cancel it.
    /// </summary>
    protected CancellationTokenSource? LoadTaskCts;
    protected readonly MediaPlaybackService MediaPlaybackService;
    private ICommand? _pauseCommand;
    private ICommand? _playCommand;
    private ICommand? _playPauseCommand;
    private ICommand? _stopCommand;
    private VideoWithOverlayItemsControl? _videoSink;
    private readonly IShaderCompiler _shaderCompiler;
    private readonly IVideoFrameDistributor _frameDistributor;

    /// <summary>
    /// Default wiring: the shader compiler gets the temp directory read through the registry-backed
    /// application paths.
    /// </summary>
    protected VideoPlayerControl() : this(new VideoMediaEntryFactorySmart(),
        ShaderCompiler.Get(ApplicationPaths.FromRegistry(new AppRegistryService()).TempDir),
        new VideoFrameDistributor())
    {
    }

    private readonly DisposableGroup _subscriptions = new();

    protected VideoPlayerControl(IVideoMediaEntryFactory videoMediaEntryFactory,
        IShaderCompiler shaderCompiler,
        IVideoFrameDistributor frameDistributor,
        VideoPlayerMode playerMode = VideoPlayerMode.Continues)
    {
        ArgumentNullException.ThrowIfNull(videoMediaEntryFactory);
        _shaderCompiler = shaderCompiler ?? throw new ArgumentNullException(nameof(IShaderCompiler));
        _frameDistributor = frameDistributor ?? throw new ArgumentNullException(nameof(frameDistributor));
        // Name is usually still empty during construction, because XAML assigns it later. The
        // service name is therefore refreshed in OnInitialized.
        Initialized += OnInitialized;

        var name = GetName();
        MediaPlaybackService = new MediaPlaybackService(videoMediaEntryFactory, name, playerMode);
        // The player starts at rate 1 and looping, matching the defaults of Rate and Loop. Those
        // properties only push to the player when their value changes.
        MediaPlaybackService.PlaybackService.Player.Rate.Value = 1;
        MediaPlaybackService.PlaybackService.Player.Loop = true;

        // Each subscription is delivered through DispatcherScheduler.Current, the dispatcher of
        // the constructing thread, so the handlers can write dependency properties. All
        // subscriptions are disposed together in Dispose.
        _subscriptions.Add(ObservableExtensions.SubCatchLog(
            MediaPlaybackService.PlaybackService.State.ObserveLatestOn(50.ms(), DispatcherScheduler.Current),
            SetStateFromPlayer));

        // The TimeSpan is stored as seconds, so a 90-second clip sets Duration to 90.0.
        _subscriptions.Add(ObservableExtensions.SubCatchLog(
            MediaPlaybackService.PlaybackService.Duration.ObserveLatestOn(50.ms(), DispatcherScheduler.Current),
            v => Duration = v.TotalSeconds));

        _subscriptions.Add(ObservableExtensions.SubCatchLog(
            MediaPlaybackService.PlaybackService.Resolution.ObserveLatestOn(50.ms(), DispatcherScheduler.Current),
            v => Resolution = v.TotalSeconds));

        IsVisibleChanged += VideoPlayerControl_IsVisibleChanged;
    }

    /// <summary>
    /// Hiding the control always pauses. Showing it reapplies LoadBehavior, which starts playback
    /// only for Play while IsVisible is true.
    /// </summary>
    private void VideoPlayerControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (e.NewValue is false)
        {
            Pause();
        }
        else
        {
            PlayOrPauseOnLoad(LoadBehavior);
        }
    }

    public double Duration
    {
        get => (double)(GetValue(DurationProperty) ?? 0.0);
        private set => SetValue(DurationPropertyKey, value);
    }

    public LoadBehaviorEnum LoadBehavior
    {
        get => (LoadBehaviorEnum)(GetValue(LoadBehaviorProperty) ?? LoadBehaviorEnum.Pause);
        set => SetValue(LoadBehaviorProperty, value);
    }

    public bool Loop
    {
        get => (bool)(GetValue(LoopProperty) ?? false);
        set
        {
            SetValue(LoopProperty, value);
            // OnLoopChanged calls this setter again with the same value. SetValue then sees no
            // change and the callback does not repeat, so the round trip ends after one pass.
            MediaPlaybackService.PlaybackService.Player.Loop = value;
        }
    }

    /// <summary>
    /// Commands are created lazily on first access and then reused; they run the same methods as
    /// the public API.
    /// </summary>
    public ICommand PauseCommand => _pauseCommand ??= new DelegateCommand(Pause);
    public ICommand PlayCommand => _playCommand ??= new DelegateCommand(Play);
    public ICommand PlayPauseCommand => _playPauseCommand ??= new DelegateCommand(TogglePlay);
    public ICommand StopCommand => _stopCommand ??= new DelegateCommand(Stop);
    public double Position
    {
        get => (double)(GetValue(PositionProperty) ?? 0.0);
        set => SetValue(PositionProperty, value);
    }
    public double Rate
    {
        get => (double)(GetValue(RateProperty) ?? 0.0);
        set
        {
            SetValue(RateProperty, value);
            // Works the same way as Loop: a Rate change from a binding reaches the player through
            // OnRateChanged calling this setter.
            MediaPlaybackService.PlaybackService.Player.Rate.Value = value;
        }
    }
    public double Resolution
    {
        get => (double)(GetValue(ResolutionProperty) ?? 0.0);
        private set => SetValue(ResolutionPropertyKey, value);
    }
    public StateEnum State
    {
        get => (StateEnum)(GetValue(StateProperty) ?? StateEnum.NotLoaded);
        protected set => SetValue(StatePropertyKey, value);
    }
    public bool UseDxRendering
    {
        get => (bool)(GetValue(UseDxRenderingProperty) ?? false);
        set
        {
            SetValue(UseDxRenderingProperty, value);
            // The sink is only touched when it exists and its value differs, and a redraw is then
            // requested. If no template has been applied yet, the value is copied when the sink is
            // assigned.
            if (VideoSink != null && VideoSink.UseDxRendering != value)
            {
                VideoSink.UseDxRendering = value;
                InvalidateVisual();
            }
        }
    }
    private VideoWithOverlayItemsControl? VideoSink
    {
        get => _videoSink;
        set
        {
            // Assigning a sink disposes the old one and copies the current rendering mode into the
            // new one. The new sink is then registered as the only sink of slot 0, and a null
            // value is still passed on to slot 0.
            _videoSink?.Dispose();
            _videoSink = value;
            if (value != null)
            {
                value.UseDxRendering = UseDxRendering;
            }

            MediaPlaybackService.SetSinks(0, [value]);
        }
    }

    private void OnInitialized(object? sender, EventArgs eventArgs)
    {
        MediaPlaybackService.Name = GetName();
    }

    public override void OnApplyTemplate()
    {
        // Reapplies the current State to the new template, so its visual state matches before the
        // first player update arrives.
        SetState(State);

        base.OnApplyTemplate();
        // If the template has no PART_Video, a sink is created in code so frames still have a
        // target.
        VideoSink =
            (VideoWithOverlayItemsControl?)GetTemplateChild(PART_Video) ??
            new VideoWithOverlayItemsControl(_frameDistributor, _shaderCompiler, UseDxRendering);
    }

    public void Pause()
    {
        MediaPlaybackService.PlaybackService.Player.Pause();
    }

    public void Play()
    {
        MediaPlaybackService.PlaybackService.Player.Start();
    }

    public void Seek(TimeSpan value)
    {
        MediaPlaybackService.PlaybackService.Player.Seek(value);
    }

    public void Stop()
    {
        MediaPlaybackService.PlaybackService.Player.Stop(true);
    }

    public void TogglePlay()
    {
        // The playback service decides whether to start or pause from its own state, not from
        // State.
        MediaPlaybackService.PlaybackService.StartOrPause();
    }

    private static void OnLoopChanged(VideoPlayerControl d, DependencyPropertyChangedEventArgs<bool> e)
    {
        // Forwards binding and style changes through the property setter, so the player is updated
        // too.
        d.Loop = e.NewValue;
    }

    private static void OnPositionChanged(VideoPlayerControl control, DependencyPropertyChangedEventArgs<double> arg2)
    {
        // Only changes from bindings or code trigger a seek. Positions written by
        // SetStateFromPlayer are skipped, so playback does not seek to where it already is.
        if (Interlocked.Read(ref _isUpdatingState) <= 0)
        {
            control.Seek(arg2.NewValue.s());
        }
    }

    private static void OnRateChanged(VideoPlayerControl d, DependencyPropertyChangedEventArgs<double> e)
    {
        d.Rate = e.NewValue;
    }

    private static void OnRenderingChanged(VideoPlayerControl d, DependencyPropertyChangedEventArgs<bool> e)
    {
        d.UseDxRendering = e.NewValue;
    }

    private static void OnStateChanged(VideoPlayerControl v, DependencyPropertyChangedEventArgs<StateEnum> e)
    {
        // Player-driven changes are skipped because SetStateFromPlayer moves the visual state
        // itself after setting State.
        if (Interlocked.Read(ref _isUpdatingState) <= 0)
        {
            v.SetState(e.NewValue);
        }
    }

    /// <summary>
    /// First cancels and drops the pending load. It then resets State unless the caller keeps its
    /// own (LoadAsync keeps FailedToLoad), and finally sets slot 0 to no file and no source.
    /// </summary>
    protected async Task ClearVideoSourceAsync(bool setState = true)
    {
        if (LoadTaskCts != null)
        {
            await LoadTaskCts.CancelAsync();
            LoadTaskCts?.Dispose();
            LoadTaskCts = null;
        }

        if (setState)
        {
            State = StateEnum.NotLoaded;
        }

        await MediaPlaybackService.SetSourceAsync(0, null, null);
    }

    private void PlayOrPauseOnLoad(LoadBehaviorEnum loadBehavior)
    {
        Log.Video.Debug($"Set playback to: {loadBehavior}");
        switch (loadBehavior)
        {
            case LoadBehaviorEnum.Pause:
                Pause();
                break;
            case LoadBehaviorEnum.Play:
                // With Play, playback starts only while the control is visible. The visibility
                // handler applies LoadBehavior once the control is shown; any other enum value
                // throws.
                if (IsVisible)
                    Play();
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    protected async Task LoadAsync(IVideoSource? videoSource,
        FileInfo? videoFilePath,
        LoadBehaviorEnum loadBehaviorEnum,
        CancellationToken ct)
    {
        // The filtered catch comes before the specific ones, so any failure after cancellation is
        // dropped silently, even a FileNotFoundException. The explicit check after SetSourceAsync
        // stops a superseded load from starting or pausing playback.
        try
        {
            await MediaPlaybackService.SetSourceAsync(0, videoFilePath, videoSource, cancel: ct);
            ct.ThrowIfCancellationRequested();
            PlayOrPauseOnLoad(loadBehaviorEnum);
        }
        catch (OperationCanceledException)
        {
            // Ignore;
        }
        catch (Exception) when (ct.IsCancellationRequested)
        {
            // Ignore;
        }
        catch (System.IO.FileNotFoundException ex)
        {
            ex.Data["path"] = videoFilePath;
            ex.Data["videosource"] = videoSource;
            // A missing file is logged as a warning, while a file that exists but failed to open
            // is logged as an error. In both cases the path and source are attached to the
            // exception data.
            if (videoFilePath != null && System.IO.File.Exists(videoFilePath.FullName))
            {
                Log.Video.Error(ex, "Failed to open a video file that exists.");
            }
            else
            {
                Log.Video.Warn(ex, "File does not exist.");
            }
            State = StateEnum.FailedToLoad;
            // State is set first, and setState false keeps it, so the template shows FailedToLoad
            // while the source is cleared.
            await ClearVideoSourceAsync(setState: false);
        }
        catch (Exception ex)
        {
            ex.Data["path"] = videoFilePath;
            ex.Data["videosource"] = videoSource;
            Log.Video.Error(ex, $"Failed to set video source to: {videoSource}");
            State = StateEnum.FailedToLoad;
            await ClearVideoSourceAsync(setState: false);
        }
    }

    private void SetState(StateEnum state)
    {
        // The enum name is the state name; for example, StateEnum.Paused goes to the "Paused"
        // state, with transitions enabled.
        VisualStateManager.GoToState(this, state.ToString(), true);
    }

    private void SetStateFromPlayer(TimeLineState state)
    {
        // The increment and decrement bracket the property writes, so the Position and State
        // callbacks see the counter above zero.
        Interlocked.Increment(ref _isUpdatingState);
        // For example, a reported position of 12.5 s sets Position to 12.5 without seeking.
        Position = state.Pos.TotalSeconds;
        switch (state.State)
        {
            case TimeLinePlayerStateCallbackType.Stop:
                State = StateEnum.Stopped;
                break;
            case TimeLinePlayerStateCallbackType.Pause:
                State = StateEnum.Paused;
                break;
            case TimeLinePlayerStateCallbackType.Start:
                State = StateEnum.Playing;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(state));
        }

        // Called directly because OnStateChanged skips changes made while the counter is raised.
        // It also runs when State did not change.
        SetState(State);

        Interlocked.Decrement(ref _isUpdatingState);
    }

    public override string ToString()
    {
        return GetName();
    }

    private string GetName()
    {
        // For a control named "player" this gives "VideoPlayerControlFile: player"; the result
        // names the playback service and is returned by ToString.
        return GetType().Name + ": " + Name;
    }

    public virtual void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // Disposal cancels the load, stops the player subscriptions, then disposes the sink,
        // service and frame distributor, so the control owns the distributor passed to it. The
        // flag is set in finally, so a failing step is not retried by a second Dispose.
        try
        {
            IsVisibleChanged -= VideoPlayerControl_IsVisibleChanged;
            LoadTaskCts?.Cancel();
            _subscriptions.Dispose();
            _videoSink?.Dispose();
            MediaPlaybackService.Dispose();
            _frameDistributor.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}

/// <summary>
/// Plays the file named by VideoFile. Each path change starts a load, or defers it until the
/// control is loaded and visible.
/// </summary>
public sealed class VideoPlayerControlFile : VideoPlayerControl
{
    /// <summary>
    /// The default is an empty path, and setting an empty or null path clears the source.
    /// </summary>
    public static readonly DependencyProperty VideoFileProperty = For<VideoPlayerControlFile>.Register(o => o.VideoFile, string.Empty, OnVideoFileChanged);
    private bool _isDisposed;

    /// <summary>
    /// Both handlers retry a deferred load. If Loaded fires while the control is hidden,
    /// OpenVideoFileAsync sets DelayLoadFile again, so the later visibility change retries the
    /// load.
    /// </summary>
    public VideoPlayerControlFile()
    {
        IsVisibleChanged += OnIsVisibleChanged;
        Loaded += OnLoaded;
    }

    public string VideoFile
    {
        get => (string)GetValue(VideoFileProperty);
        set => SetValue(VideoFileProperty, value);
    }

    /// <summary>
    /// The base handler, subscribed earlier, has already applied LoadBehavior. This handler then
    /// finishes any deferred load and starts playback through the service, whatever LoadBehavior
    /// is. Exceptions are caught because an async void handler has no caller to receive them.
    /// </summary>
    private async void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        try
        {
            if (e.NewValue is true)
            {
                await TryPerformDeferredLoadAsync();
                MediaPlaybackService.PlaybackService.Play();
            }
            else
            {
                MediaPlaybackService.PlaybackService.Pause();
            }
        }
        catch (Exception ex)
        {
            Log.Video.Warn(ex, "Failed to update video player.");
        }
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        try
        {
            await TryPerformDeferredLoadAsync();
        }
        catch (Exception ex)
        {
            Log.Video.Warn(ex, "Failed to perform deferred video load.");
        }
    }

    private async Task TryPerformDeferredLoadAsync()
    {
        if (!DelayLoadFile)
            return;

        // The flag is cleared before awaiting, so a second trigger does not open the file twice.
        // The path opened is the current VideoFile, not necessarily the one first deferred.
        DelayLoadFile = false;
        await OpenVideoFileAsync(VideoFile);
    }

    private static async void OnVideoFileChanged(VideoPlayerControlFile d,
        DependencyPropertyChangedEventArgs<string> e)
    {
        try
        {
            // Opening continues after the callback returns, so failures can only be logged here.
            await d.OpenVideoFileAsync(e.NewValue);
        }
        catch (Exception ex)
        {
            Log.Video.Error(ex, "Failed to open video file.");
        }
    }

    private async Task OpenVideoFileAsync(string value)
    {
        Log.Video.Info($"Open file: {value}");
        // Visibility is the control's own setting, not IsVisible, so a control inside a hidden
        // parent passes this check.
        if (Visibility != Visibility.Visible || !IsLoaded)
        {
            Log.Video.Warn("Delay loading of file. Not loaded or visible yet.");
            DelayLoadFile = true;
            return;
        }

        if (string.IsNullOrEmpty(value))
        {
            Log.Video.Warn("No file specified, clearing video source.");
            await ClearVideoSourceAsync();
            return;
        }

        State = StateEnum.Loading;
        // LoadBehavior is read before any await, so a later change does not affect this load.
        var loadBehaviorEnum = LoadBehavior;
        // Only one load runs at a time: the previous load is cancelled before this one starts.
        var previousCts = LoadTaskCts;
        // The new source is stored before the old one's cancellation is awaited, so
        // ClearVideoSourceAsync or Dispose during that wait cancels this load.
        LoadTaskCts = new CancellationTokenSource();
        var token = LoadTaskCts.Token;
        if (previousCts != null)
        {
            await previousCts.CancelAsync();
            previousCts.Dispose();
        }

        // The path is not checked here; LoadAsync handles a failure to open it.
        await LoadAsync(null, new System.IO.FileInfo(value), loadBehaviorEnum, token);
    }

    public override void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }
        try
        {
            IsVisibleChanged -= OnIsVisibleChanged;
            Loaded -= OnLoaded;
        }
        finally
        {
            // base.Dispose runs in finally, so base resources are released even if unhooking
            // throws.
            base.Dispose();
            _isDisposed = true;
        }
    }
}
