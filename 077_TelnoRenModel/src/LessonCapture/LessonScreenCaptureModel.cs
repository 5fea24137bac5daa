using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using MelraLin.Collect.Core.Audio;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Entities.Lessons;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using IFileDeleteHelper = MelraLin.MotionCatalyst.Services.Files.Interfaces.IFileDeleteHelper;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types;
using MelraLin.Video.Branding;
using MelraLin.Video.Core;
using MelraLin.Video.Encoding;
using MelraLin.Video.FFmpeg;
using MelraLin.Video.ScreenCapture;
using MelraLin.Win32.Windowing;
using MotionCatalyst.Settings;
using Nito.AsyncEx;
using AsyncLock = Nito.AsyncEx.AsyncLock;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Entities.Lessons;
using TelnoRen.Model.Hardware.Audio;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using Vanara.PInvoke;
using Log = MotionCatalyst.Logging.Log;
using Monitor = MelraLin.Win32.InteropHelpers.Monitor;
using Size = MelraLin.Utils.Types.Size;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;

namespace TelnoRen.Model.LessonCapture;

/// <summary>
///     Controls the lesson screen capture process on top of <see cref="ScreenCaptureModel" /> and saves the
///     captured lesson.
/// </summary>
public sealed partial class LessonScreenCaptureModel :
    ILessonScreenCaptureModel,
    IDisposable
{
    /// <summary>
    /// This bounds how long Dispose can block waiting for a stopping save.
    /// </summary>
    internal static readonly TimeSpan ExitSaveStopLimit = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Shortest recording at which a screen that never reported availability still counts
    /// as never having been captured. Without the floor every lesson that finished before
    /// the first availability event arrived would have been flagged.
    /// </summary>
    internal static readonly TimeSpan UnconfirmedScreenWarningMinDuration = TimeSpan.FromSeconds(2);

    /// <summary>
    ///     Forwards progress to an <see cref="ObservableProgress{T}"/> and ignores reports that arrive
    ///     after it was disposed.
    /// </summary>
    private sealed class SavingProgressReporter(ObservableProgress<double> target) :
        IProgress<double>
    {
        public void Report(double value)
        {
            try
            {
                // A report can arrive after teardown has disposed the target; that case is handled
                // below.
                ((IProgress<double>)target).Report(value);
            }
            catch (ObjectDisposedException)
            {
                // Teardown can overlap a still-running branding job's final progress
                // report. A disposed observer is the expected stand-down signal here.
            }
        }
    }

    /// <summary>
    ///     Raised when saving fails after the lesson file was already moved to the lessons directory.
    /// </summary>
    internal sealed class LessonAlreadyMovedException(Exception innerException) :
        Exception("Branding failed after the lesson file was already moved to LessonsDir", innerException);

    private readonly BehaviorSubject<double> _savingProgress = new(0.0);
    private readonly IApplicationPaths _applicationPaths;
    private readonly IFileDeleteHelper _fileDeleteHelper;
    private readonly IUnitOfWork _unitOfWork;
    private readonly ObservableProgress<double> _progress = new();
    private readonly ObservableProperty<LessonCaptureStateEnum> _state = new(LessonCaptureStateEnum.Stopped);
    private readonly ScreenCaptureModel _screenCaptureModel;
    private readonly DisposableGroup _subscriptions = new();
    private readonly ISettingsModel _settingsModel;
    private readonly AsyncLock _syncRoot = new();
    private readonly object _saveGate = new();
    private Task _saveTask = Task.CompletedTask;
    /// <summary>
    ///     Guards the save generation, the transition claim, the save dispatcher and the
    ///     transition executor.
    /// </summary>
    private readonly object _saveTransitionGate = new();

    /// <summary>
    ///     Dedicated worker for the terminal save states, used only when no Dispatcher reaches
    ///     this thread.
    /// </summary>
    private EventLoopScheduler? _saveTransitionExecutor;
    private readonly VideoIntroOutroBrandingService _videoIntroOutroBrandingService;
    private readonly IScreenCaptureServiceFactory _screenCaptureServiceFactory;
    private readonly MonitorModel _monitorModel;
    private readonly IAudioDevicesModel _audioDevicesModel;
    private readonly ILessonAnimationFactory _animationFactory;
    private readonly IActiveStudentService _activeStudentService;
    private readonly IWorkModel _workModel;
    private readonly TimeProvider _timeProvider;
    private readonly Func<Task<Monitor>> _getSourceMonitorAsync;
    private readonly Func<FileInfo, FileInfo, IProgress<double>, CancellationToken, Task> _brandLessonAsync;
    private readonly Func<FileInfo, FileInfo, Task> _createThumbnailAsync;
    private readonly Action<Action> _postToUiThread;
    private readonly Subject<Unit> _screenNotRecorded = new();
    private readonly object _screenAvailabilityGate = new();
    private IAudioDevice? _audioDevice;
    private Task? _lessonBrandingTask;
    private CancellationTokenSource? _lessonBrandingTokenSource;
    private FileInfo? _lessonCaptureTempFilePath;
    private ISystemStateBlockingTask? _lessonTask;
    private bool _isDisposed;
    private bool _closing;
    private bool _saveTransitionClaimed;
    private bool _screenWasAvailable;
    private bool _screenWasUnavailable;
    private TimeSpan _recordedDuration;
    /// <summary>
    ///     Publication epoch for terminal states: a state published or posted on behalf of an
    ///     older save is dropped. Only ever mutated under <see cref="_saveTransitionGate"/>.
    /// </summary>
    private int _saveGeneration;
    /// <summary>
    ///     Captured by <see cref="StopAndStartSaveAsync"/> on the thread the save was started on,
    ///     so later transitions can be queued onto its Dispatcher. Null when that thread has no
    ///     Dispatcher, in which case <see cref="_saveTransitionExecutor"/> is used instead.
    /// </summary>
    private Dispatcher? _saveDispatcher;

    /// <summary>
    ///     Production constructor: resolves the source monitor from the main window.
    /// </summary>
    public LessonScreenCaptureModel(
        ISettingsModel settingsModel,
        IApplicationPaths applicationPaths,
        IFileDeleteHelper fileDeleteHelper,
        IActiveStudentService activeStudentService,
        IUnitOfWork unitOfWork,
        IScreenCaptureServiceFactoryFactory screenCaptureServiceFactoryFactory,
        VideoFramesEncoderFactory videoFramesEncoderFactory,
        IAudioDevicesModel audioDevicesModel,
        ILessonAnimationFactory animationFactory,
        IWorkModel workModel,
        TimeProvider? timeProvider = null,
        Action<Action>? postToUiThread = null,
        LessonSaveShutdownService? saveShutdownService = null)
        : this(
            settingsModel,
            applicationPaths,
            fileDeleteHelper,
            activeStudentService,
            unitOfWork,
            screenCaptureServiceFactoryFactory,
            videoFramesEncoderFactory,
            audioDevicesModel,
            animationFactory,
            workModel,
            timeProvider,
            postToUiThread,
            getSourceMonitorAsync: null,
            saveShutdownService: saveShutdownService)
    {
    }

    /// <summary>
    ///     Test/infrastructure constructor with an injectable source-monitor resolver, branding job
    ///     and thumbnail generator; each falls back to the production implementation when null.
    /// </summary>
    internal LessonScreenCaptureModel(
        ISettingsModel settingsModel,
        IApplicationPaths applicationPaths,
        IFileDeleteHelper fileDeleteHelper,
        IActiveStudentService activeStudentService,
        IUnitOfWork unitOfWork,
        IScreenCaptureServiceFactoryFactory screenCaptureServiceFactoryFactory,
        VideoFramesEncoderFactory videoFramesEncoderFactory,
        IAudioDevicesModel audioDevicesModel,
        ILessonAnimationFactory animationFactory,
        IWorkModel workModel,
        TimeProvider? timeProvider,
        Action<Action>? postToUiThread,
        Func<Task<Monitor>>? getSourceMonitorAsync,
        Func<FileInfo, FileInfo, IProgress<double>, CancellationToken, Task>? brandLessonAsync = null,
        Func<FileInfo, FileInfo, Task>? createThumbnailAsync = null,
        LessonSaveShutdownService? saveShutdownService = null)
    {
        ArgumentNullException.ThrowIfNull(videoFramesEncoderFactory);
        ArgumentNullException.ThrowIfNull(audioDevicesModel);
        ArgumentNullException.ThrowIfNull(animationFactory);

        _getSourceMonitorAsync = getSourceMonitorAsync ?? GetMainWindowMonitorAsync;
        _brandLessonAsync = brandLessonAsync ?? BrandLessonAsync;
        _createThumbnailAsync = createThumbnailAsync ?? CreateThumbnailAsync;
        _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
        _applicationPaths = applicationPaths ?? throw new ArgumentNullException(nameof(applicationPaths));
        _fileDeleteHelper = fileDeleteHelper ?? throw new ArgumentNullException(nameof(fileDeleteHelper));
        _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
        _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
        _audioDevicesModel = audioDevicesModel;
        _animationFactory = animationFactory;
        _workModel = workModel ?? throw new ArgumentNullException(nameof(workModel));
        _timeProvider = timeProvider ?? TimeProvider.System;
        _postToUiThread = postToUiThread ?? DefaultPostToUiThread;

        _monitorModel = new MonitorModel();

        // Saving progress is mirrored into a BehaviorSubject, so a late subscriber immediately
        // gets the last value, starting at 0.0.
        _subscriptions.Add(_progress.Subscribe(v => _savingProgress.OnNext(v)));
        _screenCaptureServiceFactory = screenCaptureServiceFactoryFactory.Create();
        _screenCaptureModel = new ScreenCaptureModel(_screenCaptureServiceFactory);
        _videoIntroOutroBrandingService = new VideoIntroOutroBrandingService(
            _applicationPaths.TempDir,
            fileDeleteHelper,
            videoFramesEncoderFactory
        );

        _subscriptions.Add(_screenCaptureModel.State.Subscribe(HandleScreenCaptureServiceStateChanged));
        _subscriptions.Add(_screenCaptureModel.ScreenAvailability.Subscribe(HandleScreenAvailabilityChanged));
        _subscriptions.Add(_screenCaptureModel.Duration.Subscribe(HandleDurationChanged));

        // Tracked only after every subscription and the factory above have succeeded, so
        // a constructor that throws part-way through never leaves a half-built model tracked.
        saveShutdownService?.Track(this);
    }

    /// <summary>
    ///     The duration of the current recording.
    /// </summary>
    public IObservable<TimeSpan> Duration => _screenCaptureModel.Duration;

    /// <summary>
    ///     This propert shows the model's <see cref="LessonCaptureStateEnum"/>
    ///     
    /// </summary>
    public IObservableProperty<LessonCaptureStateEnum> State => _state;

    /// <summary>
    ///     A progress number between 0.0 and 1.0 that shows the model's progress.
    /// </summary>
    public IObservable<double> SavingProgress => _savingProgress;

    /// <summary>
    ///     The database key of the most recently saved lesson. Null until (and unless) a lesson
    ///     has actually been saved this session.
    /// </summary>
    public int? LastFinishedLessonId { get; private set; }

    /// <summary>
    ///     Fires when the captured output loses its live screen, so the lesson video will be black
    ///     or a still image until it comes back. Fires at most once per recording.
    /// </summary>
    public IObservable<Unit> ScreenNotRecorded => _screenNotRecorded.AsObservable();

    /// <summary>
    ///     True when the output for the last finished recording is a fallback rather than a live
    ///     capture: either the screen dropped out (<see cref="ScreenNotRecorded"/>) or a recording
    ///     long enough to have been captured ended without the screen ever having confirmed it
    ///     available. Both flags clear when the next recording starts.
    /// </summary>
    public bool RecordingMissedScreen
    {
        get
        {
            lock (_screenAvailabilityGate)
            {
                // Example: a screen that never reported Available gives no warning for a 1.5 s
                // recording, but does for a 2 s one. An Unavailable report warns regardless of
                // duration.
                return _screenWasUnavailable ||
                       (!_screenWasAvailable && _recordedDuration >= UnconfirmedScreenWarningMinDuration);
            }
        }
    }
    /// <summary>
    ///     Disposes this object.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // Stopping the save comes before any member is disposed, so the save's continuation still
        // finds live subjects and token sources.
        try
        {
            // Stop any in-flight save first, so its continuation keeps the raw recording
            // instead of running against disposed members.
            StopSaveForExit();

            _monitorModel.Dispose();

            _subscriptions.Dispose();
            _screenCaptureModel.Dispose();
            _screenNotRecorded.Dispose();
            _savingProgress.Dispose();
            _progress.Dispose();
            // The scheduler only exists once a transition was posted to it; it is created lazily.
            EventLoopScheduler? transitionExecutor;
            // The executor is read under the gate because DefaultPostToUiThread may be creating it
            // at the same moment.
            lock (_saveTransitionGate)
            {
                transitionExecutor = _saveTransitionExecutor;
            }

            transitionExecutor?.Dispose();
            _state.Dispose();
            _lessonBrandingTokenSource?.Dispose();
            _lessonTask?.Dispose();
        }
        finally
        {
            // The flag is set even if a Dispose step throws, so a repeated Dispose does not try
            // the teardown again.
            _isDisposed = true;
        }
    }

    /// <summary>
    ///     Waits for the lesson save to finish, up to <paramref name="limit"/>. For an app that
    ///     must not be closed mid-save. Never throws and never cancels: the save runs to its
    ///     conclusion either way, and this only decides whether the caller keeps waiting on it.
    /// </summary>
    /// <returns>
    ///     True when the save finished in time, including when there was nothing to save.
    /// </returns>
    public async Task<bool> WaitForSaveAsync(TimeSpan limit)
    {
        Task save;
        lock (_saveGate)
        {
            save = _saveTask;
        }

        if (save.IsCompleted)
        {
            return true;
        }

        Log.Model.Info("Waiting for the lesson save to finish before closing");

        using var delayCancellation = new CancellationTokenSource();
        // The delay is cancelled once either task ends, so a long limit does not leave a pending
        // timer behind.
        var finished = await Task.WhenAny(save, Task.Delay(limit, _timeProvider, delayCancellation.Token)).ConfigureAwait(false);
        await delayCancellation.CancelAsync().ConfigureAwait(false);

        // Returning false does not stop or cancel the save; it keeps running in the background.
        if (!ReferenceEquals(finished, save))
        {
            Log.Model.Warn($"The lesson save did not finish within {limit.TotalSeconds:0} s of closing");
            return false;
        }

        return true;
    }

    /// <summary>
    ///     Stops an in-flight save so the app can close, waiting at most <see cref="ExitSaveStopLimit"/>
    ///     for it. Distinct from <see cref="Cancel"/>: that one belongs to the user and moves the
    ///     state to <see cref="LessonCaptureStateEnum.Canceled"/>. Flips the closing flag first so the
    ///     continuation leaves the raw recording where it is instead of deleting it.
    /// </summary>
    private void StopSaveForExit()
    {
        Task save;
        CancellationTokenSource? branding;
        lock (_saveGate)
        {
            // Setting the closing flag under _saveGate pairs with the read in
            // StopAndStartSaveAsync, so a save that starts concurrently still sees it.
            _closing = true;
            save = _saveTask;
            branding = _lessonBrandingTokenSource;
        }

        if (save.IsCompleted)
        {
            return;
        }

        Log.Model.Warn("Closing while a lesson is being saved; stopping the save and keeping the recording");

        try
        {
            // Only branding is cancelled. The database step instead checks the closing flag
            // directly.
            branding?.Cancel();
        }
        catch (AggregateException aggregateException)
        {
            // A cancellation callback threw; the continuation still runs, sees the
            // closing flag, and keeps the recording.
            Log.Model.Warn(aggregateException, "A callback failed while the lesson save was being stopped");
        }

        // This blocks the calling thread, which can be the UI thread during Dispose, for at most
        // ExitSaveStopLimit. The save keeps running after the timeout; it is only no longer waited
        // on.
        if (!((IAsyncResult)save).AsyncWaitHandle.WaitOne(ExitSaveStopLimit))
        {
            Log.Model.Warn($"The lesson save did not stop within {ExitSaveStopLimit.TotalSeconds:0} s");
        }
    }

    /// <summary>
    ///     Moves the state of the current save to <see cref="LessonCaptureStateEnum.SavingAborted"/>
    ///     and cancels the branding job.
    /// </summary>
    [SuppressMessage("ReSharper", "ConstantNullCoalescingCondition")]
    public void CancelSaving()
    {
        lock (_syncRoot)
        {
            int saveGeneration;
            lock (_saveTransitionGate)
            {
                saveGeneration = _saveGeneration;
            }

            // The generation is read before publishing, so this cancel applies only to the save
            // that was current at the time. A save started afterwards is left alone.
            PublishTerminalSaveState(LessonCaptureStateEnum.SavingAborted, saveGeneration);
            _lessonBrandingTokenSource?.Cancel();
        }
    }

    /// <summary>
    ///     Cancels the LessonCapture
    /// </summary>
    [SuppressMessage("ReSharper", "ConstantNullCoalescingCondition")]
    public void Cancel()
    {
        lock (_syncRoot)
        {
            int saveGeneration;
            lock (_saveTransitionGate)
            {
                saveGeneration = _saveGeneration;
            }

            // Canceled is followed at once by Stopped, so subscribers see the cancel and the model
            // ends up ready for a new recording.
            PublishSaveTransitionStates(saveGeneration, LessonCaptureStateEnum.Canceled, LessonCaptureStateEnum.Stopped);
            _lessonBrandingTokenSource?.Cancel();
            // The recording stops too; once capture ends the session block is released.
            _ = _screenCaptureModel.StopAsync();
        }
    }

    /// <summary>
    ///     Toggles whether the lesson capture is paused or not.
    /// </summary>
    public async Task TogglePauseAsync()
    {
        using (await _syncRoot.LockAsync())
        {
            Log.Model.Info("");
            if (State.Value == LessonCaptureStateEnum.Paused)
            {
                await _screenCaptureModel.ResumeAsync();
            }
            else if (State.Value == LessonCaptureStateEnum.Started)
            {
                await _screenCaptureModel.PauseAsync();
            }
        }
    }

    /// <summary>
    ///     StartAsync lesson capturing
    /// </summary>
    /// <param name="recordAudio">Whether to record audio as well or not.</param>
    public async Task StartAsync(bool recordAudio)
    {
        using (await _syncRoot.LockAsync())
        {
            if (State.Value == LessonCaptureStateEnum.Started)
            {
                return;
            }

            Log.Model.Info("");

            // A still-running branding job from the previous save is cancelled before a new
            // recording starts.
            if (_lessonBrandingTask is not null && _lessonBrandingTokenSource is not null)
            {
                await _lessonBrandingTokenSource.CancelAsync();
            }

            // We can't start a new lesson if the screen capture model is already starting, or monitoring the screen.
            if (_screenCaptureModel.State.Value != ScreenCaptureState.Started &&
                _screenCaptureModel.State.Value != ScreenCaptureState.Starting)
            {
                if (recordAudio && _settingsModel.Hardware.AudioScreenCaptureDevice.IsEnabled)
                {
                    var audioDeviceId = _settingsModel.Hardware.AudioScreenCaptureDevice.DeviceIdentifier;
                    _audioDevice = _audioDevicesModel.Devices.Items.FirstOrDefault(v =>
                    {
                        var id = v.Identifier;
                        return id is not null && id.IsWindowsAudioEndpoint && id.Equals(audioDeviceId);
                    });

                    if (_audioDevice is null)
                    {
                        // Audio was requested but the configured endpoint is missing; the start
                        // fails instead of quietly recording without sound.
                        throw new VideoException(VideoErrorEnum.AudioCaptureDeviceNotFoundError);
                    }
                }
                else
                {
                    _audioDevice = null;
                }

                // Ticks make the temp name unique per start; a new FileInfo is created for every
                // recording.
                _lessonCaptureTempFilePath = new FileInfo(
                    Path.Combine(
                        _applicationPaths.TempDir.FullName,
                        "ScreenCap-" + DateTime.Now.Ticks.ToString(CultureInfo.InvariantCulture) +
                        _screenCaptureModel.FileExtension));

                var sourceMonitor = await _getSourceMonitorAsync();

                _lessonTask = _workModel.RegisterBlockingTask(
                    "Please stop lesson capture before ending session",
                    "There is a lesson recording currently in progress, please stop it before ending the session.",
                    null,
                    StateChangeOperationEnum.EndSession,
                    TelnoRen.Model.Interfaces.Messages.MessageBoxButton.OK,
                    MelraLin.MotionCatalyst.DomainModel.TelnoRenDialogsEnum.Error);

                // The flags are reset before capture starts, so availability events from the new
                // capture are never cleared afterwards.
                lock (_screenAvailabilityGate)
                {
                    _screenWasAvailable = false;
                    _screenWasUnavailable = false;
                    _recordedDuration = TimeSpan.Zero;
                }

                try
                {
                    await _screenCaptureModel.StartAsync(new StartArgs(_audioDevice, sourceMonitor, _lessonCaptureTempFilePath));
                }
                catch
                {
                    // The blocking task is released on failure, or the session could not end while
                    // no recording is running.
                    _lessonTask?.Dispose();
                    _lessonTask = null;
                    // StopAndStartSaveAsync may have already advanced this state while we were
                    // starting; never clobber a Saving/terminal state from a late throwing start.
                    if (State.Value == LessonCaptureStateEnum.Starting)
                    {
                        _state.Value = LessonCaptureStateEnum.Stopped;
                    }
                    throw;
                }
            }
        }
    }

    /// <summary>
    ///     Resolves the monitor showing the main window on the UI thread, falling back to the
    ///     primary monitor when there is no main window.
    /// </summary>
    private async Task<Monitor> GetMainWindowMonitorAsync()
    {
        var application = System.Windows.Application.Current;

        // MainWindow and its handle may only be touched on the UI thread, so the lookup is
        // marshalled onto its Dispatcher.
        return await application.Dispatcher.InvokeAsync(() =>
        {
            var window = application?.MainWindow;
            if (window is not null)
            {
                var windowInteropHelper = new System.Windows.Interop.WindowInteropHelper(window);
                return Monitor.FromWindow(new HWND(windowInteropHelper.EnsureHandle()), User32.MonitorFlags.MONITOR_DEFAULTTONEAREST);
            }

            // No main window, e.g. during teardown
            return _monitorModel.PrimaryMonitor.InteropMonitor;
        });
    }


    /// <summary>
    ///     Stops the capture and starts saving. The outer task completes once the save has started,
    ///     the inner task when the save is done, so the save can still be cancelled in between.
    /// </summary>
    public Task<Task> StopAsync()
    {
        var result = StopAndStartSaveAsync();
        // This runs synchronously on the default scheduler, so it does not depend on the UI thread
        // being free while the app is closing.
        var errorHandler = result.Unwrap().ContinueWith(t => t.Exception, CancellationToken.None,
            TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);

        lock (_saveGate)
        {
            // Each save is chained onto the previous ones, so WaitForSaveAsync waits for every
            // save started so far, not just the latest. The errorHandler continuation reads the
            // fault, so a failed save completes this chain normally and never rethrows into the
            // waiter or goes unobserved.
            _saveTask = Task.WhenAll(_saveTask, errorHandler);
        }

        return result;
    }

    /// <summary>
    ///     Stops the capture and starts saving. Returns the task to ContinueWith to return back
    ///     from the saving
    /// </summary>
    private async Task<Task> StopAndStartSaveAsync()
    {
        // These values are read before the lock is taken, so the save uses the student and
        // instructor that were active when stop was requested.
        var lessonTitle = _activeStudentService.ActiveStudent?.FullName ?? "Lesson";
        var instructorId = _activeStudentService.ActiveInstructorId;

        using (await _syncRoot.LockAsync())
        {
            // The capture is stopped before the closing check, so the temp file is complete before
            // it is moved.
            await _screenCaptureModel.StopAsync();

            // When closing, the raw file is moved and no save runs, so no save state is published
            // for this recording.
            if (Volatile.Read(ref _closing))
            {
                Log.Model.Warn("The app closed before the lesson save started; keeping the recording");
                // No save will run, so move the raw recording out of the temp folder instead
                // of leaving it for temp cleanup.
                PreserveSourceCaptureAfterBrandingFailure(_lessonCaptureTempFilePath);
                return Task.CompletedTask;
            }

            // An errored capture has no usable file to brand, so nothing is saved and the Error
            // state remains.
            if (State.Value == LessonCaptureStateEnum.Error)
            {
                return Task.CompletedTask;
            }

            // Lowercase hh is a 12-hour clock, so recordings made 12 hours apart within the same
            // millisecond pattern would share a name.
            var fileName = $"{ProductInformation.ProductName} Lesson {DateTime.Now:yyyy-MM-dd hh-mm-ss-fff}.mp4";
            var brandedLessonFile = new FileInfo(Path.Combine(_applicationPaths.TempLessonsDir.FullName, fileName));

            var brandingTokenSource = new CancellationTokenSource();
            bool closingBeforeBrandingPublished;
            int saveGeneration;
            Task brandingTask;
            bool postedTransition = false;
            lock (_saveGate)
            {
                _lessonBrandingTokenSource = brandingTokenSource;
                // The closing flag is read under the same gate StopSaveForExit uses to read the
                // token source. Either that method sees this source and cancels it, or this code
                // sees the flag and cancels it itself.
                closingBeforeBrandingPublished = _closing;
            }

            if (closingBeforeBrandingPublished)
            {
                // The source is already published, so cancelling it here means branding starts
                // already cancelled. The closing path then keeps the raw recording.
                await brandingTokenSource.CancelAsync();
            }

            Log.Model.Info("Starting branding");
            lock (_saveTransitionGate)
            {
                _saveTransitionClaimed = false;
                // A fresh generation and a cleared claim together mark the start of a new save.
                // Any publication still carrying the old number is dropped from here on.
                saveGeneration = ++_saveGeneration;
            }

            brandingTask = AddIntroOutroInternalAsync(brandedLessonFile, _lessonCaptureTempFilePath!, saveGeneration, lessonTitle, instructorId);

            // A task that finished synchronously is not stored, so StartAsync does not try to
            // cancel a job that is already done.
            if (!brandingTask.IsCompleted)
            {
                _lessonBrandingTask = brandingTask;
            }

            lock (_saveTransitionGate)
            {
                // Only the first publisher for this generation may set the state inline. If the
                // user already cancelled during the await above, PublishSaveTransitionStates has
                // taken the claim, and Saving is not written over that outcome.
                if (!_saveTransitionClaimed)
                {
                    _saveTransitionClaimed = true;
                    // Captured while still on whatever thread StopAndStartSaveAsync was entered on,
                    // and before releasing this lock, so later transitions can be queued onto it.
                    _saveDispatcher = Dispatcher.FromThread(Thread.CurrentThread);
                    // With no Dispatcher on this thread, Saving goes through the same queue as
                    // later terminal states. That keeps them in order, so a queued Canceled cannot
                    // be overtaken by Saving.
                    if (_saveDispatcher is null)
                    {
                        // Still under the gate, so nothing else can move _saveTransitionClaimed or
                        // publish _saveDispatcher in between.
                        PostSaveTransitionStates(saveGeneration, [LessonCaptureStateEnum.Saving]);
                    }
                    else
                    {
                        postedTransition = true;
                    }
                }
            }

            if (postedTransition)
            {
                // This is outside the lock because subscribers run synchronously on the state
                // write. Running them under _saveTransitionGate could deadlock with a subscriber
                // that calls back into this model.
                _state.Value = LessonCaptureStateEnum.Saving;
            }

            return brandingTask;
        }
    }

    /// <summary>
    ///     Maps the screen capture model's state onto the lesson capture state.
    /// </summary>
    private void HandleScreenCaptureServiceStateChanged(ScreenCaptureState newState)
    {
        ErrorMessage = null;
        ErrorException = null;
        switch (newState)
        {
            case ScreenCaptureState.NotCapturing:
                // The end-session blocker is released as soon as capture stops, even while the
                // save is still running.
                _lessonTask?.Dispose();
                break;
            case ScreenCaptureState.Paused:
                _state.Value = LessonCaptureStateEnum.Paused;
                break;
            case ScreenCaptureState.Starting:
                _state.Value = LessonCaptureStateEnum.Starting;
                break;
            case ScreenCaptureState.Started:
                _state.Value = LessonCaptureStateEnum.Started;
                break;
            case ScreenCaptureState.Error:
                ErrorException = _screenCaptureModel.ErrorException;
                ErrorMessage = ErrorException?.Message;
                _state.Value = LessonCaptureStateEnum.Error;
                _lessonTask?.Dispose();
                break;
            case ScreenCaptureState.Stopped:
            case ScreenCaptureState.Stopping:
            case ScreenCaptureState.Pausing:
                // No matching lesson state; the save path publishes the terminal state separately.
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(newState), newState, null);
        }
    }

    /// <summary>
    ///     Message of the last screen capture error, if any.
    /// </summary>
    public string? ErrorMessage { get; private set; }

    /// <summary>
    ///     The exception behind the last error, if any.
    /// </summary>
    public Exception? ErrorException { get; private set; }

    private void HandleDurationChanged(TimeSpan duration)
    {
        lock (_screenAvailabilityGate)
        {
            // Only the largest reported duration is kept, so a late or reset duration event, such
            // as zero on stop, cannot pull the value below the threshold after the fact.
            if (duration > _recordedDuration)
            {
                _recordedDuration = duration;
            }
        }
    }

    private void HandleScreenAvailabilityChanged(ScreenCaptureAvailability availability)
    {
        var raiseNotRecorded = false;
        lock (_screenAvailabilityGate)
        {
            switch (availability)
            {
                case ScreenCaptureAvailability.Available:
                    _screenWasAvailable = true;
                    break;
                case ScreenCaptureAvailability.Unavailable:
                    // The event is raised only on the first Unavailable of a recording. The flag
                    // is reset only in StartAsync, so later drop-outs in the same recording stay
                    // silent.
                    raiseNotRecorded = !_screenWasUnavailable;
                    _screenWasUnavailable = true;
                    break;
            }
        }

        // The event is raised outside the lock, so subscribers that read RecordingMissedScreen do
        // not re-enter the gate while it is held.
        if (raiseNotRecorded)
        {
            Log.Model.Warn("The screen is not being recorded; the lesson video will be black or a still image until it comes back");
            _screenNotRecorded.OnNext(Unit.Default);
        }
    }

    /// <param name="terminalState">
    ///     The state the save path publishes: <see cref="LessonCaptureStateEnum.Canceled"/>,
    ///     <see cref="LessonCaptureStateEnum.SavingAborted"/>, or
    ///     <see cref="LessonCaptureStateEnum.Stopped"/>.
    /// </param>
    /// <param name="generation">
    ///     Identifies the save this publication is on behalf of; it is dropped when a newer save
    ///     has started meanwhile.
    /// </param>
    private void PublishTerminalSaveState(LessonCaptureStateEnum terminalState, int generation)
    {
        PublishSaveTransitionStates(generation, terminalState);
    }

    private void PublishSaveTransitionStates(int generation, params LessonCaptureStateEnum[] states)
    {
        bool claimFirst;
        lock (_saveTransitionGate)
        {
            // A stale generation means a newer StopAndStartSaveAsync has incremented the counter.
            // Its states win, and an old save's Canceled or SavingAborted must not overwrite them.
            if (generation != _saveGeneration)
            {
                Log.Model.Warn($"Dropping {string.Join(", ", states)} from save generation {generation}: " +
                     $"generation {_saveGeneration} is now in progress, and its own outcome " +
                     "already reached the user by the time this one arrived.");
                return;
            }

            // Once any transition for this generation has been claimed, later ones are posted
            // rather than written inline. They then queue behind the earlier Saving and are not
            // applied before it.
            claimFirst = _saveTransitionClaimed;
            _saveTransitionClaimed = true;
        }

        if (claimFirst)
        {
            PostSaveTransitionStates(generation, states);
        }
        else
        {
            foreach (var state in states)
            {
                _state.Value = state;
            }
        }
    }

    private void PostSaveTransitionStates(int generation, LessonCaptureStateEnum[] states)
    {
        // States posted after closing begins are discarded. The close path relies on the raw
        // recording being kept, not on the state being published.
        if (Volatile.Read(ref _closing))
        {
            // Nobody reads the state anymore once the app is closing.
            return;
        }

        try
        {
            PostSaveTransitionStatesCore(generation, states);
        }
        catch (ObjectDisposedException) when (Volatile.Read(ref _closing))
        {
            // A concurrent Dispose while closing; nothing left to publish to.
        }
    }

    private void PostSaveTransitionStatesCore(int generation, LessonCaptureStateEnum[] states)
    {
            // By the time this runs, a newer save may have started; only the current
            // generation is allowed to publish.
            _postToUiThread(() =>
            {
                // Once disposed or closing, the subject may already be gone, so the write is
                // skipped entirely.
                if (_isDisposed || Volatile.Read(ref _closing))
                {
                    return;
                }

                lock (_saveTransitionGate)
                {
                    // The generation is checked again inside the callback because a newer save can
                    // begin between posting and running.
                    if (generation != _saveGeneration)
                    {
                        Log.Model.Warn($"Dropping posted {string.Join(", ", states)} from save generation {generation}: generation {_saveGeneration} started before this callback " +
                             "ran.");
                        return;
                    }
                }

                try
                {
                    foreach (var state in states)
                    {
                        _state.Value = state;
                    }
                }
                catch (ObjectDisposedException) when (Volatile.Read(ref _closing))
                {
                    // A closing app can dispose this model while the posted transition still
                    // runs. No subscriber owns the transition anymore.
                }
                catch (Exception aex)
                {
                    Log.Model.Error(aex, "Failed to post " + string.Join(", ", states) + " to a subscriber. Usually a subscriber threw after the write already stored, so replay/new subscribers still see it correctly and only this notification's propagation stopped here -- but if _state was disposed before this ran, the write itself never stored and no one will ever see it.");
                }
            });
    }

    /// <summary>
    ///     Production delivery for the terminal save states: the Dispatcher queue of the thread
    ///     the save was entered on when there is one, otherwise a dedicated worker.
    /// </summary>
    private void DefaultPostToUiThread(Action action)
    {
        Dispatcher? dispatcher;
        EventLoopScheduler? executor = null;
        lock (_saveTransitionGate)
        {
            dispatcher = _saveDispatcher;
            if (dispatcher is null)
            {
                // The worker is created lazily under the gate, so concurrent posts share one event
                // loop and run in posting order.
                executor = _saveTransitionExecutor ??= new EventLoopScheduler();
            }
        }

        if (dispatcher is not null)
        {
            // BeginInvoke queues the action and does not run it inline. Posted states therefore
            // always run after the current Dispatcher work item, including any inline Saving
            // write.
            dispatcher.BeginInvoke(action);
        }
        else
        {
            executor!.Schedule(action);
        }
    }

    /// <summary>
    ///     Moves the raw recording into <see cref="IApplicationPaths.LessonsDir"/> under a unique
    ///     name, so temp cleanup does not delete it. Returns the moved file, or null when there
    ///     was nothing to move or the move failed.
    /// </summary>
    private FileInfo? PreserveSourceCaptureAfterBrandingFailure(FileInfo? tempFilePath)
    {
        // With nothing on disk there is nothing to keep, and null tells the caller no copy exists.
        if (tempFilePath is null || !tempFilePath.Exists)
        {
            return null;
        }

        try
        {
            var destination = BuildUniquePreservedRecordingPath(tempFilePath.Extension);
            File.Move(tempFilePath.FullName, destination.FullName);
            return destination;
        }
        catch (Exception ex)
        {
            // Errors are logged and swallowed so that a failed rescue never hides the original
            // failure.
            Log.Model.Error(ex, "Failed to preserve the raw recording after a branding failure");
            return null;
        }
    }

    /// <summary>
    ///     Builds an unused recording path in <see cref="IApplicationPaths.LessonsDir"/>,
    ///     appending a collision counter instead of trusting the millisecond timestamp alone.
    /// </summary>
    private FileInfo BuildUniquePreservedRecordingPath(string extension)
    {
        var baseName = $"{ProductInformation.ProductName} Recovered Recording {_timeProvider.GetLocalNow().LocalDateTime:yyyy-MM-dd HH-mm-ss-fff}";
        var candidate = new FileInfo(Path.Combine(_applicationPaths.LessonsDir.FullName, baseName + extension));
        var counter = 2;
        // Example: if "… 12-00-00-000.mp4" exists, "… 12-00-00-000 (2).mp4" is tried next, then
        // (3), and so on.
        while (candidate.Exists)
        {
            candidate = new FileInfo(Path.Combine(_applicationPaths.LessonsDir.FullName, $"{baseName} ({counter}){extension}"));
            counter++;
        }

        return candidate;
    }

    private Task<object> BrandLessonAsync(
        FileInfo tempFilePath,
        FileInfo brandedLessonFile,
        IProgress<double> progress,
        CancellationToken cancellationToken)
    {
        var introAnimation = _animationFactory.Create("Introduction");
        var outroAnimation = _animationFactory.Create("Outroduction");

        var job = _videoIntroOutroBrandingService.CreateVideoBrandingJob(
            tempFilePath,
            brandedLessonFile,
            introAnimation,
            outroAnimation,
            new Size(
                _settingsModel.Lesson.MaxSize.Width,
                _settingsModel.Lesson.MaxSize.Height),
            progress,
            _screenCaptureServiceFactory.VideoCodecName,
            cancellationToken
        );

        return job.Start(null);
    }

    /// <summary>
    ///     Default thumbnail generator: extracts a frame of the saved lesson video with FFmpeg.
    ///     Injectable through the constructor so a save can run without FFmpeg.
    /// </summary>
    private static async Task CreateThumbnailAsync(FileInfo videoFile, FileInfo thumbnailFile)
    {
        using (var thumbnailGenerator = new FFThumbnailGenerator())
        {
            await thumbnailGenerator
                .CreateThumbnailAsync(videoFile, thumbnailFile, 1.0, default)
                .ConfigureAwait(false);
        }
    }

    private async Task<int> SaveLessonToDatabaseAsync(FileInfo fileInfo, string lessonTitle, int instructorId)
    {
        // The destination keeps the temp file's name. A file with that name already in LessonsDir
        // makes File.Move throw before anything is moved.
        var destinationFilePath = Path.Combine(_applicationPaths.LessonsDir.FullName, fileInfo.Name);
        var destFileInfo = new FileInfo(destinationFilePath);

        // This is checked before the move, so a close that is already under way never moves the
        // file at all.
        if (Volatile.Read(ref _closing))
        {
            throw new OperationCanceledException();
        }

        // From this point the video lives in LessonsDir. Any failure below is wrapped in
        // LessonAlreadyMovedException, so the caller knows not to look for it in the temp folder.
        File.Move(fileInfo.FullName, destinationFilePath);

        try
        {
            // The thumbnail sits next to the video with the same base name, for example "X Lesson
            // 2024-01-01 03-04-05-006.jpg" beside the .mp4.
            var lessonThumbnail = new FileInfo(Path.ChangeExtension(destFileInfo.FullName, ".jpg"));

            await _createThumbnailAsync(destFileInfo, lessonThumbnail).ConfigureAwait(false);

            var lesson = new Lesson
            {
                Title = lessonTitle, CreationDate = _timeProvider.GetLocalNow().LocalDateTime,
                VideoFilenameRaw = destFileInfo.FullName,
                ThumbnailFilenameRaw = lessonThumbnail.FullName
            };

            // If the app closed meanwhile, move the video back and remove the thumbnail, so the
            // recording is kept instead of being half saved.
            if (Volatile.Read(ref _closing))
            {
                // The video goes back to its temp name so the closing path finds the recording
                // where it expects it. This must happen before the lesson row is added, or the
                // database would point at a missing file.
                File.Move(destFileInfo.FullName, fileInfo.FullName);
                try
                {
                    lessonThumbnail.Delete();
                }
                catch (Exception ex)
                {
                    // A leftover thumbnail is tolerated; the close continues with the video
                    // already restored.
                    Log.Model.Warn(ex, "Failed to delete the lesson thumbnail while closing");
                }

                throw new OperationCanceledException();
            }

            // Add the lesson to the database.
            return
                (await _unitOfWork.DoAsync(ctx => ctx.AddLessonToInstructor(instructorId, lesson))
                    .ConfigureAwait(false)).Id;
        }
        catch (Exception ex) when (ex is not OperationCanceledException || !Volatile.Read(ref _closing))
        {
            // Tell the caller the lesson file was already moved.
            throw new LessonAlreadyMovedException(ex);
        }
    }


}
