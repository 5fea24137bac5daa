/*
 * Central view model of the analysis screen: it holds the child view models handed to its
 * constructor and links them to the capture, playback, work-session and system-state models.
 * Observable pipelines derive the capturing, buffering and playing flags and the bookmark help
 * text, and they route the active video control to the feedback screen based on the analysis mode.
 * Take-opened, take-closed, state-changed and session-ending events from the models drive the two
 * video views, the multi-view layout, the tools and the analysis mode. Event handlers and
 * subscriptions are attached in the constructor and released in Dispose, which must run once the
 * screen is discarded.
 */
using System;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Capture;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Gui;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Licensing.Core;
using TelnoRen.Model;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Online;
using TelnoRen.Model.Persistence.Cache;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.Model.State;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Analysis.Menu;
using TelnoRen.ViewModel.Dialogs;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Interfaces.Assessment;
using TelnoRen.ViewModel.Interfaces.DebugViewer2;
using TelnoRen.ViewModel.Interfaces.Menu;
using TelnoRen.ViewModel.Interfaces.Platform;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Users;
using TelnoRen.ViewModel.Users;
using TelnoRen.ViewModel.Windows.DebugViewer2;
using SystemStateEnum = TelnoRen.Model.Interfaces.SystemStateEnum;
using ViewPort = TelnoRen.Model.Interfaces.ViewPort;

namespace TelnoRen.ViewModel.Analysis;

public sealed class AnalysisVM : ReactiveObject, IAnalysisVM, IDisposable
{
    private readonly AnalysisPlaybackModel _analysisPlaybackModel;
    private readonly IWorkModel _workModel;
    private readonly ILicensedProductModel _productModel;
    private readonly OnlineCacheModel _onlineCacheModel;
    private readonly IStudentsAndGroupsModel _studentsAndGroupsModel;
    private readonly ISystemStateModel _systemStateModel;
    private readonly GrandCollectionTestInProcess _grandCollectionTestInProcess;
    private readonly ISportActivityModel _sportActivityModel;
    private readonly IAnalysisModeVM _analysisModeVM;
    private readonly IImportVideoVM _importVideoVM;
    private readonly IStationSwitcherVM _stationSwitcherVM;
    private readonly PersistenceModel _persistenceModel;
    private readonly IPlaybackModel _playbackModel;
    private readonly ISettingsModel _settingsModel;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IFeedbackScreenVM _feedbackScreenVM;
    private readonly ICaptureModel _captureModel;
    private readonly TelnoRenOnlineModel _telnoRenOnlineModel;
    /// <summary>
    /// Holds the mode/playback/capture CombineLatest subscription so Dispose can end it together.
    /// </summary>
    private readonly DisposableGroup _subscriptions = new DisposableGroup();
    /// <summary>
    /// Backing field of CurrentMultiViewModeEnum; write it only through the property so Stack stays
    /// in step.
    /// </summary>
    private MultiViewModeEnum _currentMultiViewModeEnum;
    private bool _isDisposed;
    /// <summary>
    /// Created on first read of ShowObvaNexDialogCommand and reused afterwards.
    /// </summary>
    private ICommand _showObvaNexDialogCommand;
    private readonly ObservableAsPropertyHelper<bool> _isCapturingProp;
    private readonly ObservableAsPropertyHelper<bool> _isBufferingProp;
    private readonly ObservableAsPropertyHelper<bool> _isPlayingProp;
    private readonly ObservableAsPropertyHelper<bool> _showActivitySelectorProp;
    private readonly ObservableAsPropertyHelper<string> _bookmarkHelpText;
    private readonly ReactiveCommand<Unit, Unit> _showDebugView2Command;
    private readonly ReactiveCommand<Unit, Unit> closeTakeCommand;
    private readonly IActiveStudentService _activeStudentService;
    private readonly IMessageDialogService _messageDialogService;
    private readonly TaskModel _taskModel;


    /// <summary>
    /// Only captureModel and stationSwitcherVM are null-checked; every other dependency is stored
    /// as given and dereferenced later without checks.
    /// </summary>
    public AnalysisVM(IFeedbackScreenVM feedbackScreenVM, IDialogsVM dialogsVM, ITasksProgressVM tasksVM, ICaptureModel captureModel,
        PersistenceModel persistenceModel, IPlaybackModel playbackModel, TaskModel taskModel,
        AnalysisPlaybackModel analysisPlaybackModel, ISettingsModel settingsModel, IUnitOfWork unitOfWork, TelnoRenOnlineModel telnoRenOnlineModel,
        IImportVideoVM importVideoVM, IWorkModel workModel, AnalysisCaptureVM analysisCapture, ILicensedProductModel productModel,
        OnlineCacheModel onlineCacheModel, IStudentsAndGroupsModel studentsAndGroupsModel, ISettingsVM settingsVM,
        IActiveStudentService activeStudentService, IActiveCaptureModel activeCaptureModel, ISystemStateModel systemStateModel,
        GrandCollectionTestInProcess grandCollectionTestInProcess, ISportActivityModel sportActivityModel,
        IBrandingVM brandingVM, IStackVM stackVM, IAnalysisSessionVM analysisSessionVM, IChangeStudentOrGroupVM changeStudentOrGroupVM, IChooseNewStudentOrGroupVM chooseNewStudentOrGroupVM,
        ICreateOrEditGroupVM createOrEditGroupVM, ICreateOrEditStudentVM createOrEditStudentVM, IPlaybackVM playbackVM,
        IBookmarksVM bookmarksVM, IMultiViewVM multiViewVM, IAnalysisLessonRecordingVM analysisLessonRecordingVM, IToolsVM toolsVM,
        IMailVM mailVM, IMouseCursorVM mouseCursorVM, IHotKeyVM hotKeyVM, IObvaNexCurrentLoginVM obvaNexCurrentLoginVM, ISyncToolVM syncToolVM,
        IAnalysisModeVM analysisModeVM, IHomeMenuVM homeMenuVM, ISelectActivityVM selectActivityVM, IDataVisualsSettingsVM dataVisualsSettingsVM,
        IMotionCaptureSettingsVM motionCaptureSettingsVM, IMessageDialogService messageDialogService, IDebugViewFactory debugViewFactory, IStationSwitcherVM stationSwitcherVM)
    {
        _messageDialogService = messageDialogService;
        Tasks = tasksVM;
        AnalysisCapture = analysisCapture;
        SettingsVM = settingsVM;
        _feedbackScreenVM = feedbackScreenVM;
        _captureModel = captureModel ?? throw new ArgumentNullException(nameof(captureModel));
        _persistenceModel = persistenceModel;
        _playbackModel = playbackModel;
        _settingsModel = settingsModel;
        _unitOfWork = unitOfWork;
        _analysisPlaybackModel = analysisPlaybackModel;
        _telnoRenOnlineModel = telnoRenOnlineModel;
        _importVideoVM = importVideoVM;
        _workModel = workModel;
        _productModel = productModel;
        _onlineCacheModel = onlineCacheModel;
        _studentsAndGroupsModel = studentsAndGroupsModel;
        _systemStateModel = systemStateModel;
        _grandCollectionTestInProcess = grandCollectionTestInProcess;
        _sportActivityModel = sportActivityModel;
        _analysisModeVM = analysisModeVM;
        _activeStudentService = activeStudentService;
        _stationSwitcherVM = stationSwitcherVM ?? throw new ArgumentNullException(nameof(stationSwitcherVM));
        _taskModel = taskModel;
        // Detached again in Dispose; without that the task model would keep this instance
        // reachable and keep calling TaskFailed.
        _taskModel.TaskFailed += TaskFailed;
        this.Stack = stackVM;
        this.Dialogs = dialogsVM;
        Branding = brandingVM;
        AnalysisSession = analysisSessionVM;
        StudentsAndGroups = changeStudentOrGroupVM;
        ChooseNewStudentOrGroup = chooseNewStudentOrGroupVM;
        CreateOrEditGroup = createOrEditGroupVM;
        CreateOrEditStudent = createOrEditStudentVM;
        SelectActivity = selectActivityVM;
        this.Playback = playbackVM;
        Bookmarks = bookmarksVM;
        DataVisuals = dataVisualsSettingsVM;
        MotionCapture = motionCaptureSettingsVM;
        // MultiView must be assigned before the pipelines below, which read VideoViewA from it.
        this.MultiView = multiViewVM;

        // Combine the mode
        // With the playback image source
        // And the capture image source
        var playbackSource = this.MultiView.VideoViewA.WhenAnyValue(v => v.PrimaryPlaybackWindow).Select(v => v?.VideoImageControl);
        // The null-conditional yields a null control while no capture window exists;
        // UpdateFeedbackScreenImage then keeps the previous control.
        var captureSource = this.MultiView.VideoViewA.WhenAnyValue(v => v.PrimaryCaptureWindow).Select(v => v?.VideoImageControl);
        var modeSource = analysisModeVM.WhenAnyValue(v => v.Mode);
        // WhenAnyValue emits the current value on subscribe, so CombineLatest fires at once with
        // all three values and again whenever any one changes.
        _subscriptions.Add(modeSource.CombineLatest(playbackSource, captureSource, (m, p, c) => new { m, p, c }).Subscribe(a => UpdateFeedbackScreenImage(a.m, a.p, a.c)));

        AnalysisLessonRecording = analysisLessonRecordingVM;
        this.Tools = toolsVM;
        // Both viewports are registered with the domain model's ViewPort enum, not the aliased
        // TelnoRen ViewPort used by the event handlers.
        this.Tools.AddViewPort(MultiView.VideoViewA, MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort.A);
        this.Tools.AddViewPort(MultiView.VideoViewB, MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort.B);
        Mail = mailVM;
        MouseCursorNotification = mouseCursorVM;
        Hotkey = hotKeyVM;
        ObvaNexLoginVM = obvaNexCurrentLoginVM;
        Sync = syncToolVM;
        // Goes through the property setter, which writes to Stack, so Stack must already be
        // assigned above.
        CurrentMultiViewModeEnum = MultiViewModeEnum.SingleSwing;

        // Capturing means only that an active capture exists; CurrentState takes part only to
        // trigger a re-evaluation. On an error the stream logs and completes, and the property
        // keeps its last value (false if none arrived).
        var isCapturingSource = captureModel.CurrentState.CombineLatest(activeCaptureModel.LatestActiveCapture, (a, b) => new { a, b}).Select(v => v.b != null).Catch((Exception e) =>
        {
            Log.VM.Error(e, "Error when determining whether we are capturing or not");
            return Observable.Empty<bool>();
        }); 
        _isCapturingProp = isCapturingSource.ToProperty(this, v => v.IsCapturing);

        // Buffering means not capturing while the capture model is Buffering or ReadyToCapture. For
        // example, ReadyToCapture with no active capture gives true, and with an active capture
        // gives false.
        var isBufferingSource = isCapturingSource
            .CombineLatest(captureModel.CurrentState, (a, b) => new { CaptureState = b, IsCapturing = a })
            .Select(v => !v.IsCapturing && (v.CaptureState == CaptureModelState.Buffering || v.CaptureState == CaptureModelState.ReadyToCapture))
            .Catch((Exception e) =>
            {
                Log.VM.Error(e, "Error when determining whether we are buffering or not");
                return Observable.Empty<bool>();
            });
        _isBufferingProp = isBufferingSource.ToProperty(this, v => v.IsBuffering);

        // Playing is true only when neither buffering nor capturing, e.g. an active capture gives
        // false, ReadyToCapture with no capture gives false, and any other capture state with no
        // capture gives true.
        var isPlayingProp = isBufferingSource.CombineLatest(isCapturingSource, (a, b) => !a && !b)
            .Catch((Exception e) =>
            {
                Log.VM.Error(e, "Error when determining whether we are playing or not");
                return Observable.Empty<bool>();
            });
        _isPlayingProp = isPlayingProp.ToProperty(this, v => v.IsPlaying);

        // Disposed in Dispose together with the other property helpers.
        _showActivitySelectorProp = sportActivityModel.SupportsSportActivitySelector.ToProperty(this, v => v.ShowActivitySelector);
        // The product type is read each time Sport emits, so the text is recomputed only when the
        // sport changes. PremiumAthleteEssentials with Golf gets the key-moment text, and every
        // other pairing gets the generic Ctrl+number text.
        var bookmarkHelpSource = sportActivityModel.Sport.Select(s =>
        {
            if (productModel.ProductType == MotionCatalystLicense.LicenseProducts.PremiumAthleteEssentials && s == SportEnum.Golf)
            {
                return "Please set the bookmarks to start of take away, top of backswing and impact to get the correct numbers and graphs. Drag the bookmarks to the different key moments of the swing.";
            }
            return "Please set the bookmarks to keypoints in your recording to get the correct numbers and graphs. Drag the bookmarks, or use Ctrl+'number' to set a bookmark to current frame.";
        }).Catch((Exception e) =>
        {
            Log.VM.Error(e, "Error when determining the current sport");
            return Observable.Empty<string>();
        }); 
        _bookmarkHelpText = bookmarkHelpSource.ToProperty(this, v => v.BookmarkHelpText);

        this.HomeMenuVM = homeMenuVM;

        // A new debug view model is built on each execution, and the callback passed to the
        // factory disposes it when the debug view closes.
        _showDebugView2Command = ReactiveCommand.Create<Unit>(_ =>
            {
                var debugViewerVm = new DebugViewer2VM(activeStudentService, Stack, MultiView, captureModel, analysisCapture, activeCaptureModel, workModel);
                debugViewFactory.ShowDebugView(debugViewerVm, () =>
                {
                    debugViewerVm.Dispose();
                });
            }
        );

        // Closes only the take in view A, and does nothing when no take is loaded there.
        closeTakeCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            if (_playbackModel.ActivePlaybackTakeA.Value?.Take != null)
            {
                await _workModel.CloseTakeAsync(ViewPort.A);
            }
        });

        // Attached last, after every field and property the handlers read has been assigned.
        _workModel.TakeOpened += HandleWorkspaceTakeOpened;
        _workModel.TakeClosed += HandleWorkspaceTakeClosed;
        _systemStateModel.SystemStateChanged += HandleWorkspaceSystemStateChanged;
        _workModel.WorkSessionEnding += HandleWorkspaceWorkSessionEnding;
    }

    /// <summary>
    /// Capture puts the screen into Buffering. Initialized and Playback first stop capture and then
    /// set Neutral or Playback. Any other state leaves the mode unchanged.
    /// </summary>
    private void HandleWorkspaceSystemStateChanged(SystemStateEnum currentState)
    {
        switch (currentState)
        {
            case SystemStateEnum.Capture:
                _analysisModeVM.Mode = AnalysisModeEnum.Buffering;
                break;
            case SystemStateEnum.Initialized:
                _systemStateModel.StopCapture();
                _analysisModeVM.Mode = AnalysisModeEnum.Neutral;
                break;
            case SystemStateEnum.Playback:
                _systemStateModel.StopCapture();
                _analysisModeVM.Mode = AnalysisModeEnum.Playback;
                break;
        }
    }


    /// <summary>
    /// The exit request is raised first. Buffering is stopped without awaiting, so the later steps
    /// run while it may still be in progress.
    /// </summary>
    private void HandleWorkspaceWorkSessionEnding()
    {
        Log.VM.Debug("Setting MainTab: Menu");
        RequestExitAnalysisScreen?.Invoke();
        _captureModel.StopBufferingAsync().ForgetAsync();
        // Saved before ViewModePlayback is read on the next line, so the layout is rebuilt from
        // the persisted setting.
        _settingsModel.Gui.Save();
        MultiView.AnalysisViewMode = MultiView.GetViewModeFromEnum(_settingsModel.Gui.ViewModePlayback);
        _analysisModeVM.Mode = AnalysisModeEnum.Neutral;
        _analysisPlaybackModel.ClearCache();
        // The lock is taken on the collection object itself, so code elsewhere that locks the same
        // object cannot run while it is cleared.
        lock (_workModel.TouchedTakesInSession)
        {
            _workModel.TouchedTakesInSession.Clear();
        }
    }

    /// <summary>
    /// An active capture is stopped before the take is shown, so the screen never shows capture and
    /// playback at once.
    /// </summary>
    private void HandleWorkspaceTakeOpened(TakeOpenedEventArgs args)
    {
        if (_systemStateModel.SystemState == SystemStateEnum.Capture)
        {
            _systemStateModel.StopCapture();
        }

        var viewport = args.ViewPort;

        // Opening a take in view B widens a single-view layout to its two-view counterpart.
        // SingleSwing becomes TwoSwing and SingleSwingJustVideo becomes TwoSwingJustVideo. Any new enum
        // value throws here until it is mapped.
        if (viewport == ViewPort.B)
        {
            switch (CurrentMultiViewModeEnum)
            {
                case MultiViewModeEnum.SingleSwing:
                    CurrentMultiViewModeEnum = MultiViewModeEnum.TwoSwing;
                    break;
                case MultiViewModeEnum.SingleSwingJustVideo:
                    CurrentMultiViewModeEnum = MultiViewModeEnum.TwoSwingJustVideo;
                    break;
                case MultiViewModeEnum.TwoSwing:
                case MultiViewModeEnum.TwoSwingJustVideo:
                    break;
                default:
                    throw new NotImplementedException("MultiViewModeEnum: " + CurrentMultiViewModeEnum);
            }
        }


        // Open the take as active
        _analysisModeVM.Mode = AnalysisModeEnum.Playback;
        switch (viewport)
        {
            case ViewPort.A:
                MultiView.VideoViewA.OpenTake();
                break;
            case ViewPort.B:
                MultiView.VideoViewB.OpenTake();
                break;
        }
        // Enabled on every open; HandleWorkspaceTakeClosed disables it again only once both views
        // are empty.
        this.Tools.IsEnabled = true;

        // If we switched view, we stay in fullscreen mode, otherwise we switch to split screen
        if (ViewPort.B == viewport && MultiView.AnalysisViewMode.ViewMode != ViewMode.SingleSwing)
        {
            MultiView.AnalysisViewMode = MultiView.GetViewModeFromEnum(ViewMode.Compare);
        }
    }

    /// <summary>
    /// The view's take is closed first, and then the playback model is checked for both viewports:
    /// Neutral mode and disabled tools follow only when neither A nor B still holds a take.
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
        }
        if (_playbackModel.ActivePlaybackTakeA.Value?.Take == null && _playbackModel.ActivePlaybackTakeB.Value?.Take == null)
        {
            _analysisModeVM.Mode = AnalysisModeEnum.Neutral;
            this.Tools.IsEnabled = false;
        }
    }

    public IHomeMenuVM HomeMenuVM { get; private set; }

    public ICommand ShowDebugView2Command => _showDebugView2Command;
    public ICommand CloseTakeCommand => closeTakeCommand;

    public IChangeStudentOrGroupVM StudentsAndGroups { get; set; }

    public IChooseNewStudentOrGroupVM ChooseNewStudentOrGroup { get; set; }

    public ICreateOrEditGroupVM CreateOrEditGroup { get; set; }

    public ICreateOrEditStudentVM CreateOrEditStudent { get; set; }

    public ISelectActivityVM SelectActivity { get; }

    /// <summary>
    /// Stack receives the value on every set, even when RaiseAndSetIfChanged sees no change and
    /// raises nothing.
    /// </summary>
    private MultiViewModeEnum CurrentMultiViewModeEnum
    {
        get => _currentMultiViewModeEnum;
        set
        {
            this.RaiseAndSetIfChanged(ref _currentMultiViewModeEnum, value);
            Stack.CurrentMultiViewModeEnum = value;
        }
    }

    /// <summary>
    /// Property helpers start at default(T), so these read false (or null for BookmarkHelpText)
    /// until their source first emits.
    /// </summary>
    public bool IsPlaying => _isPlayingProp.Value;

    public bool IsCapturing => this._isCapturingProp.Value;

    public bool IsBuffering => _isBufferingProp.Value;

    public bool ShowActivitySelector => _showActivitySelectorProp.Value;
    
    public IBookmarksVM Bookmarks { get; }
    public IDataVisualsSettingsVM DataVisuals { get; }
    public IMotionCaptureSettingsVM MotionCapture { get; }

    public IObvaNexCurrentLoginVM ObvaNexLoginVM { get; }

    /// <summary>
    /// Event handlers are detached before the children are disposed, so no handler can run against
    /// a disposed view model. The finally block sets the flag even if a step throws, so a second
    /// call returns at once and does not retry the rest.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }
        try
        {
            _workModel.TakeOpened -= HandleWorkspaceTakeOpened;
            _workModel.TakeClosed -= HandleWorkspaceTakeClosed;
            _systemStateModel.SystemStateChanged -= HandleWorkspaceSystemStateChanged;
            _workModel.WorkSessionEnding -= HandleWorkspaceWorkSessionEnding;
            _taskModel.TaskFailed -= TaskFailed;

            _isBufferingProp.Dispose();
            _isCapturingProp.Dispose();
            _isPlayingProp.Dispose();
            _subscriptions.Dispose();

            this.Playback?.Dispose();
            // Nulled after disposal so the null-conditional calls above skip it on any later path.
            this.Playback = null;

            this.MultiView?.Dispose();
            this.MultiView = null;

            // AnalysisCapture, DataVisuals, MotionCapture and Stack are get-only, so they are
            // disposed but keep their references.
            this.AnalysisCapture?.Dispose();

            this.HomeMenuVM?.Dispose();
            this.HomeMenuVM = null;

            this.Mail?.Dispose();
            this.Mail = null;

            DataVisuals?.Dispose();
            MotionCapture?.Dispose();

            Stack?.Dispose();

            // This instance disposes the shared online cache model even though it was injected, so
            // it is unusable elsewhere afterwards.
            _onlineCacheModel.Dispose();

            _showDebugView2Command.Dispose();
            closeTakeCommand.Dispose();
            _showActivitySelectorProp.Dispose();
            _bookmarkHelpText.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// When the playback test on the loaded UI returns true, the application is asked to exit;
    /// otherwise nothing happens.
    /// </summary>
    public async Task SetUiLoadedAsync()
    {
        if (await _grandCollectionTestInProcess.TestTakePlaybackAsync(_workModel, this.Playback))
        {
            RequestExitApplication?.Invoke();
        }
    }

    public ITasksProgressVM Tasks { get; }

    /// <summary>
    /// The command is built on first access and cached in the field, so every caller gets the same
    /// instance.
    /// </summary>
    public ICommand ShowObvaNexDialogCommand => _showObvaNexDialogCommand ?? (_showObvaNexDialogCommand = ReactiveCommand.Create(HandleShowObvaNexDialog));

    /// <summary>
    /// Starting with a no-op handler lets HandleShowObvaNexDialog invoke the event without a null
    /// check.
    /// </summary>
    public event Action<IObvaNexDialogVM> ShowObvaNexDialog = _ => { };
    public event Action RequestUploadInProgressDialog;

    public IHotKeyVM Hotkey { get; }

    public IMailVM Mail { get; private set; }

    public IStackVM Stack { get; }

    public IAnalysisSessionVM AnalysisSession { get; }

    public IAnalysisLessonRecordingVM AnalysisLessonRecording { get; }

    public IAnalysisCaptureVM AnalysisCapture { get; }

    public ISettingsVM SettingsVM { get; }

    public string BookmarkHelpText => _bookmarkHelpText.Value;

    public ISyncToolVM Sync { get; }
    public IStationSwitcherVM StationSwitcher => _stationSwitcherVM;

    public IBrandingVM Branding { get; }

    public IToolsVM Tools { get; }

    public IMouseCursorVM MouseCursorNotification { get; }

    /// <summary>
    /// The dialog view model is disposed when this method returns, so ShowObvaNexDialog handlers
    /// must finish using it synchronously, for example through a modal dialog.
    /// </summary>
    private void HandleShowObvaNexDialog()
    {
        // The dialog view model is built from this instance's stored models plus the
        // CreateOrEditStudent view model, so a new one is made for each execution.
        using var vm = new ObvaNexDialogVM(_workModel, _settingsModel.General, _telnoRenOnlineModel, _importVideoVM,
            _persistenceModel, _onlineCacheModel, _productModel, _unitOfWork, _studentsAndGroupsModel, _sportActivityModel, _activeStudentService, CreateOrEditStudent, _messageDialogService);

        // Every subscribed handler gets the same instance, in subscription order, before the using
        // declaration disposes it.
        ShowObvaNexDialog(vm);
    }

    /// <summary>
    /// Playback mode shows the playback control and Buffering shows the capture control. Neutral
    /// and any other mode, as well as a null element, leave the feedback screen's current control
    /// in place.
    /// </summary>
    private void UpdateFeedbackScreenImage(AnalysisModeEnum mode, FrameworkElement playbackElement, FrameworkElement captureElement)
    {
        switch (mode)
        {
            case AnalysisModeEnum.Playback:
                if (playbackElement != null)
                {
                    _feedbackScreenVM.VideoImageControl = playbackElement;
                }

                break;
            case AnalysisModeEnum.Buffering:
            {
                if (captureElement != null)
                {
                    _feedbackScreenVM.VideoImageControl = captureElement;
                }

                break;
            }
        }
    }

    /// <summary>
    /// The task and both strings are ignored; the only decision is whether the tasks dialog is
    /// already loaded, and if not, the upload dialog is requested.
    /// </summary>
    private void TaskFailed(ITask arg1, string arg2, string arg3)
    {
        if (Tasks.IsDialogLoaded == false)
        {
            RequestUploadInProgressDialog?.Invoke();
        }
    }

    /// <summary>
    /// Raised by no method in this class.
    /// </summary>
    public event Action<string, string> ShowWarningDialog;
    public event Action RequestExitAnalysisScreen;
    public event Action RequestExitApplication;

    public IDialogsVM Dialogs { get; }

    public IMultiViewVM MultiView { get; private set; }

    public IPlaybackVM Playback { get; private set; }
}
