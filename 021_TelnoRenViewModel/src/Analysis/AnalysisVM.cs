/*
 * Acts as the view model for the analysis screen. The constructor stores about forty injected
 * models and child view models, exposes the child view models as properties, and builds reactive
 * streams that work out the capturing, buffering and playing flags and the bookmark help text.
 * Handlers for work-model take open, take close and session-ending events, and for system state
 * changes, set the analysis mode, open or close takes in the two video views and adjust the
 * multi-view layout. A combined stream of the mode and the primary view's image controls decides
 * which control the feedback screen shows. Dispose detaches those handlers and disposes the
 * streams and child view models, and its body runs only once.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Capture;
using MelraLin.Utils.Extensions;
using MelraLin.WPF.VM;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Gui;
using ReactiveUI;
using TelnoRen.Licensing.Core;
using TelnoRen.Model;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Online;
using TelnoRen.Model.Persistence.Cache;
using TelnoRen.Model.State;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Analysis.Menu;
using TelnoRen.ViewModel.Dialogs;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Windows.DebugViewer2;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Interfaces.Assessment;
using TelnoRen.ViewModel.Interfaces.Menu;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Users;

namespace TelnoRen.ViewModel.Analysis
{
    /// <summary>
    /// Derives from ReactiveObject so that RaiseAndSetIfChanged and ToProperty can raise
    /// property-change notifications for the bound view.
    /// </summary>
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
        private readonly PersistenceModel _persistenceModel;
        private readonly IPlaybackModel _playbackModel;
        private readonly ISettingsModel _settingsModel;
        private readonly IDbRepository _repository;
        private readonly IFeedbackScreenVM _feedbackScreenVM;
        private readonly ICaptureModel _captureModel;
        private readonly TelnoRenOnlineModel _telnoRenOnlineModel;
        /// <summary>
        /// Backing field for the private CurrentMultiViewModeEnum property, whose setter also
        /// copies each value to Stack.
        /// </summary>
        private MultiViewModeEnum _currentMultiViewModeEnum;
        /// <summary>
        /// Set in Dispose's finally block, so a second call returns at once even if the first call
        /// threw partway through.
        /// </summary>
        private bool _isDisposed;
        /// <summary>
        /// Stays null until ShowObvaNexDialogCommand is first read; one DelegateCommand is then
        /// reused.
        /// </summary>
        private ICommand? _showObvaNexDialogCommand;
        /// <summary>
        /// The ObservableAsPropertyHelper fields hold the latest value of the streams built in the
        /// constructor and report default values (false or null) until their source first emits.
        /// </summary>
        private readonly ObservableAsPropertyHelper<bool> _isCapturingProp;
        private readonly ObservableAsPropertyHelper<bool> _isBufferingProp;
        private readonly ObservableAsPropertyHelper<bool> _isPlayingProp;
        private readonly ObservableAsPropertyHelper<bool> _showActivitySelectorProp;
        private readonly ObservableAsPropertyHelper<string> _bookmarkHelpText;
        private readonly ReactiveCommand<Unit, Unit> _showDebugView2Command;
        private readonly ReactiveCommand<Unit, Unit> _closeTakeCommand;
        private readonly IActiveStudentService _activeStudentService;
        /// <summary>
        /// Holds the feedback-screen subscription made in the constructor; Dispose releases it.
        /// </summary>
        private readonly DisposableGroup _subscriptions = new DisposableGroup();

        /// <summary>
        /// Starts with an empty handler so HandleShowObvaNexDialog can raise it without a null
        /// check.
        /// </summary>
        public event Action<IObvaNexDialogVM> ShowObvaNexDialog = a => { };

        public AnalysisVM(
            IFeedbackScreenVM feedbackScreenVM,
            IDialogsVM dialogsVM,
            ITasksProgressVM tasksVM,
            ICaptureModel captureModel,
            PersistenceModel persistenceModel,
            IPlaybackModel playbackModel,
            TaskModel taskModel,
            AnalysisPlaybackModel analysisPlaybackModel,
            ISettingsModel settingsModel,
            IDbRepository repository,
            TelnoRenOnlineModel telnoRenOnlineModel,
            IImportVideoVM importVideoVM,
            IWorkModel workModel,
            AnalysisCaptureVM analysisCapture,
            ILicensedProductModel productModel,
            OnlineCacheModel onlineCacheModel,
            IStudentsAndGroupsModel studentsAndGroupsModel,
            ISettingsVM settingsVM,
            IActiveStudentService activeStudentService,
            IActiveCaptureModel activeCaptureModel,
            ISystemStateModel systemStateModel,
            GrandCollectionTestInProcess grandCollectionTestInProcess,
            ISportActivityModel sportActivityModel,
            IBrandingVM brandingVM,
            IStackVM stackVM,
            IAnalysisSessionVM analysisSessionVM,
            IChangeStudentOrGroupVM changeStudentOrGroupVM,
            IChooseNewStudentOrGroupVM chooseNewStudentOrGroupVM,
            ICreateOrEditGroupVM createOrEditGroupVM,
            ICreateOrEditStudentVM createOrEditStudentVM,
            IPlaybackVM playbackVM,
            IBookmarksVM bookmarksVM,
            IMultiViewVM multiViewVM,
            IAnalysisLessonRecordingVM analysisLessonRecordingVM,
            IToolsVM toolsVM,
            IMailVM mailVM,
            IMouseCursorVM mouseCursorVM,
            IHotKeyVM hotKeyVM,
            IObvaNexCurrentLoginVM obvaNexCurrentLoginVM,
            ISyncToolVM syncToolVM,
            IAnalysisModeVM analysisModeVM,
            IHomeMenuVM homeMenuVM,
            ISelectActivityVM selectActivityVM,
            IDataVisualsSettingsVM dataVisualsSettingsVM,
            IMotionCaptureSettingsVM motionCaptureSettingsVM)
        {
            // Properties are assigned before the streams below are built, because those streams
            // read MultiView, Stack and other members during construction.
            Tasks = tasksVM;
            AnalysisCapture = analysisCapture;

            SettingsVM = settingsVM;

            _feedbackScreenVM = feedbackScreenVM;

            // Only captureModel is checked for null here; the other arguments are stored as given.
            _captureModel = captureModel ?? throw new ArgumentNullException(nameof(captureModel));
            _persistenceModel = persistenceModel;
            _playbackModel = playbackModel;
            _settingsModel = settingsModel;
            _repository = repository;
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
            // Routes failures reported by the task model to TaskFailed, which may ask for the
            // upload-in-progress dialog.
            taskModel.TaskFailed += TaskFailed;
            // Stack must be set before CurrentMultiViewModeEnum is assigned further down, because
            // that setter writes to Stack.
            Stack = stackVM;
            Dialogs = dialogsVM;
            Branding = brandingVM;
            AnalysisSession = analysisSessionVM;
            StudentsAndGroups = changeStudentOrGroupVM;
            ChooseNewStudentOrGroup = chooseNewStudentOrGroupVM;
            CreateOrEditGroup = createOrEditGroupVM;
            CreateOrEditStudent = createOrEditStudentVM;
            SelectActivity = selectActivityVM;
            Playback = playbackVM;
            Bookmarks = bookmarksVM;
            DataVisuals = dataVisualsSettingsVM;
            MotionCapture = motionCaptureSettingsVM;

            MultiView = multiViewVM;
            // Emits the primary view's playback image control, or null while it has no playback
            // window; WhenAnyValue also emits the current value when subscribed.
            IObservable<FrameworkElement?> playbackElement = MultiView.VideoViewA.WhenAnyValue(v => v.PrimaryPlaybackWindow)
                .Select(v => v?.VideoImageControl);
            
            IObservable<FrameworkElement?> captureElement = MultiView.VideoViewA.WhenAnyValue(v => v.PrimaryCaptureWindow)
                .Select(v => v?.VideoImageControl);

            // WhenAnyValue emits the current mode at subscription and then on each change.
            var modes = analysisModeVM.WhenAnyValue(v => v.Mode);

            // CombineLatest waits until mode, playback element and capture element have each
            // emitted once, then fires on every later change of any of them. For example, a switch
            // to Capture while a capture control exists puts that control on the feedback screen.
            _subscriptions.Add(Observable.CombineLatest(modes, playbackElement, captureElement, (m, p, c) => new { m, p, c })
                .Subscribe(a =>
                {
                    UpdateFeedbackScreenImage(a.m, a.p, a.c);
                }));
            
            AnalysisLessonRecording = analysisLessonRecordingVM;

            Tools = toolsVM;
            // VideoViewA is registered as the primary viewport and VideoViewB as the secondary,
            // matching the take handlers below, which open takes in A for Primary and in B for
            // Secondary.
            Tools.AddViewPort(MultiView.VideoViewA, ViewPort.Primary);
            Tools.AddViewPort(MultiView.VideoViewB, ViewPort.Secondary);

            Mail = mailVM;
            MouseCursorNotification = mouseCursorVM;

            Hotkey = hotKeyVM;
            ObvaNexLoginVM = obvaNexCurrentLoginVM;
            Sync = syncToolVM;

            // Starting in SinglePrimary matters: when a secondary take opens,
            // HandleWorkspaceTakeOpened turns this into PrimarySecondary.
            CurrentMultiViewModeEnum = MultiViewModeEnum.SinglePrimary;

            // IsCapturing is true whenever an active capture exists. The capture state is not used
            // in the result; it only makes the value recompute when the state changes. On error
            // the stream is logged and then ends, so the last value stays.
            var capturing =
                Observable.CombineLatest(
                        captureModel.CurrentState,
                        activeCaptureModel.LatestActiveCapture,
                        (a, b) => new { CaptureState = a, ActiveCapture = b })
                    .Select(v => v.ActiveCapture != null)
                    .Catch<bool, Exception>(e =>
                    {
                        Log.VM.Error(e, "Error when determining whether we are capturing or not");
                        return Observable.Empty<bool>();
                    });

            // ToProperty subscribes at once and raises a change for IsCapturing on each new value.
            _isCapturingProp = capturing.ToProperty(this, v => v.IsCapturing);

            // Buffering means previewing a stream or a file while not capturing. For example,
            // PreviewingStreamState with no active capture gives true, and the same state with an
            // active capture gives false.
            var buffering =
                Observable.CombineLatest(
                        capturing,
                        captureModel.CurrentState,
                        (a, b) => new { CaptureState = b, IsCapturing = a })
                    .Select(v => !v.IsCapturing && (v.CaptureState == CaptureModelState.PreviewingStreamState || v.CaptureState == CaptureModelState.PreviewingFileState))
                    .Catch<bool, Exception>(e =>
                    {
                        Log.VM.Error(e, "Error when determining whether we are buffering or not");
                        return Observable.Empty<bool>();
                    });

            // Because buffering is built on capturing, the two flags never both read true from the
            // same emission.
            _isBufferingProp = buffering.ToProperty(this, v => v.IsBuffering);

            // Playing is the remaining case: true only when both buffering and capturing are
            // false. For example, an idle capture state with no active capture gives true.
            _isPlayingProp = Observable.CombineLatest(buffering, capturing, (a, b) => !a && !b)
                .Catch<bool, Exception>(e =>
                {
                    Log.VM.Error(e, "Error when determining whether we are playing or not");
                    return Observable.Empty<bool>();
                })
                .ToProperty(this, v => v.IsPlaying);


            // Bound to the sport model's own flag; no transformation.
            _showActivitySelectorProp = _sportActivityModel.SupportsSportActivitySelector.ToProperty(this, v => v.ShowActivitySelector);

            // The Impact product type is read each time a new sport arrives, so a change of
            // licence alone does not refresh the text. Golf under Impact gets the swing-specific
            // text, and every other combination gets the generic text.
            var bookmarkHelpText =
                _sportActivityModel.Sport.Select(
                        s =>
                        {
                            if ((_productModel.ProductType == MotionCatalystLicense.LicenseProducts.Impact) &&
                                (s == SportEnum.Golf))
                            {
                                return
                                    "Please set the bookmarks to start of take away, top of backswing and impact to get the correct numbers and graphs. Drag the bookmarks to the different key moments of the swing.";
                            }
                            else
                            {
                                return
                                    "Please set the bookmarks to keypoints in your recording to get the correct numbers and graphs. Drag the bookmarks, or use Ctrl+'number' to set a bookmark to current frame.";
                            }
                        })
                    .Catch<string, Exception>(e =>
                    {
                        Log.VM.Error(e, "Error when determining the current sport");
                        return Observable.Empty<string>();
                    });

            _bookmarkHelpText = bookmarkHelpText.ToProperty(this, v => v.BookmarkHelpText);

            HomeMenuVM = homeMenuVM;

            // Each run creates a new debug view model and a non-modal window. The view model is
            // disposed when that window closes, so several viewers can be open at once.
            _showDebugView2Command = ReactiveCommand.Create<Unit>(a =>
            {
                var debugViewerVM = new DebugViewer2VM(activeStudentService, Stack, MultiView, captureModel, analysisCapture,
                    activeCaptureModel, workModel);
                var debugviewer = new MotionCatalyst.Present.Dialogs.DebugView2
                {
                    DataContext = debugViewerVM
                };

                debugviewer.Closing += (_, _) => debugViewerVM.Dispose();
                debugviewer.Show();
            });

            // Closes only the primary viewport's take, and only when one is loaded; a take in the
            // secondary viewport is left open.
            _closeTakeCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                if (_playbackModel.ActivePlaybackTakeA.Value.Take != null)
                {
                    await _workModel.CloseTakeAsync(ViewPort.Primary);
                }
            });

            // These four handlers are detached again in Dispose.
            _workModel.TakeOpened += HandleWorkspaceTakeOpened;
            _workModel.TakeClosed += HandleWorkspaceTakeClosed;
            _systemStateModel.SystemStateChanged += HandleWorkspaceSystemStateChanged;
            _workModel.WorkSessionEnding += HandleWorkspaceWorkSessionEnding;
        }

        /// <summary>
        /// Entering playback or idle stops any capture first and then sets the mode. States not
        /// listed leave the mode unchanged.
        /// </summary>
        private void HandleWorkspaceSystemStateChanged(SystemStateEnum currentState)
        {
            switch (currentState)
            {
                case SystemStateEnum.IsCapturing:
                    _analysisModeVM.Mode = AnalysisModeEnum.Capture;
                    break;

                case SystemStateEnum.IsPlayingBack:
                    _systemStateModel.StopCapture();
                    _analysisModeVM.Mode = AnalysisModeEnum.Playback;
                    break;

                case SystemStateEnum.IsIdle:
                    _systemStateModel.StopCapture();
                    _analysisModeVM.Mode = AnalysisModeEnum.Idle;
                    break;
            }
        }

        /// <summary>
        /// Notifies listeners to leave the analysis screen, then resets state for the next session:
        /// it starts stopping buffering, saves the GUI settings, restores the playback view mode,
        /// goes idle and clears the playback cache and the list of touched takes.
        /// </summary>
        private void HandleWorkspaceWorkSessionEnding()
        {
            Log.VM.Debug($"Setting MainTab: Menu");
            RequestExitAnalysisScreen?.Invoke();
            // Stopping buffering is started but not awaited, so the following steps run straight
            // away.
            _captureModel.StopBufferingAsync().ForgetAsync();
            _settingsModel.Gui.Save();
            // Reads the playback view mode from the settings just saved, so the next session opens
            // in that layout.
            MultiView.AnalysisViewMode = MultiView.GetViewModeFromEnum(_settingsModel.Gui.ViewModePlayback);
            _analysisModeVM.Mode = AnalysisModeEnum.Idle;
            _analysisPlaybackModel.ClearCache();
            // Locks the collection itself, so code that locks the same object cannot run while it
            // is cleared.
            lock (_workModel.TouchedTakesInSession)
            {
                _workModel.TouchedTakesInSession.Clear();
            }
        }

        /// <summary>
        /// Opening a take always ends a running capture first, so playback and capture are not
        /// active together.
        /// </summary>
        private void HandleWorkspaceTakeOpened(TakeOpenedEventArgs args)
        {
            if (_systemStateModel.SystemState == SystemStateEnum.IsCapturing)
            {
                _systemStateModel.StopCapture();
            }

            var viewPort = args.ViewPort;

            // Opening a secondary take turns a single layout into a dual one with the visible take
            // first: SinglePrimary becomes PrimarySecondary and SingleSecondary becomes
            // SecondaryPrimary. Dual layouts stay as they are, and any other value throws.
            if (viewPort == ViewPort.Secondary)
            {
                switch (CurrentMultiViewModeEnum)
                {
                    case MultiViewModeEnum.PrimarySecondary:
                        break;
                    case MultiViewModeEnum.SecondaryPrimary:
                        break;

                    case MultiViewModeEnum.SinglePrimary:
                        CurrentMultiViewModeEnum = MultiViewModeEnum.PrimarySecondary;
                        break;

                    case MultiViewModeEnum.SingleSecondary:
                        CurrentMultiViewModeEnum = MultiViewModeEnum.SecondaryPrimary;
                        break;

                    default:
                        throw new NotImplementedException($"MultiViewModeEnum: {CurrentMultiViewModeEnum.ToString()}");
                }
            }

            // The mode is set to Playback before the view opens the take, so the mode-driven
            // feedback stream already treats playback as current.
            _analysisModeVM.Mode = AnalysisModeEnum.Playback;

            switch (viewPort)
            {
                case ViewPort.Primary:
                    MultiView.VideoViewA.OpenTake();
                    break;

                case ViewPort.Secondary:
                    MultiView.VideoViewB.OpenTake();
                    break;
            }

            // Tools stay enabled until HandleWorkspaceTakeClosed finds both viewports empty.
            Tools.IsEnabled = true;

            // Lets show it if we open take 2 from startup screen with one take 1
            if (viewPort == ViewPort.Secondary && MultiView.AnalysisViewMode.ViewMode != ViewMode.Overlay)
            {
                // An Overlay layout is kept; any other layout becomes side by side so the second
                // take is visible.
                MultiView.AnalysisViewMode = MultiView.GetViewModeFromEnum(ViewMode.SideBySide);
            }
        }

        /// <summary>
        /// Closes the take in the view that matches the viewport, then goes idle only if neither
        /// playback slot still holds a take.
        /// </summary>
        private void HandleWorkspaceTakeClosed(TakeClosedEventArgs args)
        {
            switch (args.ViewPort)
            {
                case ViewPort.Primary:
                    MultiView.VideoViewA.CloseTake();
                    break;

                case ViewPort.Secondary:
                    MultiView.VideoViewB.CloseTake();
                    break;
            }

            // Only set analysis mode to idle if both takes are closed
            if (_playbackModel.ActivePlaybackTakeA.Value.Take == null)
            {
                if (_playbackModel.ActivePlaybackTakeB.Value.Take == null)
                {

                    // Closing one of two takes leaves the mode and tools as they are; only the
                    // second close reaches this point.
                    _analysisModeVM.Mode = AnalysisModeEnum.Idle;
                    Tools.IsEnabled = false;
                }
            }
        }

        public IHomeMenuVM HomeMenuVM { get; private set; }

        public ICommand ShowDebugView2Command => _showDebugView2Command;

        public ICommand CloseTakeCommand => _closeTakeCommand;

        public IChangeStudentOrGroupVM? StudentsAndGroups { get; set; }
        public IChooseNewStudentOrGroupVM? ChooseNewStudentOrGroup { get; set; }
        public ICreateOrEditGroupVM? CreateOrEditGroup { get; set; }

        public ICreateOrEditStudentVM? CreateOrEditStudent { get; set; }


        public ISelectActivityVM SelectActivity { get; }

        /// <summary>
        /// RaiseAndSetIfChanged notifies only on a real change, but Stack receives the value on
        /// every set, including repeats.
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
        /// These read the latest stream values and stay false until the streams first emit.
        /// </summary>
        public bool IsPlaying => _isPlayingProp.Value;
        public bool IsCapturing => _isCapturingProp.Value;
        public bool IsBuffering => _isBufferingProp.Value;
        public bool ShowActivitySelector => _showActivitySelectorProp.Value;

        public IBookmarksVM Bookmarks { get; }



        public IDataVisualsSettingsVM DataVisuals { get; }
        public IMotionCaptureSettingsVM MotionCapture { get; }

        public IObvaNexCurrentLoginVM ObvaNexLoginVM { get; }

        /// <summary>
        /// Detaches the event handlers first so that no work-model or system-state event reaches a
        /// half-disposed object. It then disposes the derived properties, the subscription group
        /// and the child view models.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            // The finally block marks the object disposed even if one of the disposals throws, so
            // Dispose is never retried.
            try
            {
                _workModel.TakeOpened -= HandleWorkspaceTakeOpened;
                _workModel.TakeClosed -= HandleWorkspaceTakeClosed;
                _systemStateModel.SystemStateChanged -= HandleWorkspaceSystemStateChanged;
                _workModel.WorkSessionEnding -= HandleWorkspaceWorkSessionEnding;

                _isBufferingProp.Dispose();
                _isCapturingProp.Dispose();
                _isPlayingProp.Dispose();

                _subscriptions.Dispose();

                // Properties with private setters are set to null after disposal; get-only ones
                // are disposed but keep their reference.
                if (Playback != null)
                {
                    Playback.Dispose();
                    Playback = null;
                }

                if (MultiView != null)
                {
                    MultiView.Dispose();
                    MultiView = null;
                }

                if (AnalysisCapture != null)
                {
                    AnalysisCapture.Dispose();
                    MultiView = null;
                }

                if (HomeMenuVM != null)
                {
                    HomeMenuVM.Dispose();
                    HomeMenuVM = null;
                }

                if (Mail != null)
                {
                    Mail.Dispose();
                    Mail = null;
                }

                DataVisuals?.Dispose();
                MotionCapture?.Dispose();
                Stack?.Dispose();
                // The injected online cache model is disposed here as well.
                _onlineCacheModel.Dispose();
                _showDebugView2Command.Dispose();
                _closeTakeCommand.Dispose();
                _showActivitySelectorProp.Dispose();

                _bookmarkHelpText.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }


        /// <summary>
        /// Awaits the in-process test check with the work model and the playback view model, and
        /// asks listeners to exit the application only when it returns true.
        /// </summary>
        public async Task SetUiLoadedAsync()
        {
            if (await _grandCollectionTestInProcess.TestTakePlaybackAsync(_workModel, Playback))
            {
                RequestExitApplication?.Invoke();
            }
        }
        public ITasksProgressVM Tasks { get; }

        /// <summary>
        /// Created on first read through ??= and then cached in the field.
        /// </summary>
        public ICommand ShowObvaNexDialogCommand => _showObvaNexDialogCommand ??=
            new DelegateCommand(HandleShowObvaNexDialog);

        /// <summary>
        /// Raised by TaskFailed when the tasks dialog is not already loaded.
        /// </summary>
        public event Action RequestUploadInProgressDialog;

        public IHotKeyVM Hotkey { get; }

        public IMailVM Mail { get; private set; }

        public IStackVM Stack { get; }

        public IAnalysisSessionVM AnalysisSession { get; }
        public IAnalysisLessonRecordingVM AnalysisLessonRecording { get; }
        public IAnalysisCaptureVM AnalysisCapture { get; }
        public ISettingsVM SettingsVM { get; }
        /// <summary>
        /// Null until the sport stream first emits, then one of the two texts.
        /// </summary>
        public string BookmarkHelpText => _bookmarkHelpText.Value;

        public ISyncToolVM Sync { get; }

        public IBrandingVM Branding { get; }

        public IToolsVM Tools { get; }

        public IMouseCursorVM MouseCursorNotification { get; }

        /// <summary>
        /// A new dialog view model is built on each request. Showing it is left to whoever handles
        /// ShowObvaNexDialog.
        /// </summary>
        private void HandleShowObvaNexDialog()
        {
            // CreateOrEditStudent is nullable and publicly settable, so the dialog receives
            // whatever value it holds at the moment of the request.
            var dialog = new ObvaNexDialogVM(_workModel, _settingsModel.General, _telnoRenOnlineModel,
                _importVideoVM, _persistenceModel, _onlineCacheModel, _productModel, _studentsAndGroupsModel,
                _sportActivityModel, _repository, _activeStudentService, CreateOrEditStudent);

            ShowObvaNexDialog(dialog);
        }

        /// <summary>
        /// Only Playback and Capture change the feedback screen. A null control, or Idle mode,
        /// leaves the previously set control in place.
        /// </summary>
        private void UpdateFeedbackScreenImage(AnalysisModeEnum mode, FrameworkElement? playbackElement, FrameworkElement? captureElement)
        {
            switch (mode)
            {
                case AnalysisModeEnum.Playback:
                    if (playbackElement != null)
                    {
                        _feedbackScreenVM.VideoImageControl = playbackElement;
                    }

                    break;

                case AnalysisModeEnum.Capture:
                    if (captureElement != null)
                    {
                        _feedbackScreenVM.VideoImageControl = captureElement;
                    }

                    break;
            }
        }

        /// <summary>
        /// The task and the two strings are not used. The dialog is only requested when it is not
        /// already loaded, which avoids stacking duplicates when several tasks fail.
        /// </summary>
        private void TaskFailed(ITask arg1, string arg2, string arg3)
        {
            if (!Tasks.IsDialogLoaded)
            {
                RequestUploadInProgressDialog?.Invoke();
            }
        }

        public event Action<string, string> ShowWarningDialog;

        /// <summary>
        /// Raised first in HandleWorkspaceWorkSessionEnding, before the session state is reset.
        /// </summary>
        public event Action RequestExitAnalysisScreen;

        public event Action RequestExitApplication;

        public IDialogsVM Dialogs { get; }
        /// <summary>
        /// Private setter so Dispose can clear the reference after disposing the view.
        /// </summary>
        public IMultiViewVM MultiView { get; private set; }

        public IPlaybackVM Playback { get; private set; }
    }
}
