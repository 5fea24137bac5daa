/*
 * Records a screen-capture lesson, then saves it as a branded video linked to the active
 * instructor. StartAsync picks the audio device, a temp file and the monitor of the main window,
 * registers a task that blocks ending the session, and starts the capture model. The capture
 * model's state changes are mapped into the lesson state. StopAsync stops capture and launches a
 * background job that adds intro and outro animations, moves the result into the lessons folder
 * with a thumbnail and stores a Lesson record. The async entry points run one at a time under an
 * async lock.
 */
#region

using System;
using System.IO;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Time;
using MelraLin.Video.Branding;
using MelraLin.Video.Encoding;
using MelraLin.Video.FFmpeg;
using MelraLin.Video.ScreenCapture;
using MelraLin.Win32.InteropHelpers;
using MelraLin.Win32.Windowing;
using MelraLin.Video.Core;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using Nito.AsyncEx;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using MelraLin.Collect.Core.Audio;
using MelraLin.Utils;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types;
using TelnoRen.Model.Hardware.Audio;
using TelnoRen.Model.Interfaces.Messages;

#endregion

namespace TelnoRen.Model.LessonCapture;

public sealed class LessonScreenCaptureModel : IDisposable {
    private readonly IApplicationPaths _applicationPaths;
    private readonly IFileDeleteHelper _fileDeleteHelper;
    private readonly IDbRepository _repository;
    /// <summary>
    /// Public saving progress, starting at 0. The constructor's subscription feeds it from
    /// _progress, and it is set back to 0 at the start and end of each save.
    /// </summary>
    private readonly BehaviorSubject<double> _savingProgress = new(0);
    private readonly ScreenCaptureModel _screenCaptureModel;
    private readonly ISettingsModel _settingsModel;
    private readonly VideoIntroOutroBrandingService _videoIntroOutroBrandingService;
    private readonly DisposableGroup _subscriptions = new();
    private readonly IActiveStudentService _activeStudentService;
    private readonly MonitorModel _monitorModel;
    private readonly IAudioDevicesModel _audioDevicesModel;
    private readonly MelraLin.Video.Core.ILessonAnimationFactory _animationFactory;
    /// <summary>
    /// StartAsync, StopAsync and TogglePauseAsync hold this across their awaits, so those three run
    /// one at a time.
    /// </summary>
    private readonly Nito.AsyncEx.AsyncLock _syncRoot = new();
    private readonly IWorkModel _workModel;
    /// <summary>
    /// Set on each start; null when audio is not recorded.
    /// </summary>
    private IAudioDevice? _audioDevice;
    /// <summary>
    /// StopAsync sets this and its token source below, and the save job's finally block clears
    /// both. Non-null therefore means a save may still be running.
    /// </summary>
    private Task? _lessonBrandingTask;
    private CancellationTokenSource? _lessonBrandingTokenSource;
    /// <summary>
    /// The raw capture file written during recording. The save job reads it as its source and marks
    /// it for deletion after each save attempt.
    /// </summary>
    private FileInfo? _lessonCaptureTempFilePath;
    private bool _isDisposed;
    /// <summary>
    /// Registration that blocks ending the session while recording. It is disposed on Cancel, when
    /// capture returns to NotStarted, and on capture error.
    /// </summary>
    private ISystemStateBlockingTask? _lessonTask;
    /// <summary>
    /// Progress sink handed to the branding job; its values are relayed into _savingProgress.
    /// </summary>
    private readonly MelraLin.Utils.Rx.ObservableProgress<double> _progress = new();
    private readonly MelraLin.Utils.Rx.ObservableProperty<LessonCaptureStateEnum> _state =
        new(LessonCaptureStateEnum.Stopped);

    public LessonScreenCaptureModel(
        ISettingsModel settingsModel,
        IApplicationPaths applicationPaths,
        IFileDeleteHelper fileDeleteHelper,
        IActiveStudentService activeStudentService,
        IDbRepository repository,
        IScreenCaptureServiceFactoryFactory screenCaptureServiceFactoryFactory,
        VideoFramesEncoderFactory videoFramesEncoderFactory,
        IAudioDevicesModel audioDevicesModel,
        MelraLin.Video.Core.ILessonAnimationFactory animationFactory,
        IWorkModel workModel) {
        ArgumentNullException.ThrowIfNull(videoFramesEncoderFactory);
        ArgumentNullException.ThrowIfNull(audioDevicesModel);
        ArgumentNullException.ThrowIfNull(animationFactory);
        _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
        _applicationPaths = applicationPaths ?? throw new ArgumentNullException(nameof(applicationPaths));
        _fileDeleteHelper = fileDeleteHelper ?? throw new ArgumentNullException(nameof(fileDeleteHelper));
        _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
        _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        _audioDevicesModel = audioDevicesModel;
        _animationFactory = animationFactory;
        _workModel = workModel ?? throw new ArgumentNullException(nameof(workModel));

        _monitorModel = new MonitorModel();
        _subscriptions.Add(_progress.Subscribe(v => _savingProgress.OnNext(v)));

        // The factory is created once here, so the capture implementation is fixed for the life of
        // this model.
        var screenCaptureServiceFactory = screenCaptureServiceFactoryFactory.Create();
        _screenCaptureModel = new ScreenCaptureModel(screenCaptureServiceFactory);
        _videoIntroOutroBrandingService =
            new VideoIntroOutroBrandingService(_applicationPaths.TempDir, fileDeleteHelper, videoFramesEncoderFactory);
        _subscriptions.Add(_screenCaptureModel.State.Subscribe(HandleScreenCaptureServiceStateChanged));
    }

    public IObservable<TimeSpan> Duration => _screenCaptureModel.Duration;

    public IObservableProperty<LessonCaptureStateEnum> State => _state;

    public IObservable<double> SavingProgress => _savingProgress;

    public string? ErrorMessage { get; private set; }

    public int? LastFinishedLessonId { get; private set; }

    /// <summary>
    /// Runs once. The flag is set in finally, so even if a disposal step throws, the object counts
    /// as disposed and a later call does nothing.
    /// </summary>
    public void Dispose() {
        if (_isDisposed) return;
        try {
            _monitorModel.Dispose();
            _subscriptions.Dispose();
            _screenCaptureModel.Dispose();
            _savingProgress.Dispose();
            _progress.Dispose();
            _state.Dispose();
            _lessonBrandingTokenSource?.Dispose();
            _lessonTask?.Dispose();
        } finally {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Sets SavingAborted even when no save is running; a null token source only skips the cancel.
    /// If a running job then ends with OperationCanceledException, its catch sets SavingAborted
    /// again.
    /// </summary>
    public void CancelSaving() {
        lock (_syncRoot) {
            _state.Value = LessonCaptureStateEnum.SavingAborted;
            _lessonBrandingTokenSource?.Cancel();
        }
    }

    /// <summary>
    /// Observers see Canceled followed at once by Stopped. Stopping the capture is not awaited, and
    /// the blocking registration is released immediately. Later capture states still arrive through
    /// the state handler.
    /// </summary>
    public void Cancel() {
        lock (_syncRoot) {
            _state.Value = LessonCaptureStateEnum.Canceled;
            _lessonBrandingTokenSource?.Cancel();
            _ = _screenCaptureModel.StopAsync();
            _lessonTask?.Dispose();
            _lessonTask = null;
            _state.Value = LessonCaptureStateEnum.Stopped;
        }
    }

    /// <summary>
    /// Acts only in Paused or Started and does nothing otherwise. The lesson state follows once the
    /// capture model reports its new state.
    /// </summary>
    public async Task TogglePauseAsync() {
        using var _ = await _syncRoot.LockAsync();
        Log.Model.Info("");
        if (State.Value == LessonCaptureStateEnum.Paused) {
            await _screenCaptureModel.ResumeAsync();
        } else if (State.Value == LessonCaptureStateEnum.Started) {
            await _screenCaptureModel.PauseAsync();
        }
    }

    public async Task StartAsync(bool recordAudio) {
        using var _ = await _syncRoot.LockAsync();
        if (State.Value == LessonCaptureStateEnum.Started) return;
        Log.Model.Info("");

        // A save still running from an earlier lesson is cancelled and awaited first. It would
        // otherwise delete or move temp files while the new recording starts.
        var pendingBrandingTask = _lessonBrandingTask;
        var pendingBrandingTokenSource = _lessonBrandingTokenSource;
        if (pendingBrandingTask != null && pendingBrandingTokenSource != null) {
            await pendingBrandingTokenSource.CancelAsync();
            await pendingBrandingTask;
        }
        // The lesson-state check above lets a capture that is still starting through. This check
        // also returns when the capture model is Staring or Started.
        if (_screenCaptureModel.State.Value is ScreenCaptureState.Staring or ScreenCaptureState.Started) return;

        // Audio is recorded only when requested and enabled in settings. If the configured device
        // is not in the current list, this throws before the file, monitor or blocking task is set
        // up.
        if (recordAudio && _settingsModel.Hardware.AudioScreenCaptureDevice.IsEnabled) {
            var audioDeviceId = _settingsModel.Hardware.AudioScreenCaptureDevice.DeviceIdentifier;
            _audioDevice = _audioDevicesModel.Devices.Items.FirstOrDefault(v =>
                v.Identifier.Equals(audioDeviceId));
            if (_audioDevice == null) throw new VideoException(VideoErrorEnum.AudioDeviceNotFound);
        } else {
            _audioDevice = null;
        }

        // Ticks keep names distinct per start; for example, ticks 1234 give "ScreenCap-1234" plus
        // the capture model's extension.
        _lessonCaptureTempFilePath = new FileInfo(Path.Combine(_applicationPaths.TempDir.FullName,
            @"ScreenCap-" + DateTime.Now.Ticks +
            _screenCaptureModel.FileExtension));

        var wpfApp = Application.Current;
        // Runs on the WPF dispatcher because the main window and its handle belong to the UI
        // thread. EnsureHandle yields a handle even before the window is shown.
        // MONITOR_DEFAULTTONEAREST picks the closest monitor if the window is off-screen. Without
        // a main window, the primary monitor is used.
        var startedOnMonitor = await wpfApp.Dispatcher.InvokeAsync(() => {
            var window = wpfApp?.MainWindow;
            if (window != null) {
                var interopWindow = new System.Windows.Interop.WindowInteropHelper(window);
                return MelraLin.Win32.InteropHelpers.Monitor.FromWindow(
                    new Vanara.PInvoke.HWND(interopWindow.EnsureHandle()),
                    Vanara.PInvoke.User32.MonitorFlags.MONITOR_DEFAULTTONEAREST);
            }

            return _monitorModel.PrimaryMonitor.InteropMonitor;
        });

        // Registered before capture starts, so ending the session is blocked and shows an OK-only
        // error dialog. It is released on Cancel, on capture NotStarted or on capture error.
        _lessonTask = _workModel.RegisterBlockingTask(
            "Please stop lesson capture before ending session",
            "There is a lesson recording currently in progress, please stop it before ending the session.",
            null,
            StateChangeOperationEnum.EndSession,
            TelnoRen.Model.Interfaces.Messages.MessageBoxButton.OK, // Ok only
            TelnoRenDialogsEnum.ErrorMessageBox);

        await _screenCaptureModel.StartAsync(new StartArgs(_audioDevice, startedOnMonitor,
            _lessonCaptureTempFilePath));
    }

    /// <summary>
    /// The outer task completes once capture has stopped and the save has been launched; the inner
    /// task is the save itself. After a capture error nothing is saved, and the inner task is
    /// already complete.
    /// </summary>
    public async Task<Task> StopAsync() {
        using var _ = await _syncRoot.LockAsync();
        await _screenCaptureModel.StopAsync();

        if (_state.Value == LessonCaptureStateEnum.Error)
            return Task.CompletedTask;

        // The millisecond part keeps names distinct. The file keeps this name when it is later
        // moved into the lessons folder.
        var fileName =
            $"{ProductInformation.ProductName} Lesson {DateTime.Now:yyyy-MM-dd hh-mm-ss-fff}.mp4";
        var brandedLessonFile = new FileInfo(Path.Combine(_applicationPaths.TempLessonsDir.FullName, fileName));
        // A new source for each save. CancelSaving, Cancel and the next StartAsync cancel the save
        // through it.
        _lessonBrandingTokenSource = new CancellationTokenSource();

        // Start entirely separate task for intro & outro addition
        Log.Model.Info("Starting branding");
        // The state becomes Saving before the task starts, so a fast failure sets its terminal
        // state after this line.
        _state.Value = LessonCaptureStateEnum.Saving;
        // Not awaited here, so the lock is released as soon as the save is launched while the save
        // keeps running.
        _lessonBrandingTask = AddIntroOutroInternalAsync(brandedLessonFile);

        return _lessonBrandingTask;
    }

    /// <summary>
    /// ErrorMessage is cleared on every change, so it holds text only while the latest capture
    /// state is Error. Stopping, ResumingViaStart and Stopped leave the lesson state unchanged;
    /// StopAsync moves it to Saving. Any unknown value throws.
    /// </summary>
    private void HandleScreenCaptureServiceStateChanged(ScreenCaptureState newState) {
        ErrorMessage = null;
        switch (newState) {
            case ScreenCaptureState.NotStarted:
                _lessonTask?.Dispose();
                break;
            case ScreenCaptureState.Paused:
                _state.Value = LessonCaptureStateEnum.Paused;
                break;
            case ScreenCaptureState.Staring:
                _state.Value = LessonCaptureStateEnum.Starting;
                break;
            case ScreenCaptureState.Started:
                _state.Value = LessonCaptureStateEnum.Started;
                break;
            case ScreenCaptureState.Error:
                ErrorMessage = _screenCaptureModel.ErrorException?.Message;
                _state.Value = LessonCaptureStateEnum.Error;
                _lessonTask?.Dispose();
                break;
            case ScreenCaptureState.Stopping:
            case ScreenCaptureState.ResumingViaStart:
            case ScreenCaptureState.Stopped:
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(newState), newState, null);
        }
    }

    /// <summary>
    /// Brands the raw capture with intro and outro animations scaled to the configured maximum
    /// lesson size, then stores the result. The save ends in SavingFinished, in SavingAborted on
    /// cancellation, or in SavingFailed on any other exception. In the last two cases the branded
    /// file is marked for deletion. After each ConfigureAwait(false), the later steps, including
    /// state updates, may run on a thread-pool thread.
    /// </summary>
    private async Task AddIntroOutroInternalAsync(FileInfo brandedLessonFile) {
        try {
            _savingProgress.OnNext(0);
            var intro = _animationFactory.Create("Introduction");
            var outro = _animationFactory.Create("Outroduction");

            // With no token source, CancellationToken.None is passed and the job cannot be
            // cancelled.
            var brandingJob = _videoIntroOutroBrandingService.CreateVideoBrandingJob(
                _lessonCaptureTempFilePath!,
                brandedLessonFile,
                intro,
                outro,
                new MelraLin.Utils.Types.Size(_settingsModel.Lesson.MaxSize.Width, _settingsModel.Lesson.MaxSize.Height),
                _progress,
                _lessonBrandingTokenSource?.Token ?? CancellationToken.None);
            await brandingJob.Start().ConfigureAwait(false);

            Log.Model.Info("Branding task completed");

            var lessonId = await SaveLessonToDatabaseAsync(brandedLessonFile).ConfigureAwait(false);
            // The id is set before SavingFinished, so observers of that state can already read it.
            LastFinishedLessonId = lessonId;
            _state.Value = LessonCaptureStateEnum.SavingFinished;
        } catch (OperationCanceledException) {
            Log.Model.Warn("Branding task cancelled");
            await _fileDeleteHelper.MarkFileForDeletionAsync(brandedLessonFile).ConfigureAwait(false);
            _state.Value = LessonCaptureStateEnum.SavingAborted;
        } catch (Exception ex) {
            Log.Model.Error(ex, "Branding task failed");
            await _fileDeleteHelper.MarkFileForDeletionAsync(brandedLessonFile).ConfigureAwait(false);
            _state.Value = LessonCaptureStateEnum.SavingFailed;
        } finally {
            // Runs for every outcome. The raw capture is marked for deletion if it still exists,
            // and the task fields are cleared so the next StartAsync finds no pending save.
            if (_lessonCaptureTempFilePath is { Exists: true })
                await _fileDeleteHelper.MarkFileForDeletionAsync(_lessonCaptureTempFilePath).ConfigureAwait(false);
            _lessonBrandingTokenSource = null;
            _lessonBrandingTask = null;
            _savingProgress.OnNext(0);
        }
    }

    /// <summary>
    /// Moves the branded file into the lessons folder under the same name, writes a .jpg thumbnail
    /// beside it, adds a Lesson to the active instructor and returns the new id. File.Move throws
    /// if the destination already exists; the save job then reports SavingFailed.
    /// </summary>
    private async Task<int> SaveLessonToDatabaseAsync(FileInfo fileInfo) {
        var destinationFile = Path.Combine(_applicationPaths.LessonsDir.FullName, fileInfo.Name);
        var destFileInfo = new FileInfo(destinationFile);
        File.Move(fileInfo.FullName, destinationFile);
        var lessonThumbnail = new FileInfo(Path.ChangeExtension(destFileInfo.FullName, ".jpg"));
        using (var thumbnailGenerator = new FFThumbnailGenerator()) {
            await thumbnailGenerator.CreateThumbnailAsync(destFileInfo, lessonThumbnail, 1d).ConfigureAwait(false);
        }

        // The lesson is named after the active student, or "Lesson" when no student is active.
        var newLesson = new Lesson(_activeStudentService.ActiveStudent?.FullName ?? "Lesson",
            destFileInfo.FullName, lessonThumbnail.FullName,
            DateTime.Now);

        var result = await _repository.DoAsync(ctx => ctx.AddLessonToInstructor(_activeStudentService.ActiveInstructorId, newLesson))
            .ConfigureAwait(false);
        return result.id;
    }
}
