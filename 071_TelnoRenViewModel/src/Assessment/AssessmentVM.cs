/*
 * Coordinates an assessment screen's view-models with the work, system-state and capture models.
 * The constructor stores the child view-models and derives the IsCapturing, IsBuffering and
 * IsPlaying flags from the capture model's state and active-capture streams on the UI dispatcher.
 * It also subscribes to the take-opened, take-closed, system-state and session-ending events.
 * Those handlers move the shared analysis mode between Neutral, Buffering and Playback, pick the
 * multi-view layout, open or close the video view for each viewport, and enable or disable the
 * tools. Dispose removes those subscriptions and releases the derived properties and the child
 * view-models that can be disposed.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using MelraLin.Collect.Core;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Capture;
using MelraLin.Utils.Rx;
using MelraLin.WpfFramework.VM;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Gui;
using ReactiveUI;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Assessment;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Persistence.Cache;
using TelnoRen.ViewModel.Analysis;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Assessment;
using TelnoRen.ViewModel.Interfaces.Platform;
using TelnoRen.ViewModel.Windows.DebugViewer2;
using SystemStateEnum = TelnoRen.Model.Interfaces.SystemStateEnum;
using ViewPort = TelnoRen.Model.Interfaces.ViewPort;

namespace TelnoRen.ViewModel.Assessment;

public class AssessmentVM : ReactiveObject, IAssessmentVM, IDisposable
{
    /// <summary>
    /// Source of the take and work-session events handled here; its touched-takes collection is
    /// cleared when a session ends.
    /// </summary>
    private readonly IWorkModel _workModel;

    private readonly IAssessmentModel _assessmentModel;

    private readonly ISystemStateModel _systemStateModel;

    /// <summary>
    /// Read only when a take closes, to check whether either viewport still holds a take.
    /// </summary>
    private readonly IPlaybackModel _playbackModel;

    private readonly OnlineCacheModel _onlineCacheModel;

    private readonly ISettingsModel _settingsModel;

    /// <summary>
    /// Its cache is cleared when a work session ends.
    /// </summary>
    private readonly AnalysisPlaybackModel _analysisPlaybackModel;

    /// <summary>
    /// Shared analysis mode that every workspace handler sets.
    /// </summary>
    private readonly IAnalysisModeVM _analysisModeVM;

    private readonly ObservableAsPropertyHelper<bool> _isCapturingProp;

    private readonly ObservableAsPropertyHelper<bool> _isBufferingProp;

    private readonly ObservableAsPropertyHelper<bool> _isPlayingProp;

    /// <summary>
    /// Backing field for CurrentMultiViewMode; write it through the property so Stack stays in
    /// step.
    /// </summary>
    private MultiViewModeEnum _currentMultiViewMode;

    private readonly ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> _showDebugViewCommand;

    /// <summary>
    /// Set by the first Dispose call so later calls return at once.
    /// </summary>
    private bool _isDisposed;

    /// <summary>
    /// True exactly when IsCapturing and IsBuffering are both false, as derived in the constructor.
    /// </summary>
    public bool IsPlaying => _isPlayingProp.Value;

    public bool IsCapturing => _isCapturingProp.Value;

    public bool IsBuffering => _isBufferingProp.Value;

    private MultiViewModeEnum CurrentMultiViewMode
    {
        get
        {
            return _currentMultiViewMode;
        }
        set
        {
            this.RaiseAndSetIfChanged(ref _currentMultiViewMode, value, "CurrentMultiViewMode");
            // Stack is assigned on every set, even when the value is unchanged and no change
            // notification is raised.
            Stack.CurrentMultiViewModeEnum = value;
        }
    }

    public IMultiViewVM MultiView { get; }

    public IStackVM Stack { get; }

    public IToolsVM Tools { get; }

    public IRecordingVM Recording { get; }

    public IHotKeyVM HotKey { get; }

    public IAnalysisCaptureVM AssessmentCapture { get; }

    public IHomeMenuVM HomeMenu { get; }

    public ITasksProgressVM Tasks { get; }

    public IObvaNexCurrentLoginVM ObvaNexLogin { get; }

    public IBookmarksVM Bookmarks { get; }

    public TelnoRen.ViewModel.Interfaces.Dialogs.Users.ISelectStudentOrGroupDialogVM SelectStudentOrGroupDialog { get; }

    public IStationSwitcherVM StationSwitcher { get; }

    public ICommand ShowDebugViewCommand => _showDebugViewCommand;

    /// <summary>
    /// Raised first when a work session ends, before GUI settings are saved and the view is reset.
    /// </summary>
    public event Action ExistAssessmentRequested;

    /// <summary>
    /// Closes the video view for the viewport the take left; an unknown viewport throws before the
    /// mode or tools change.
    /// </summary>
    private void HandleWorkspaceTakeClosed(TakeClosedEventArgs args)
    {
        ViewPort viewPort = args.ViewPort;
        switch (viewPort)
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
        // Only when neither viewport's active playback take holds a take does the screen fall back
        // to Neutral with tools disabled; closing A while B still holds a take leaves Playback
        // mode and the tools as they are.
        if (_playbackModel.ActivePlaybackTakeA.Value?.Take == null && _playbackModel.ActivePlaybackTakeB.Value?.Take == null)
        {
            _analysisModeVM.Mode = AnalysisModeEnum.Neutral;
            Tools.IsEnabled = false;
        }
    }

    /// <summary>
    /// Prepares the layout and analysis mode for a newly opened take, then opens it in the matching
    /// video view.
    /// </summary>
    private void HandleWorkspaceTakeOpened(TakeOpenedEventArgs args)
    {
        // Opening a take ends live buffering, so capture is stopped before the view switches to
        // playback.
        if (_systemStateModel.SystemState == SystemStateEnum.Buffering)
        {
            _systemStateModel.StopCapture();
        }
        ViewPort viewPort = args.ViewPort;
        // A take opened in B needs a split layout: SingleSwing becomes TwoSwing, SingleSwingJustVideo
        // becomes TwoSwingJustVideo, and split modes are left as they are.
        if (viewPort == ViewPort.B)
        {
            switch (CurrentMultiViewMode)
            {
            case MultiViewModeEnum.TwoSwing:
            case MultiViewModeEnum.TwoSwingJustVideo:
                break;
            case MultiViewModeEnum.SingleSwing:
                CurrentMultiViewMode = MultiViewModeEnum.TwoSwing;
                break;
            case MultiViewModeEnum.SingleSwingJustVideo:
                CurrentMultiViewMode = MultiViewModeEnum.TwoSwingJustVideo;
                break;
            default:
                // Any layout not listed throws here, before the analysis mode or video view
                // changes.
                throw new NotImplementedException("MultiViewModeEnum: " + CurrentMultiViewMode);
            }
        }
        _analysisModeVM.Mode = AnalysisModeEnum.Playback;
        switch (viewPort)
        {
        case ViewPort.A:
            MultiView.VideoViewA.OpenTake();
            break;
        case ViewPort.B:
            MultiView.VideoViewB.OpenTake();
            break;
        }
        // Tools are enabled for a take opened in either viewport.
        Tools.IsEnabled = true;
        // Viewport B switches to the compare view unless the data-centric view is showing.
        if (viewPort == ViewPort.B && MultiView.AnalysisViewMode.ViewMode != ViewMode.DataCentric)
        {
            MultiView.AnalysisViewMode = MultiView.GetViewModeFromEnum(ViewMode.Compare);
        }
    }

    /// <summary>
    /// Maps each system state onto the analysis mode, saving the view mode being left so it can be
    /// restored later; any other state throws.
    /// </summary>
    private void HandleWorkspaceSystemStateChanged(SystemStateEnum currentState)
    {
        switch (currentState)
        {
        // Starting capture (buffering) from non-replay analysis records the current view mode so
        // it can be restored later.
        case SystemStateEnum.Capture:
            // The view mode is saved only when leaving Playback, so entering Capture from Neutral
            // keeps the earlier PreviousPlaybackMode.
            if (_analysisModeVM.Mode == AnalysisModeEnum.Playback)
            {
                MultiView.PreviousPlaybackMode = MultiView.AnalysisViewMode;
            }
            _analysisModeVM.Mode = AnalysisModeEnum.Buffering;
            break;
        // Ending the session stops any capture, and analysis is disabled.
        case SystemStateEnum.Initialized:
            _systemStateModel.StopCapture();
            _analysisModeVM.Mode = AnalysisModeEnum.Neutral;
            break;
        case SystemStateEnum.Playback:
            // Likewise, PreviousBufferingMode is saved only when leaving Buffering.
            if (_analysisModeVM.Mode == AnalysisModeEnum.Buffering)
            {
                MultiView.PreviousBufferingMode = MultiView.AnalysisViewMode;
            }
            // Capture is stopped on entering Playback, whatever the previous mode was.
            _systemStateModel.StopCapture();
            _analysisModeVM.Mode = AnalysisModeEnum.Playback;
            break;
        default:
            throw new ArgumentOutOfRangeException("currentState", currentState, null);
        }
    }

    /// <summary>
    /// Listeners hear ExistAssessmentRequested first; GUI settings are then saved before the view
    /// mode is reset to the playback view mode stored in those settings.
    /// </summary>
    private void HandleWorkspaceWorkSessionEnding()
    {
        this.ExistAssessmentRequested?.Invoke();
        _settingsModel.Gui.Save();
        MultiView.AnalysisViewMode = MultiView.GetViewModeFromEnum(_settingsModel.Gui.ViewModePlayback);
        _analysisModeVM.Mode = AnalysisModeEnum.Neutral;
        _analysisPlaybackModel.ClearCache();
        // The collection is cleared while holding a lock on the collection itself, so code that
        // locks the same instance never sees it part-way through the clear.
        lock (_workModel.TouchedTakesInSession)
        {
            _workModel.TouchedTakesInSession.Clear();
        }
    }

    /// <summary>
    /// All child view-models are assigned before the pipelines and event subscriptions, so no
    /// handler runs against an unassigned property.
    /// </summary>
    public AssessmentVM(IAssessmentModel assessmentModel, IWorkModel workModel, ISystemStateModel systemStateModel, IPlaybackModel playbackModel, OnlineCacheModel onlineCacheModel, ISettingsModel settingsModel, AnalysisPlaybackModel analysisPlaybackModel, IMultiViewVM multiView, IStackVM stack, IToolsVM tools, IRecordingVM recording, IHotKeyVM hotKey, IAnalysisCaptureVM analysisCaptureVM, IHomeMenuVM homeMenuVM, ITasksProgressVM taskQueueVM, IObvaNexCurrentLoginVM obvaNexLogin, IBookmarksVM bookmarks, TelnoRen.ViewModel.Interfaces.Dialogs.Users.ISelectStudentOrGroupDialogVM selectStudentOrGroupDialog, IStationSwitcherVM stationSwitcher, IAnalysisModeVM analysisModeVM, ISchedulers schedulers, IActiveStudentService activeStudentService, IDebugViewFactory debugViewFactory, ICaptureModel captureModel, IActiveCaptureModel activeCaptureModel)
    {
        _workModel = workModel;
        _assessmentModel = assessmentModel;
        _systemStateModel = systemStateModel;
        _playbackModel = playbackModel;
        _onlineCacheModel = onlineCacheModel;
        _settingsModel = settingsModel;
        _analysisPlaybackModel = analysisPlaybackModel;
        _analysisModeVM = analysisModeVM;
        MultiView = multiView;
        Stack = stack;
        Tools = tools;
        Recording = recording;
        // The recording screen asks its host to open the report: the main window shows the report
        // screen for the TestResult session mode, and the report lists the active session's takes.
        Recording.OnViewReportRequested += () => _workModel.StartWorkSession(SessionModeEnum.TestResult);
        HotKey = hotKey;
        AssessmentCapture = analysisCaptureVM;
        HomeMenu = homeMenuVM;
        Tasks = taskQueueVM;
        ObvaNexLogin = obvaNexLogin;
        Bookmarks = bookmarks;
        SelectStudentOrGroupDialog = selectStudentOrGroupDialog;
        StationSwitcher = stationSwitcher;
        // IsCapturing depends only on whether an active capture job exists; the capture state is
        // combined in only to re-evaluate on each state change, and CombineLatest emits only after
        // both streams have produced a value. StartWith(false) keeps the flag false until then. On
        // error the exception is logged and the stream ends, so the flag stays at its last value.
        // DistinctUntilChanged drops repeats, and ToProperty raises changes on the UI dispatcher.
        captureModel.CurrentState.CombineLatest(activeCaptureModel.LatestActiveCapture, (CaptureModelState state, ITakeCaptureJob activeCapture) => new { State = state, ActiveCapture = activeCapture })
            .Select(a => a.ActiveCapture != null)
            .Catch((Exception e) =>
            {
                Log.VM.Error(e, "Error when determining whether we are capturing or not");
                return Observable.Empty<bool>();
            })
            .StartWith(false)
            .DistinctUntilChanged()
            .ToProperty(this, (AssessmentVM x) => x.IsCapturing, out _isCapturingProp, false, false, schedulers.UiDispatcher);
        // Buffering, including ReadyToCapture, counts only while not capturing, so the two flags
        // are never true together.
        this.WhenAnyValue((AssessmentVM x) => x.IsCapturing).CombineLatest(captureModel.CurrentState, (bool isCapturing, CaptureModelState captureModelState) => new { CaptureState = captureModelState, IsCapturing = isCapturing })
            .Select(a => !a.IsCapturing && (a.CaptureState == CaptureModelState.Buffering || a.CaptureState == CaptureModelState.ReadyToCapture))
            .Catch((Exception e) =>
            {
                // As with IsCapturing, a failure is logged and ends the stream, freezing
                // IsBuffering. Example: not capturing with state ReadyToCapture gives true, while
                // an active capture with state Buffering gives false.
                Log.VM.Error(e, "Error when determining whether we are buffering or not");
                return Observable.Empty<bool>();
            })
            .StartWith(false)
            .DistinctUntilChanged()
            .ToProperty(this, (AssessmentVM x) => x.IsBuffering, out _isBufferingProp, false, false, schedulers.UiDispatcher);
        // WhenAnyValue emits the current pair at once, so no StartWith is used; with both flags
        // false IsPlaying becomes true, and it turns false as soon as either flag is true. Until
        // that first value is delivered on the dispatcher, the property holds its initial false.
        this.WhenAnyValue((AssessmentVM x) => x.IsCapturing, (AssessmentVM x) => x.IsBuffering, (bool isCapturing, bool isBuffering) => !isCapturing && !isBuffering)
            .Catch((Exception e) =>
            {
                Log.VM.Error(e, "Error when determining whether we are playing or not");
                return Observable.Empty<bool>();
            })
            .DistinctUntilChanged()
            .ToProperty(this, (AssessmentVM x) => x.IsPlaying, out _isPlayingProp, false, false, schedulers.UiDispatcher);
        // Each run builds a new debug viewer; when the view closes, that viewer is disposed and a
        // new Assessment work session is started.
        _showDebugViewCommand = ReactiveCommand.Create(delegate
        {
            DebugViewer2VM debugViewerVm = new DebugViewer2VM(activeStudentService, Stack, MultiView, captureModel, analysisCaptureVM, activeCaptureModel, workModel);
            debugViewFactory.ShowDebugView(debugViewerVm, delegate
            {
                debugViewerVm.Dispose();
                _workModel.StartWorkSession(SessionModeEnum.Assessment);
            });
        });
        // Subscribed last, after every member the handlers touch is assigned; Dispose removes
        // these same four handlers.
        _workModel.TakeOpened += HandleWorkspaceTakeOpened;
        _workModel.TakeClosed += HandleWorkspaceTakeClosed;
        _systemStateModel.SystemStateChanged += HandleWorkspaceSystemStateChanged;
        _workModel.WorkSessionEnding += HandleWorkspaceWorkSessionEnding;
    }

    /// <summary>
    /// The workspace handlers are detached, and the derived properties and the child view-models
    /// that implement IDisposable are released, once only.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }
        _isDisposed = true;
        // Handlers are removed before the children are disposed, so a workspace event raised after
        // this point cannot reach a disposed view.
        _workModel.TakeOpened -= HandleWorkspaceTakeOpened;
        _workModel.TakeClosed -= HandleWorkspaceTakeClosed;
        _systemStateModel.SystemStateChanged -= HandleWorkspaceSystemStateChanged;
        _workModel.WorkSessionEnding -= HandleWorkspaceWorkSessionEnding;
        ((IDisposable)_isCapturingProp).Dispose();
        ((IDisposable)_isBufferingProp).Dispose();
        ((IDisposable)_isPlayingProp).Dispose();
        (MultiView as IDisposable)?.Dispose();
        (Stack as IDisposable)?.Dispose();
        (Tools as IDisposable)?.Dispose();
        (Recording as IDisposable)?.Dispose();
        (HotKey as IDisposable)?.Dispose();
        (AssessmentCapture as IDisposable)?.Dispose();
        (HomeMenu as IDisposable)?.Dispose();
        (Tasks as IDisposable)?.Dispose();
        (ObvaNexLogin as IDisposable)?.Dispose();
        (Bookmarks as IDisposable)?.Dispose();
    }
}
