/*
 * Builds the top-level assessment screen state: it holds the child panel view models, turns
 * capture-engine notifications into the IsCapturing, IsBuffering and IsPlaying flags, and reacts
 * to work-model events for opening and closing takes, system-state changes and session exit. Each
 * handler adjusts the shared analysis mode, the tools panel and the multi-view layout, so the same
 * fields are written from several event paths. The constructor subscribes to all these sources
 * before it starts the work session and opens the student or group picker, and every subscription
 * is tied to Cleanup.
 */
using System;
using System.Windows.Input;
using DynamicData;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Capture;
using MelraLin.MotionCatalyst.DomainModel.Capture.NotifParameters;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.JobManager;
using MotionCatalyst.Logging;
using MotionCatalyst.Present;
using MotionCatalyst.Present.Dialogs;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Gui;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Assessment;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Persistence.Cache;
using TelnoRen.ViewModel.Analysis;
using TelnoRen.ViewModel.Helpers;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Assessment;
using TelnoRen.ViewModel.Interfaces.Dialogs.Users;
using TelnoRen.ViewModel.Windows.DebugViewer2;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;

namespace TelnoRen.ViewModel.Assessment;

/// <summary>
/// ViewModel implementing <see cref="IAssessmentVM"/>.
/// </summary>
public partial class AssessmentVM : ReactiveObject, IAssessmentVM
{
    /// <summary>
    /// The work model is the source of the take, system-state and session-exit events handled
    /// below, and of the per-session touched-takes collection.
    /// </summary>
    private readonly IWorkModel _workModel;
    private readonly IAssessmentModel _assessmentModel;
    private readonly ISystemStateModel _systemStateModel;
    private readonly IPlaybackModel _playbackModel;
    private readonly OnlineCacheModel _onlineCacheModel;
    private readonly ISettingsModel _settingsModel;
    private readonly AnalysisPlaybackModel _analysisPlaybackModel;
    /// <summary>
    /// Shared analysis mode (None, PlayBack, Buffering) that the take and system-state handlers
    /// switch between.
    /// </summary>
    private readonly IAnalysisModeVM _analysisModeVM;

    /// <summary>
    /// The three helpers below back the read-only state flags; each starts at false and is updated
    /// on the main UI scheduler.
    /// </summary>
    private readonly ObservableAsPropertyHelper<bool> _isCapturingProp;
    private readonly ObservableAsPropertyHelper<bool> _isBufferingProp;

    private readonly ObservableAsPropertyHelper<bool> _isPlayingProp;

    /// <summary>
    /// Backing field for CurrentMultiViewMode; it is changed only by HandleWorkspaceTakeOpened when
    /// it leaves compare mode.
    /// </summary>
    private MultiViewModeEnum _currentMultiViewMode;

    /// <summary>
    ///     Initializes a new instance of the <see cref="AssessmentVM"/> class.
    /// </summary>
    /// <param name="workModel">Active work-session state.</param>
    /// <param name="model">Assessment-wide orchestration.</param>
    /// <param name="systemStateModel">Idle / buffering / capturing state.</param>
    /// <param name="playbackModel">Per-viewport playback bindings.</param>
    /// <param name="onlineCacheModel">Online cache.</param>
    /// <param name="settingsModel">Application-wide settings.</param>
    /// <param name="librarySync">Cloud library synchroniser.</param>
    /// <param name="autoUploadModel">Auto-upload orchestration.</param>
    /// <param name="analysisPlaybackModel">Playback analysis pipeline.</param>
    /// <param name="analysisModeVM">Analysis mode VM.</param>
    /// <param name="multiView">Multi-view layout / playback VM.</param>
    /// <param name="stack">Take stack VM.</param>
    /// <param name="tools">Analysis tools panel.</param>
    /// <param name="recording">Recording controls.</param>
    /// <param name="hotKey">Hot-keys VM.</param>
    /// <param name="analysisCaptureVM">Recording-tab controller.</param>
    /// <param name="homeMenu">Home menu VM.</param>
    /// <param name="tasks">Active background tasks panel.</param>
    /// <param name="obvaNexLogin">ObvaNex login state.</param>
    /// <param name="bookmarks">Bookmarks panel.</param>
    /// <param name="captureModel">Capture engine.</param>
    /// <param name="activeCaptureModel">Currently selected capture.</param>
    /// <param name="jobManager">Job queue manager.</param>
    /// <param name="activeStudentService">Active-student state.</param>
    /// <param name="selectStudentOrGroupDialog">Student / group picker dialog.</param>
    /// <param name="schedulers">Rx schedulers.</param>
    public AssessmentVM(
        IWorkModel workModel,
        IAssessmentModel model,
        ISystemStateModel systemStateModel,
        IPlaybackModel playbackModel,
        OnlineCacheModel onlineCacheModel,
        ISettingsModel settingsModel,
        IOLibrarySyncModel librarySync,
        IAutoUploadModel autoUploadModel,
        AnalysisPlaybackModel analysisPlaybackModel,
        IAnalysisModeVM analysisModeVM,
        IMultiViewVM multiView,
        IStackVM stack,
        IToolsVM tools,
        IRecordingVM recording,
        IHotKeyVM hotKey,
        IAnalysisCaptureVM analysisCaptureVM,
        IHomeMenuVM homeMenu,
        ITasksProgressVM tasks,
        IObvaNexCurrentLoginVM obvaNexLogin,
        IBookmarksVM bookmarks,
        ICaptureModel captureModel,
        IActiveCaptureModel activeCaptureModel,
        IJobManager jobManager,
        IActiveStudentService activeStudentService,
        ISelectStudentOrGroupDialogVM selectStudentOrGroupDialog,
        MelraLin.Utils.Rx.ISchedulers schedulers)
    {
        _workModel = workModel ?? throw new ArgumentNullException(nameof(workModel));
        _assessmentModel = model ?? throw new ArgumentNullException(nameof(model));
        _systemStateModel = systemStateModel ?? throw new ArgumentNullException(nameof(systemStateModel));
        _playbackModel = playbackModel ?? throw new ArgumentNullException(nameof(playbackModel));
        _onlineCacheModel = onlineCacheModel ?? throw new ArgumentNullException(nameof(onlineCacheModel));
        _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
        _analysisPlaybackModel = analysisPlaybackModel ?? throw new ArgumentNullException(nameof(analysisPlaybackModel));
        _analysisModeVM = analysisModeVM ?? throw new ArgumentNullException(nameof(analysisModeVM));

        // Null-checks the parameter here because it is later captured by the debug-view command.
        captureModel = captureModel ?? throw new ArgumentNullException(nameof(captureModel));

        MultiView = multiView ?? throw new ArgumentNullException(nameof(multiView));
        Stack = stack ?? throw new ArgumentNullException(nameof(stack));
        HotKey = hotKey ?? throw new ArgumentNullException(nameof(hotKey));
        Tools = tools ?? throw new ArgumentNullException(nameof(tools));
        Recording = recording ?? throw new ArgumentNullException(nameof(recording));
        AssessmentCapture = analysisCaptureVM ?? throw new ArgumentNullException(nameof(analysisCaptureVM));
        HomeMenu = homeMenu ?? throw new ArgumentNullException(nameof(homeMenu));
        Tasks = tasks ?? throw new ArgumentNullException(nameof(tasks));
        ObvaNexLogin = obvaNexLogin ?? throw new ArgumentNullException(nameof(obvaNexLogin));
        Bookmarks = bookmarks ?? throw new ArgumentNullException(nameof(bookmarks));
        SelectStudentOrGroupDialog = selectStudentOrGroupDialog ?? throw new ArgumentNullException(nameof(selectStudentOrGroupDialog));

        //listen for take open/close to enable and disable tools panel
        _workModel.TakeClosed.Subscribe(HandleWorkspaceTakeClosed).DisposeWith(Cleanup);
        _workModel.TakeOpened.Subscribe(HandleWorkspaceTakeOpened).DisposeWith(Cleanup);
        _workModel.SystemStateChanged.Subscribe(HandleWorkspaceSystemStateChanged).DisposeWith(Cleanup);
        // On session exit the view state is reset and the per-session caches are cleared (see
        // HandleWorkspaceWorkSessionEnding).
        _workModel.ExitWorkSession.Subscribe(_ => HandleWorkspaceWorkSessionEnding()).DisposeWith(Cleanup);


        // CombineLatest emits only after both the capture state and the active capture have
        // produced a value, and then again on every change of either.
        var currentCaptureState = _systemStateModel.CurrentCaptureState
                                                        .CombineLatest(activeCaptureModel.ActiveCapture, (state, job) => new { CaptureState = state, ActiveCapture = job });

        // IsCapturing depends only on whether an active capture exists, not on the capture state
        // value; an error is logged and the stream completes, so the flag keeps its last value.
        currentCaptureState
            .Select(v => v.ActiveCapture != null)
            .Catch<bool, Exception>(e =>
            {
                Log.VM.Error(e, "Error when determining whether we are capturing or not");
                return Observable.Empty<bool>();
            })
            .ToProperty(this, vm => vm.IsCapturing, out _isCapturingProp, false, schedulers.MainUi)
            .DisposeWith(Cleanup);

        // IsBuffering is true only when not capturing and the state is Buffering or
        // BufferingAwaitingTakeComplete; for example, state Buffering with an active capture gives
        // false.
        this.WhenAnyValue(vm => vm.IsCapturing)
            .CombineLatest(_systemStateModel.CurrentCaptureState, (isCapturing, state) => new { CaptureState = state, IsCapturing = isCapturing })
            .Select(v => !v.IsCapturing && v.CaptureState is CaptureModelState.Buffering or CaptureModelState.BufferingAwaitingTakeComplete)
            .Catch<bool, Exception>(e =>
            {
                Log.VM.Error(e, "Error when determining whether we are buffering or not");
                return Observable.Empty<bool>();
            })
            .ToProperty(this, vm => vm.IsBuffering, out _isBufferingProp, false, schedulers.MainUi)
            .DisposeWith(Cleanup);


        // IsPlaying is derived from the other two flags, so it is true whenever neither capturing
        // nor buffering, including the idle case.
        this.WhenAnyValue(vm => vm.IsCapturing, vm => vm.IsBuffering, (isCapturing, isBuffering) => !isCapturing && !isBuffering)
            .Catch<bool, Exception>(e =>
            {
                Log.VM.Error(e, "Error when determining whether we are playing or not");
                return Observable.Empty<bool>();
            })
            .ToProperty(this, vm => vm.IsPlaying, out _isPlayingProp, false, schedulers.MainUi)
            .DisposeWith(Cleanup);


        // Each execution creates a new debug viewer VM and window; the VM is disposed when its
        // window is closing.
        _showDebugViewCommand = ReactiveCommand.Create(() =>
        {
            // debug viewer window
            var debugViewerVm = new DebugViewer2VM(activeStudentService, Stack, MultiView, captureModel, AssessmentCapture, activeCaptureModel, _workModel);

            var view = new DebugView2
            {
                DataContext = debugViewerVm
            };

            view.Closing += (_, _) => { debugViewerVm.Dispose(); };
            view.Show();
        });

        #region work session logic

        // automatic startup depending at cold start
        if (obvaNexLogin.IsAuthenticated)
        {
            // When already authenticated, the active student is restored before the session
            // starts, so the picker opened below sees that state.
            activeStudentService.InitializeFromActualStudent();
        }

        // The session is started only after all handlers above are subscribed.
        _workModel.StartWorkSession(SessionModeEnum.WorkSession);

        // The student or group picker is opened as the last step of construction.
        selectStudentOrGroupDialog.OpenDialog();

        #endregion
    }


    /// <inheritdoc />
    public bool IsPlaying => _isPlayingProp.Value;

    /// <inheritdoc />
    public bool IsCapturing => _isCapturingProp.Value;

    /// <inheritdoc />
    public bool IsBuffering => _isBufferingProp.Value;

    /// <summary>
    /// Active viewport layout. The setter pushes the new mode into
    /// <see cref="IStackVM.CurrentMultiViewModeEnum"/>.
    /// </summary>
    private MultiViewModeEnum CurrentMultiViewMode
    {
        // The setter writes to Stack even when the value is unchanged, so the stack is always
        // given the mode.
        get => _currentMultiViewMode;
        set
        {
            this.RaiseAndSetIfChanged(ref _currentMultiViewMode, value);
            Stack.CurrentMultiViewModeEnum = value;
        }
    }

    /// <summary>
    ///     Multi-view layout / playback VM.
    /// </summary>
    public IMultiViewVM MultiView { get; }

    /// <summary>
    /// Take stack.
    /// </summary>
    public IStackVM Stack { get; }

    /// <summary>
    /// Analysis tools panel.
    /// </summary>
    public IToolsVM Tools { get; }

    /// <summary>
    /// Recording controls.
    /// </summary>
    public IRecordingVM Recording { get; }

    /// <summary>
    /// Global hot-key bindings VM.
    /// </summary>
    public IHotKeyVM HotKey { get; }

    /// <summary>
    /// Recording-tab controller.
    /// </summary>
    public IAnalysisCaptureVM AssessmentCapture { get; }

    /// <summary>
    /// Home menu.
    /// </summary>
    public IHomeMenuVM HomeMenu { get; }

    /// <summary>
    /// Active background tasks panel.
    /// </summary>
    public ITasksProgressVM Tasks { get; }

    /// <summary>
    /// ObvaNex login state.
    /// </summary>
    public IObvaNexCurrentLoginVM ObvaNexLogin { get; }

    /// <summary>
    /// Bookmarks panel.
    /// </summary>
    public IBookmarksVM Bookmarks { get; }

    /// <summary>
    /// Student / group picker dialog.
    /// </summary>
    public ISelectStudentOrGroupDialogVM SelectStudentOrGroupDialog { get; }

    /// <inheritdoc />
    public event Action? ExistAssessmentRequested;

    private readonly ReactiveCommand<Unit, Unit> _showDebugViewCommand;
    /// <inheritdoc />
    public ICommand ShowDebugViewCommand => _showDebugViewCommand;

    private bool _isDisposed;

    /// <summary>
    /// Clears the video view for the closed viewport; a viewport other than A or B throws.
    /// </summary>
    private void HandleWorkspaceTakeClosed(TakeClosedEventArgs args)
    {
        switch (args.ViewPort)
        {
            case ViewPort.A:
                MultiView.VideoViewA.CloseTake();
                break;
            case ViewPort.B:
                MultiView.VideoViewB.CloseTake();
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        // if there are no more takes for any view, close the tool view.
        if (_playbackModel.ActivePlaybackTakeA.Value.Take is null)
        {
            if (_playbackModel.ActivePlaybackTakeB.Value.Take is null)
            {
                _analysisModeVM.Mode = AnalysisModeEnum.None;
                Tools.IsEnabled = false;
            }
        }
    }

    /// <summary>
    /// Opening a take always switches to playback: a running capture is stopped first, and the
    /// tools panel is enabled afterwards.
    /// </summary>
    private void HandleWorkspaceTakeOpened(TakeOpenedEventArgs args)
    {
        if (_systemStateModel.SystemState == SystemStateEnum.Capturing)
        {
            _systemStateModel.StopCapture();
        }

        var viewPort = args.ViewPort;

        // When a take is opened in viewport B, leave compare mode.
        if (viewPort == ViewPort.B)
        {
            switch (CurrentMultiViewMode)
            {
                case MultiViewModeEnum.Single:
                case MultiViewModeEnum.TwoVertical:
                    // no-op. Viewer isn't in compare-mode.
                    break;
                case MultiViewModeEnum.TwoHorizontalCompare:
                    CurrentMultiViewMode = MultiViewModeEnum.Single;
                    break;
                case MultiViewModeEnum.TwoVerticalCompare:
                    CurrentMultiViewMode = MultiViewModeEnum.TwoVertical;
                    break;
                default:
                    throw new NotImplementedException("MultiViewModeEnum: " + CurrentMultiViewMode.ToString());
            }
        }

        _analysisModeVM.Mode = AnalysisModeEnum.PlayBack;

        // Only A and B are handled here; other viewport values open nothing.
        switch (viewPort)
        {
            case ViewPort.A:
                MultiView.VideoViewA.OpenTake();
                break;
            case ViewPort.B:
                MultiView.VideoViewB.OpenTake();
                break;
        }

        Tools.IsEnabled = true;


        // A take opened in B switches the analysis view to AxAndBx, unless the view is already
        // showing B alone.
        if (viewPort == ViewPort.B)
        {
            //if the mode is already B, do not change view mode.
            if (MultiView.AnalysisViewMode.ViewMode != ViewMode.B)
            {
                MultiView.AnalysisViewMode = MultiView.GetViewModeFromEnum(ViewMode.AxAndBx);
            }
        }
    }

    /// <summary>
    /// Moves the analysis mode with the system state and stops capture when leaving it; a state
    /// outside the three handled values throws.
    /// </summary>
    private void HandleWorkspaceSystemStateChanged(SystemStateEnum currentState)
    {
        switch (currentState)
        {
            case SystemStateEnum.Capturing:
                // The playback view layout is remembered before switching to buffering, so it can
                // be restored later.
                if (_analysisModeVM.Mode == AnalysisModeEnum.PlayBack)
                {
                    MultiView.PreviousPlaybackMode = MultiView.AnalysisViewMode;
                }

                _analysisModeVM.Mode = AnalysisModeEnum.Buffering;
                break;

            case SystemStateEnum.Idle:
                _systemStateModel.StopCapture();
                _analysisModeVM.Mode = AnalysisModeEnum.None;
                break;

            case SystemStateEnum.BeginPlayback:

                // Likewise, the buffering view layout is remembered before returning to playback.
                if (_analysisModeVM.Mode == AnalysisModeEnum.Buffering)
                {
                    MultiView.PreviousBufferingMode = MultiView.AnalysisViewMode;
                }

                _systemStateModel.StopCapture();
                _analysisModeVM.Mode = AnalysisModeEnum.PlayBack;
                break;

            default:
                throw new ArgumentOutOfRangeException(nameof(currentState), currentState, message: null);
        }
    }

    /// <summary>
    /// Notifies listeners first, then saves the GUI settings before reading the saved playback view
    /// mode back to reset the layout.
    /// </summary>
    private void HandleWorkspaceWorkSessionEnding()
    {
        ExistAssessmentRequested?.Invoke();

        _settingsModel.Gui.Save();

        MultiView.AnalysisViewMode = MultiView.GetViewModeFromEnum(_settingsModel.Gui.ViewModePlayback);
        _analysisModeVM.Mode = AnalysisModeEnum.None;

        _analysisPlaybackModel.ClearCache();

        // Locks on the collection itself while clearing it, so code that locks on the same object
        // cannot see it half-cleared.
        lock (_workModel.TouchedTakesInSession)
        {
            _workModel.TouchedTakesInSession.Clear();
        }
    }
}
