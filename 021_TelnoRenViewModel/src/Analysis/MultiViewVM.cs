/*
 * Drives a two-view-port analysis screen (view ports A and B) from the capture, playback,
 * system-state and work models. The system state sets Mode, and the chosen analysis view mode
 * decides view port visibility and opacity, which port accepts input, whether the two ports play
 * linked, the data box layout and the tool menu margin. The number of capture video sources, or of
 * videos in the open takes, caps the camera-angle layouts the user can pick and the angle count
 * pushed to both video views. Dropping a take or supported files opens a take into A or B, and
 * files are imported first. Saved favourite layouts restore view mode, angle layout, data box
 * entries and camera order, and every Rx subscription is gathered in one group that Dispose
 * releases.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Input;
using Autofac.Features.AttributeFilters;
using DynamicData;
using DynamicData.Binding;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Capture;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Rx;
using MelraLin.Video.Core.Playback;
using TelnoRen.Model.Interfaces.Interaction.DragDrop;
using MelraLin.WpfFramework.VM;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using TelnoRen.Model.Capture;
using TelnoRen.Model.DatabaseTools;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.Analysis.PersonWeight;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.FeatureFlags;
using TelnoRen.Model.Interfaces.Layout;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.LessonCapture;
using TelnoRen.Model.State;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Interfaces.Settings;
using System.IO;
using System.Threading.Tasks;
using MelraLin.Utils.Extensions;
using MelraLin.WpfFramework.Dialogs;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Gui;
using MotionCatalyst.Settings.Program;
using TelnoRen.Installation.Info;
using SystemStateEnum = TelnoRen.Model.Interfaces.SystemStateEnum;
using ViewAnglesEnum = TelnoRen.ViewModel.Interfaces.ViewAnglesEnum;
using ViewPort = MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort;
using ModelViewPort = TelnoRen.Model.Interfaces.ViewPort;
using DragDropEffects = TelnoRen.Model.Interfaces.Interaction.DragDrop.DragDropEffects;

namespace TelnoRen.ViewModel.Analysis
{
    /// <summary>
    /// View model behind the analysis screen. The constructor wires every reaction, and the
    /// property setters and private Update/Refresh methods keep the video views, the playback model
    /// and the settings consistent with each other.
    /// </summary>
    public sealed class MultiViewVM : ReactiveObject, IMultiViewVM
    {

        /// <summary>
        /// Compared with IDropInfo.VisualElementName to route a drop; QuickStartElementName is
        /// always treated like view port A.
        /// </summary>
        private const string ViewPortAElementName = "ViewPortA";
        private const string ViewPortBElementName = "ViewPortB";
        private const string QuickStartElementName = "QuickStartGrid";

        /// <summary>
        /// Holds the constructor's subscriptions and the delayed reorder timer so Dispose can
        /// release them together.
        /// </summary>
        private readonly DisposableGroup _subscriptions = new();
        /// <summary>
        /// Layout choices offered in AngleModes. Only the 1-camera item starts enabled, and
        /// EnableDisableViewButtons toggles the other three but never this one.
        /// </summary>
        private readonly ScreenLayoutItemVM _1CameraScreenLayoutItem;
        private readonly ScreenLayoutItemVM _2CamerasScreenLayoutItem;
        private readonly ScreenLayoutItemVM _3CamerasScreenLayoutItem;
        private readonly ScreenLayoutItemVM _4CamerasScreenLayoutItem;
        private readonly ICaptureModel _captureModel;
        private readonly IPlaybackModel _playbackModel;
        private readonly ISettingsModel _settingsModel;
        private readonly IWorkModel _workModel;

        private IViewModeEntryVM _analysisViewMode;
        private bool _cameraLayoutEnabled;
        private bool _canInteractWithViewPortA;
        private bool _canInteractWithViewPortB;
        private bool _enableDropZoneA;
        private bool _enableDropZoneB;
        private bool _fillEnabled;
        private bool _hideDataboxes;
        private bool _isDraggingViewPortA;
        private bool _isDraggingViewPortB;
        /// <summary>
        /// Backs IsUnlinkedPlayback as the negation of the playback model's
        /// IsViewPortPlaybackLinked.
        /// </summary>
        private readonly ObservableAsPropertyHelper<bool> _isUnlinkedPlaybackProp;
        private bool _isViewPortASelected;
        private bool _isViewPortBSelected;
        private AnalysisModeEnum _mode;
        private MultiViewModeEnum _multiViewMode;
        private double _opacityBlendValue;
        private double _opacitySliderValue;
        private DelegateCommand? _playPauseCommand;
        private IScreenLayoutItemVM? _selectedScreenLayout;
        private ViewPort? _selectedViewPort;
        private bool _showDropZoneA;
        private bool _showDropZoneB;
        private bool _showLaunchMonitorView;
        private bool _showQuickStartMenu;
        private bool _isDisposed;
        /// <summary>
        /// Latest capture state, cached by a subscription in the constructor; PlayPause reads it to
        /// refuse playback while capture is active.
        /// </summary>
        private CaptureModelState _currentState;
        private readonly ISystemStateModel _systemStateModel;
        private readonly ISchedulers _schedulers;
        private readonly DatabaseImportWorkerFactory _databaseImportWorkerFactory;
        private readonly IActiveStudentService _activeStudentService;

        private readonly ViewModeEntryVM _viewModeEntryOverlay;
        private readonly ViewModeEntryVM _viewModeEntrySingleSwing;
        private readonly ViewModeEntryVM _viewModeEntryDataCentric;
        private readonly ViewModeEntryVM _viewModeEntryCompare;
        private readonly ViewModeEntryVM _viewModeEntryDetailed;
        /// <summary>
        /// Last view mode used in each system state, written through PreviousBufferingMode /
        /// PreviousPlaybackMode so it also lands in the GUI settings.
        /// </summary>
        private IViewModeEntryVM _previousBufferingMode;
        private IViewModeEntryVM _previousPlaybackMode;
        /// <summary>
        /// Backs IsCaptureBuffering; true only for CaptureStarting and CaptureStarted.
        /// </summary>
        private readonly ObservableAsPropertyHelper<bool> _isCaptureBufferingProp;

        /// <summary>
        /// Left and bottom offset of the motion capture menu; UpdateMargins sets it from view mode
        /// and system state.
        /// </summary>
        [Reactive]
        public Thickness MotionCaptureMenuMargin { get; private set; }

        /// <summary>
        /// Order inside the constructor matters: the layout items and view mode entries must exist
        /// and AnalysisViewMode must be set before the WhenAnyValue subscriptions, because
        /// WhenAnyValue emits the current value at once and those handlers read
        /// AnalysisViewMode.ViewMode.
        /// </summary>
        public MultiViewVM(
            IWorkModel workModel,
            ICaptureModel captureModel,
            IPlaybackModel playbackModel,
            ILessonScreenCaptureModel lessonScreenCaptureModel,
            ISettingsModel settingsModel,
            IBookmarksVM bookmarksVM,
            IAnalysisViewModeModel analysisViewModeModel,
            IViewPortStatusPanelVMs viewPortStatusPanelVMs,
            ISystemStateModel systemStateModel,
            IDataBoxesVM dataBoxesVM,
            IMotionCaptureSettingsModel motionCaptureSettingsModel,
            IMotionCaptureCoMSettingsModel motionCaptureCoMSettingsModel,
            IMotionCaptureToolsMenuVM motionCaptureToolsMenuVM,
            ISchedulers schedulers,
            [KeyFilter(ViewPort.A)] IVideoViewVM videoViewA,
            [KeyFilter(ViewPort.B)] IVideoViewVM videoViewB,
            ICaptureOptionsVM captureOptions,
            ICaptureCountdownTriggerVM countdownTriggerVM,
            IQuickStartPanelVM quickStartPanelVM,
            DatabaseImportWorkerFactory databaseImportWorkerFactory,
            IFeatureFlagsModel featureFlagsModel,
            IUserWeightModel userWeightModel,
            ISettingsVM settingsVM,
            ILayoutFavoritesModel layoutFavoritesModel,
            IActiveStudentService activeStudentService)
        {
            // These dependencies are checked up front; others are checked as they are assigned
            // below.
            ArgumentNullException.ThrowIfNull(bookmarksVM);
            ArgumentNullException.ThrowIfNull(databaseImportWorkerFactory);
            ArgumentNullException.ThrowIfNull(motionCaptureCoMSettingsModel);
            ArgumentNullException.ThrowIfNull(schedulers);
            ArgumentNullException.ThrowIfNull(activeStudentService);
            _workModel = workModel ?? throw new ArgumentNullException(nameof(workModel));
            _captureModel = captureModel ?? throw new ArgumentNullException(nameof(captureModel));
            _playbackModel = playbackModel ?? throw new ArgumentNullException(nameof(playbackModel));
            _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
            _settingsModel = settingsModel;
            _systemStateModel = systemStateModel ?? throw new ArgumentNullException(nameof(systemStateModel));

            // Both video views start fully opaque; the AnalysisViewMode handler later hides B for
            // single-view modes.
            VideoViewA = videoViewA;
            VideoViewB = videoViewB;
            CaptureOptions = captureOptions;
            CountdownTriggerVM = countdownTriggerVM;
            VideoViewA.Opacity = 1;
            VideoViewB.Opacity = 1;
            // Runs the OpacitySliderValue setter, so both percentage labels read "50%" and B's
            // opacity becomes 0.5 from the start.
            OpacitySliderValue = .5;
            MotionCaptureMenuMargin = new Thickness(0);

            // Only the single-camera layout is selectable until a camera or take count enables
            // more.
            _1CameraScreenLayoutItem = new ScreenLayoutItemVM(ViewAnglesEnum.Single, "1 Camera")
            {
                IsEnabled = true
            };
            _2CamerasScreenLayoutItem = new ScreenLayoutItemVM(ViewAnglesEnum.Dual, "2 Cameras");
            _3CamerasScreenLayoutItem = new ScreenLayoutItemVM(ViewAnglesEnum.Triple, "3 Cameras");
            _4CamerasScreenLayoutItem = new ScreenLayoutItemVM(ViewAnglesEnum.Quadruple, "4 Cameras");

            // Order here is the order the layout choices are listed; ApplyFavoriteLayout looks
            // items up by ViewMode, not by position.
            AngleModes = new ObservableCollection<IScreenLayoutItemVM>
            {
                _1CameraScreenLayoutItem,
                _2CamerasScreenLayoutItem,
                _3CamerasScreenLayoutItem,
                _4CamerasScreenLayoutItem,
            };

            // One entry per analysis view mode; each gets the feature flags and system state
            // model, and the AnalysisViewMode setter uses their Visibility when falling back from
            // null.
            _viewModeEntrySingleSwing = new ViewModeEntryVM(ViewMode.SingleSwing, featureFlagsModel, systemStateModel);
            _viewModeEntryDataCentric = new ViewModeEntryVM(ViewMode.DataCentric, featureFlagsModel, systemStateModel);
            _viewModeEntryCompare = new ViewModeEntryVM(ViewMode.Compare, featureFlagsModel, systemStateModel);
            _viewModeEntryOverlay = new ViewModeEntryVM(ViewMode.Overlay, featureFlagsModel, systemStateModel);
            _viewModeEntryDetailed = new ViewModeEntryVM(ViewMode.Detailed, featureFlagsModel, systemStateModel);
            AnalysisViewModes = new ObservableCollection<IViewModeEntryVM>
            {
                _viewModeEntrySingleSwing,
                _viewModeEntryDataCentric,
                _viewModeEntryCompare,
                _viewModeEntryOverlay,
                _viewModeEntryDetailed
            };
            // Remembered modes for playback and buffering are looked up from the values saved in
            // the GUI settings.
            _previousPlaybackMode = this.GetViewModeFromEnum(settingsModel.Gui.ViewModePlayback);
            _previousBufferingMode = this.GetViewModeFromEnum(settingsModel.Gui.ViewModeBuffering);

            QuickStart = quickStartPanelVM;

            ViewPortStatusPanels = viewPortStatusPanelVMs ?? throw new ArgumentNullException(nameof(viewPortStatusPanelVMs));

            // Take open/close drive the quick start menu and angle limits; session end resets the
            // views; a system state change updates Mode.
            _workModel.TakeOpened += WorkspaceTakeOpened;
            _workModel.TakeClosed += WorkspaceTakeClosed;
            _workModel.WorkSessionEnding += WorkspaceWorkSessionEnding;
            _systemStateModel.SystemStateChanged += WorkspaceSystemStateChanged;

            // Bookmark drags mark the dragged view port and, during unlinked playback, make it the
            // only selected one.
            bookmarksVM.DraggingStarted += BookmarksDraggingStarted;
            bookmarksVM.DraggingEnded += BookmarksDraggingEnded;

            // IsUnlinkedPlayback mirrors the playback model's link flag, inverted.
            _isUnlinkedPlaybackProp = _playbackModel
                .IsViewPortPlaybackLinked
                .Select(a => !a)
                .ToProperty(this, vm => vm.IsUnlinkedPlayback, scheduler: null);

            // Caches each capture state for PlayPause.
            _subscriptions.Add(_captureModel.CurrentState.SubCatchLog(v => _currentState = v));

            // Emits the number of video capture sources; StartWith supplies the current count so
            // CombineLatest below can produce a value before the collection first changes.
            var captureVideoSources = captureModel.CaptureSources.Connect()
                .ToCollection()
                .Select(sources => sources.Count(v => v is ICaptureModelSourceVideo))
                .StartWith(captureModel.CaptureSources.Items.Count(v => v is ICaptureModelSourceVideo));

            // StartWith supplies the current state so the combination fires without waiting for
            // the next state change.
            var systemState = _systemStateModel.SystemStateObservable
                .StartWith(_systemStateModel.SystemState);

            // whenever we switch to the buffering state, reset the displayed angles
            _subscriptions.Add(captureVideoSources.CombineLatest(systemState)
                .Where(tuple => tuple.Item2 == SystemStateEnum.Capture)
                .Subscribe(_ =>
                {
                    // Runs for every change in video source count while in Capture, and once at
                    // subscribe time if the system is already in Capture.
                    RefreshAvailableViewAngles();
                }));

            // Set default video angle count on startup
            EnableDisableViewButtons(ViewAnglesEnum.Single);

            // Start with the quick start menu shown and both view ports accepting input;
            // UpdateCanInteract narrows this once a view mode is applied.
            ShowQuickStartMenu = true;
            CanInteractWithViewPortA = true;
            CanInteractWithViewPortB = true;

            // Only the Failed lesson capture state reaches here; it shows an error dialog with the
            // model's error message appended.
            _subscriptions.Add(lessonScreenCaptureModel.State
                .Where(v => v == LessonCaptureStateEnum.Failed)
                .Subscribe(v =>
                {
                    MessageDialog.Current.ShowErrorDialog("Failed to capture lesson", $"Unknown error\nPlease, make sure your audio device is working correctly and try again.\n\nError details:\n{lessonScreenCaptureModel.ErrorMessage}");
                }));

            DataBoxes = dataBoxesVM;

            MotionCaptureToolsMenuVM = motionCaptureToolsMenuVM;
            // Separate centre-of-mass settings per view port, identical apart from the ViewPort
            // argument.
            MotionCaptureCoMSettingsViewPortA = new MotionCaptureCoMSettingsVM(motionCaptureSettingsModel, motionCaptureCoMSettingsModel, settingsModel, userWeightModel, schedulers, ViewPort.A);
            MotionCaptureCoMSettingsViewPortB = new MotionCaptureCoMSettingsVM(motionCaptureSettingsModel, motionCaptureCoMSettingsModel, settingsModel, userWeightModel, schedulers, ViewPort.B);

            // Favourites get this view model so they can read the current layout.
            LayoutFavorites = new LayoutFavoritesVM(settingsModel, layoutFavoritesModel, this, settingsVM);

            // These fields are only used by file import, which runs after construction on a drop.
            _schedulers = schedulers;
            _databaseImportWorkerFactory = databaseImportWorkerFactory;
            _activeStudentService = activeStudentService;

            // If the lookup yields null, the AnalysisViewMode setter substitutes the first visible
            // view mode entry.
            AnalysisViewMode = this.GetViewModeFromEnum(analysisViewModeModel.AnalysisViewMode.Latest()); ;
            RefreshAvailableViewAngles();

            // Applies linking and interaction for the initial view mode before any subscription
            // fires.
            UpdateLinkedPlayback(AnalysisViewMode.ViewMode);
            UpdateCanInteract(AnalysisViewMode.ViewMode);
            // Changing the chosen camera layout re-caps the angle count and re-applies interaction
            // and linking.
            this.WhenAnyValue(vm => vm.SelectedScreenLayout).Subscribe(_ =>
            {
                // Let the video classes handle the angle setting and refresh logic here.
                RefreshAvailableViewAngles();
                UpdateCanInteract(AnalysisViewMode.ViewMode);
                UpdateLinkedPlayback(AnalysisViewMode.ViewMode);
            }).AddTo(_subscriptions);

            // Each layout pushed by the favourites model is applied as a whole.
            layoutFavoritesModel.LayoutToApply.Subscribe(ApplyFavoriteLayout)
                .AddTo(_subscriptions);

            // When linking flips, linking is re-evaluated for the current view mode so both stay
            // consistent with the selection flags.
            this.WhenAnyValue(vm => vm.IsUnlinkedPlayback)
                .Subscribe(_ => { UpdateLinkedPlayback(AnalysisViewMode.ViewMode); })
                .AddTo(_subscriptions);

            // Mode comes from the system state (Neutral, Buffering or Playback); a mode change
            // also re-caps the angle count, since the cap depends on the state.
            this.WhenAnyValue(vm => vm.Mode)
                .Subscribe(value =>
                {
                    // The quick start menu is shown only in the neutral (hot bench, no take) mode.
                    ShowQuickStartMenu = value == AnalysisModeEnum.Neutral;
                    RefreshAvailableViewAngles();
                }).AddTo(_subscriptions);

            // Leaving the launch monitor view hides it; any MultiViewMode change re-caps angles
            // and recomputes the data box mode.
            this.WhenAnyValue(a => a.MultiViewMode).Subscribe(value =>
            {
                if (value != MultiViewModeEnum.LaunchMonitorView)
                {
                    ShowLaunchMonitorView = false;
                }

                // Let the video classes handle the angle setting and refresh logic here.
                RefreshAvailableViewAngles();
                RefreshDataBoxesVisible();
            }).AddTo(_subscriptions);

            // Runs on the UI dispatcher. It records the mode for the current system state, sets
            // view port visibility and opacity, then updates interaction, linking, margins and
            // angle count, and finally saves the mode to the analysis view mode model.
            this.WhenAnyValue(a => a.AnalysisViewMode).ObserveOn(schedulers.UiDispatcher).Subscribe(viewModeEntryVM =>
            {
                // Data box mode is recomputed first so MultiViewMode matches the new view mode
                // before the views change.
                RefreshDataBoxesVisible();

                // Stores the mode as the remembered buffering or playback mode (and saves it)
                // depending on the current system state.
                SetViewModeBasedOnSystemState(viewModeEntryVM);
                switch (_analysisViewMode.ViewMode)
                {
                    case ViewMode.Undefined:
                        _playbackModel.SetViewPortVisible(ModelViewPort.A, true);
                        _playbackModel.SetViewPortVisible(ModelViewPort.B, false);
                        VideoViewA.Opacity = 1;
                        VideoViewB.Opacity = 0;
                        break;
                    case ViewMode.SingleSwing:
                        _playbackModel.SetViewPortVisible(ModelViewPort.A, true);
                        _playbackModel.SetViewPortVisible(ModelViewPort.B, false);
                        VideoViewA.Opacity = 1;
                        VideoViewB.Opacity = 0;
                        break;
                    case ViewMode.DataCentric:
                        _playbackModel.SetViewPortVisible(ModelViewPort.A, true);
                        _playbackModel.SetViewPortVisible(ModelViewPort.B, false);
                        VideoViewA.Opacity = 1;
                        VideoViewB.Opacity = 0;
                        break;
                    case ViewMode.Compare:
                        _playbackModel.SetViewPortVisible(ModelViewPort.A, true);
                        _playbackModel.SetViewPortVisible(ModelViewPort.B, true);
                        VideoViewA.Opacity = 1;
                        VideoViewB.Opacity = 1;
                        break;
                    case ViewMode.Overlay:
                        _playbackModel.SetViewPortVisible(ModelViewPort.A, true);
                        _playbackModel.SetViewPortVisible(ModelViewPort.B, true);
                        // Overlay shows B over A with B's opacity taken from the slider; A stays
                        // fully opaque.
                        this.SetViewPortOpacity(_opacitySliderValue);
                        break;
                    case ViewMode.Detailed:
                        _playbackModel.SetViewPortVisible(ModelViewPort.A, true);
                        _playbackModel.SetViewPortVisible(ModelViewPort.B, false);
                        VideoViewA.Opacity = 1;
                        VideoViewB.Opacity = 0;
                        break;
                    default:
                        // Any view mode outside the six handled here throws.
                        throw new ArgumentOutOfRangeException();
                }

                // Interaction, linking and margins follow the new view mode, in that order, since
                // linking reads the selection flags that interaction also depends on.
                UpdateCanInteract(viewModeEntryVM.ViewMode);
                UpdateLinkedPlayback(viewModeEntryVM.ViewMode);
                UpdateMargins(viewModeEntryVM.ViewMode, _systemStateModel.SystemState);

                // Let the video classes handle the angle setting and refresh logic here.
                RefreshAvailableViewAngles();
                // Persists the chosen mode in the analysis view mode model.
                analysisViewModeModel.SetAnalysisViewMode(viewModeEntryVM.ViewMode);
            }).AddTo(_subscriptions);

            // Recomputes the menu margin when the system state changes as well as the view mode;
            // CombineLatest emits only after both sources have produced a value, and the initial
            // margin is already set by the handler above.
            this.WhenAnyValue(a => a.AnalysisViewMode).CombineLatest(_systemStateModel.SystemStateObservable, (analysisViewMode, systemState) => (analysisViewMode, systemState)).ObserveOn(schedulers.UiDispatcher).Subscribe(res =>
            {
                UpdateMargins(res.analysisViewMode.ViewMode, res.systemState);
            }
            ).AddTo(_subscriptions);

            // Buffering covers only the CaptureStarting and CaptureStarted states.
            this._isCaptureBufferingProp = captureModel.CurrentState
                .Select(v => v == CaptureModelState.CaptureStarting || v == CaptureModelState.CaptureStarted)
                .ToProperty(this, vm => vm.IsCaptureBuffering, scheduler: null);

            // Setting A then B leaves both selected, so linking is on in Compare and Overlay, and
            // the playback model ends with B as its selected view port because B's setter runs
            // last.
            this.IsViewPortASelected = true;
            this.IsViewPortBSelected = true;

            // Applies the current system state to Mode so it does not wait for the next
            // SystemStateChanged event.
            WorkspaceSystemStateChanged(_systemStateModel.SystemState);
        }

        /// <summary>
        /// Bottom margin is 150 only for SingleSwing or DataCentric during Capture, otherwise 20;
        /// for example Compare during Capture gets (10, 0, 0, 20).
        /// </summary>
        private void UpdateMargins(ViewMode viewMode, SystemStateEnum systemState)
        {
            switch (viewMode)
            {
                case ViewMode.SingleSwing when systemState == SystemStateEnum.Capture:
                case ViewMode.DataCentric when systemState == SystemStateEnum.Capture:
                    MotionCaptureMenuMargin = new Thickness(10, 0, 0, 150);
                    break;
                default:
                    MotionCaptureMenuMargin = new Thickness(10, 0, 0, 20);
                    break;
            }
        }

        /// <summary>
        /// Write-only selection that forwards to the playback model and marks the matching
        /// IsViewPortXSelected flag.
        /// </summary>
        private ViewPort? SelectedViewPort
        {
            set
            {
                var oldViewport = _selectedViewPort;
                // RaiseAndSetIfChanged returns the field's new value, so an unchanged value
                // returns here. This early return also ends the re-entry when the
                // IsViewPortXSelected setters assign SelectedViewPort again.
                if (oldViewport == this.RaiseAndSetIfChanged(ref _selectedViewPort, value))
                {
                    return;
                }
                if (value.HasValue)
                {
                    // Converts between the two ViewPort enums by cast.
                    _playbackModel.SelectedViewPort = (ModelViewPort)value.Value;
                    switch (value.Value)
                    {
                        case ViewPort.A:
                            IsViewPortASelected = true;
                            break;
                        case ViewPort.B:
                            IsViewPortBSelected = true;
                            break;
                        default:
                            // Only A and B are accepted.
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
        }

        /// <inheritdoc />
        public bool ShowDropZoneA
        {
            get => _showDropZoneA;
            set => this.RaiseAndSetIfChanged(ref _showDropZoneA, value);
        }

        /// <inheritdoc />
        public bool ShowDropZoneB
        {
            get => _showDropZoneB;
            set => this.RaiseAndSetIfChanged(ref _showDropZoneB, value);
        }

        /// <summary>
        /// Applies the blend to B's opacity on every set, even when the value is unchanged; A stays
        /// at 1.
        /// </summary>
        public double OpacityBlendValue
        {
            get => _opacityBlendValue;
            set
            {
                this.RaiseAndSetIfChanged(ref _opacityBlendValue, value);
                SetViewPortOpacity(_opacityBlendValue);
            }
        }

        /// <summary>
        /// Labels show each view port's share as a rounded percentage: 0.3 gives A "70%" and B
        /// "30%". The opacities are set before the change is raised, and on every set.
        /// </summary>
        public double OpacitySliderValue
        {
            get => _opacitySliderValue;
            set
            {
                VideoViewA.OpacityValue = $"{1.0d - value:0%}";
                VideoViewB.OpacityValue = $"{value:0%}";
                VideoViewA.Opacity = 1;
                VideoViewB.Opacity = value;
                this.RaiseAndSetIfChanged(ref _opacitySliderValue, value);
            }
        }

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public ICommand PlayPauseCommand
        {
            get { return _playPauseCommand ??= new DelegateCommand(PlayPause); }
        }

        public bool IsDraggingViewPortA
        {
            get => _isDraggingViewPortA;
            set => this.RaiseAndSetIfChanged(ref _isDraggingViewPortA, value);
        }

        public bool IsDraggingViewPortB
        {
            get => _isDraggingViewPortB;
            set => this.RaiseAndSetIfChanged(ref _isDraggingViewPortB, value);
        }

        public IScreenLayoutItemVM? SelectedScreenLayout
        {
            get => _selectedScreenLayout;
            set => this.RaiseAndSetIfChanged(ref _selectedScreenLayout, value);
        }

        /// <inheritdoc />
        public void DragStarted(IDragInfo dragInfo)
        {
            // Both drop zones become eligible as soon as a drag starts; UpdateDragInfo then
            // decides which one is shown.
            EnableDropZoneA = EnableDropZoneB = true;
        }

        /// <inheritdoc />
        public void DragStopped(IDragInfo dragInfo)
        {
            // Ends a drag by disabling and hiding both zones.
            EnableDropZoneA = ShowDropZoneA = false;
            EnableDropZoneB = ShowDropZoneB = false;
        }

        /// <inheritdoc />
        public bool EnableDropZoneA
        {
            get => _enableDropZoneA;
            private set => this.RaiseAndSetIfChanged(ref _enableDropZoneA, value);
        }

        /// <inheritdoc />
        public bool EnableDropZoneB
        {
            get => _enableDropZoneB;
            private set => this.RaiseAndSetIfChanged(ref _enableDropZoneB, value);
        }

        /// <inheritdoc />
        public void DragEnter(IDropInfo dropInfo)
        {
            // Enter and over share one handler so the highlighted zone follows the pointer.
            UpdateDragInfo(dropInfo);
        }

        /// <inheritdoc />
        public void DragOver(IDropInfo dropInfo)
        {
            UpdateDragInfo(dropInfo);
        }

        /// <inheritdoc />
        public void DragLeave(IDropInfo dropInfo)
        {
            // Leaving the control hides both zones but keeps them enabled until the drag stops.
            ShowDropZoneA = false;
            ShowDropZoneB = false;
        }

        /// <inheritdoc />
        public async void Drop(IDropInfo dropInfo)
        {
            // The finally block clears the drop zones however the drop ends, including on an early
            // return.
            try
            {
                // Tested before IDataObject, as in UpdateDragInfo, so a take is opened directly
                // rather than treated as a file drop.
                if (dropInfo.Data is ITakeVM fromTakeVM)
                {
                    try
                    {
                        // The quick start grid opens into A like view port A; any other element
                        // name opens nothing.
                        switch (dropInfo.VisualElementName)
                        {
                            case QuickStartElementName:
                            case ViewPortAElementName:
                                await _workModel.OpenTakeAsync(ModelViewPort.A, fromTakeVM.TakeID);
                                break;
                            case ViewPortBElementName:
                                await _workModel.OpenTakeAsync(ModelViewPort.B, fromTakeVM.TakeID);
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure to open the dropped take is logged here, not rethrown out of
                        // the async void handler.
                        Log.VM.Error(e, "Failed to open take");
                    }

                    // Takes stop here so they never reach the file branch below.
                    return;
                }

                if (dropInfo.Data is IDataObject dataObject && dataObject.GetDataPresent(DataFormats.FileDrop))
                {
                    // A missing file list becomes empty; only files with a supported extension are
                    // passed on, and an empty result imports nothing.
                    var files = ((string[]?)dataObject.GetData(DataFormats.FileDrop)) ?? Array.Empty<string>();
                    files = files
                        .Where(file => ProductGlobals.IsFileTypeSupported(Path.GetExtension(file)))
                        .ToArray();

                    await ImportFilesAsync(dropInfo, files);
                }
            }
            finally
            {
                EnableDropZoneA = ShowDropZoneA = false;
                EnableDropZoneB = ShowDropZoneB = false;
            }
        }

        /// <summary>
        /// Imports the files, then opens only the last imported take into the view port that
        /// received the drop.
        /// </summary>
        private async Task ImportFilesAsync(IDropInfo dropInfo, string[] filePaths)
        {
            // Nothing to import after filtering, so no import dialog is started.
            if (filePaths.Length == 0)
            {
                return;
            }

            var importResult = await ImportFilesAsync(filePaths);
            // LastOrDefault yields 0 for an empty list, so only a positive id opens a take; ids
            // [12, 15] open take 15.
            int lastImportedTakeId = importResult.ImportedTakeIds.LastOrDefault();
            if (lastImportedTakeId > 0)
            {
                // for now, simply open imported files as view port A or as view port B,
                // depending on the knowledge about the active dropped element

                switch (dropInfo.VisualElementName)
                {
                    case QuickStartElementName:
                    case ViewPortAElementName:
                        // OpenTakeAsync is started through Task.Run and awaited.
                        await Task.Run(() => _workModel.OpenTakeAsync(ModelViewPort.A, lastImportedTakeId));
                        break;
                    case ViewPortBElementName:
                        await Task.Run(() => _workModel.OpenTakeAsync(ModelViewPort.B, lastImportedTakeId));
                        break;
                    default:
                        // Unknown drop targets import the files but open nothing.
                        Log.VM.Warn("Unknown UI element name of drag'n'drop destination: " + dropInfo.VisualElementName);
                        break;
                }
            }
        }

        /// <summary>
        /// Raised with the import wait view model so a listener can present it while the import
        /// runs.
        /// </summary>
        public event Action<IImportPleaseWaitVM>? ImportStarted;

        /// <summary>
        /// Read by the selection setters and bookmark handlers to decide whether only one view port
        /// may be selected.
        /// </summary>
        public bool IsUnlinkedPlayback => _isUnlinkedPlaybackProp.Value;

        public IViewPortStatusPanelVMs ViewPortStatusPanels { get; }

        /// <summary>
        /// The flag is set in finally, so a second call returns at once even if the first threw
        /// partway.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }
            try
            {
                _viewModeEntrySingleSwing?.Dispose();
                _viewModeEntryDataCentric?.Dispose();
                _viewModeEntryCompare?.Dispose();
                _viewModeEntryOverlay?.Dispose();
                _viewModeEntryDetailed?.Dispose();
                LayoutFavorites?.Dispose();
                _previousBufferingMode.Dispose();
                _previousPlaybackMode.Dispose();
                _isCaptureBufferingProp.Dispose();
                _isUnlinkedPlaybackProp.Dispose();
                // Subscriptions go after the view mode entries and property helpers; the video
                // views, status panels and data boxes follow.
                _subscriptions.Dispose();

                VideoViewA.Dispose();
                VideoViewB.Dispose();
                ViewPortStatusPanels.Dispose();
                DataBoxes.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        public IDataBoxesVM DataBoxes { get; }

        public IMotionCaptureToolsMenuVM MotionCaptureToolsMenuVM { get; }
        public IMotionCaptureCoMSettingsVM MotionCaptureCoMSettingsViewPortA { get; }
        public IMotionCaptureCoMSettingsVM MotionCaptureCoMSettingsViewPortB { get; }

        public AnalysisModeEnum Mode
        {
            get => _mode;
            private set => this.RaiseAndSetIfChanged(ref _mode, value);
        }

        public IQuickStartPanelVM QuickStart { get; }

        public IVideoViewVM VideoViewA { get; }

        public IVideoViewVM VideoViewB { get; }

        public ICaptureOptionsVM CaptureOptions { get; }

        public ILayoutFavoritesVM LayoutFavorites { get; }

        /// <summary>
        /// From initial streaming until capture is complete, true after capture starting and until capture complete
        /// </summary>
        public bool IsCaptureBuffering => _isCaptureBufferingProp.Value;

        public ICaptureCountdownTriggerVM CountdownTriggerVM { get; }
        public ObservableCollection<IScreenLayoutItemVM> AngleModes { get; }
        public bool FillEnabled { get => _fillEnabled; set => this.RaiseAndSetIfChanged(ref _fillEnabled, value); }

        public bool CameraLayoutEnabled { get => _cameraLayoutEnabled; set => this.RaiseAndSetIfChanged(ref _cameraLayoutEnabled, value); }

        /// <summary>
        /// Setting this stores the entry and writes its ViewMode into the GUI settings as the
        /// buffering mode.
        /// </summary>
        public IViewModeEntryVM PreviousBufferingMode
        {
            get => _previousBufferingMode;
            set
            {
                _previousBufferingMode = value;
                _settingsModel.Gui.UpdateAndSaveIfNeeded(v => v.ViewModeBuffering, value.ViewMode);
            }
        }

        /// <summary>
        /// Setting this stores the entry and writes its ViewMode into the GUI settings as the
        /// playback mode.
        /// </summary>
        public IViewModeEntryVM PreviousPlaybackMode
        {
            get => _previousPlaybackMode;
            set
            {
                _previousPlaybackMode = value;
                _settingsModel.Gui.UpdateAndSaveIfNeeded(v => v.ViewModePlayback, value.ViewMode);
            }
        }

        /// <summary>
        /// Capture updates the buffering memory and Playback the playback memory; in any other
        /// state nothing is recorded.
        /// </summary>
        private void SetViewModeBasedOnSystemState(IViewModeEntryVM viewMode)
        {
            if (_systemStateModel.SystemState == SystemStateEnum.Capture)
            {
                PreviousBufferingMode = viewMode;
            }
            if (_systemStateModel.SystemState == SystemStateEnum.Playback)
            {
                PreviousPlaybackMode = viewMode;
            }
        }

        /// <summary>
        /// Assigning null selects the first entry whose Visibility is true instead.
        /// </summary>
        public IViewModeEntryVM AnalysisViewMode
        {
            get => _analysisViewMode;
            set
            {
                value ??= AnalysisViewModes.FirstOrDefault(f => f.Visibility);
                this.RaiseAndSetIfChanged(ref _analysisViewMode, value);
            }
        }

        /// <summary>
        /// The video view is only updated when the value actually changes.
        /// </summary>
        public bool CanInteractWithViewPortA
        {
            get => _canInteractWithViewPortA;
            set
            {
                if (this.RaiseAndSetIfChanged(ref _canInteractWithViewPortA, value))
                {
                    VideoViewA.UserInteractionEnabled = value;
                }
            }
        }

        /// <summary>
        /// Same rule as CanInteractWithViewPortA, applied to video view B.
        /// </summary>
        public bool CanInteractWithViewPortB
        {
            get => _canInteractWithViewPortB;
            set
            {
                if (this.RaiseAndSetIfChanged(ref _canInteractWithViewPortB, value))
                {
                    VideoViewB.UserInteractionEnabled = value;
                }
            }
        }


        public ObservableCollection<IViewModeEntryVM> AnalysisViewModes { get; }

        public bool ShowLaunchMonitorView
        {
            get => _showLaunchMonitorView;
            set => this.RaiseAndSetIfChanged(ref _showLaunchMonitorView, value);
        }

        /// <summary>
        /// Set only by RefreshDataBoxesVisible from the view mode and HideDataboxes.
        /// </summary>
        public MultiViewModeEnum MultiViewMode
        {
            get => _multiViewMode;
            private set => this.RaiseAndSetIfChanged(ref _multiViewMode, value);
        }

        /// <summary>
        /// Hiding data boxes switches MultiViewMode to the video-only variant, e.g. Compare becomes
        /// TwoSwingJustVideo; Overlay and Detailed ignore the flag.
        /// </summary>
        public bool HideDataboxes
        {
            get => _hideDataboxes;
            set
            {
                this.RaiseAndSetIfChanged(ref _hideDataboxes, value);
                RefreshDataBoxesVisible();
            }
        }

        /// <summary>
        /// Controls which video streams/source acts as active view port
        /// There can only be one for unlinked playback
        /// Where as linked playback may have both selected
        /// </summary>
        public bool IsViewPortASelected
        {
            get => _isViewPortASelected;
            set
            {
                // Interaction and linking are updated on every set, even if the value did not
                // change.
                this.RaiseAndSetIfChanged(ref _isViewPortASelected, value);

                UpdateCanInteract(AnalysisViewMode.ViewMode);
                UpdateLinkedPlayback(AnalysisViewMode.ViewMode);

                // Selecting A makes it the playback model's selected view port; deselecting A
                // moves the selection to B only during unlinked playback, which is read after
                // UpdateLinkedPlayback has written the link flag.
                if (value)
                {
                    SelectedViewPort = ViewPort.A;
                }
                else
                {
                    if (this.IsUnlinkedPlayback)
                    {
                        SelectedViewPort = ViewPort.B;
                    }
                }
            }
        }

        /// <summary>
        /// Controls which video streams/source acts as active view port
        /// There can only be one for unlinked playback
        /// Where as linked playback may have both selected
        /// </summary>
        public bool IsViewPortBSelected
        {
            get => _isViewPortBSelected;
            set
            {
                // Mirror of IsViewPortASelected for view port B.
                this.RaiseAndSetIfChanged(ref _isViewPortBSelected, value);

                UpdateCanInteract(AnalysisViewMode.ViewMode);
                UpdateLinkedPlayback(AnalysisViewMode.ViewMode);

                // Selecting B makes it the selected view port; deselecting B hands selection to A
                // only during unlinked playback.
                if (value)
                {
                    SelectedViewPort = ViewPort.B;
                }
                else
                {
                    if (this.IsUnlinkedPlayback)
                    {
                        SelectedViewPort = ViewPort.A;
                    }
                }
            }
        }

        /// <summary>
        /// Shown only in Neutral mode, and otherwise driven by take open and close events.
        /// </summary>
        public bool ShowQuickStartMenu
        {
            get => _showQuickStartMenu;
            private set => this.RaiseAndSetIfChanged(ref _showQuickStartMenu, value);
        }

        private void PlayPause()
        {
            // Play/pause is ignored unless capture is Idle.
            if (_currentState != CaptureModelState.Idle)
            {
                return;
            }

            _playbackModel.StartOrPause();
        }

        /// <summary>
        /// Any bookmark drag end clears both dragging flags, whichever port was dragged.
        /// </summary>
        private void BookmarksDraggingEnded(ViewPort obj)
        {
            IsDraggingViewPortA = false;
            IsDraggingViewPortB = false;
        }

        /// <summary>
        /// With linked playback only the dragging flag is set; with unlinked playback the dragged
        /// port also becomes the sole selection.
        /// </summary>
        private void BookmarksDraggingStarted(ViewPort viewPort)
        {
            if (viewPort == ViewPort.A)
            {
                IsDraggingViewPortA = true;
                if (!IsUnlinkedPlayback)
                {
                    return;
                }

                IsViewPortASelected = true;
                IsViewPortBSelected = false;
            }
            else
            {
                IsDraggingViewPortB = true;
                if (!IsUnlinkedPlayback)
                {
                    return;
                }

                IsViewPortASelected = false;
                IsViewPortBSelected = true;
            }
        }

        /// <summary>
        /// Initialized, Capture and Playback map to Neutral, Buffering and Playback; any other
        /// state throws.
        /// </summary>
        private static AnalysisModeEnum ToAnalysisModeEnum(SystemStateEnum systemState)
        {
            return systemState switch
            {
                SystemStateEnum.Initialized => AnalysisModeEnum.Neutral,
                SystemStateEnum.Capture => AnalysisModeEnum.Buffering,
                SystemStateEnum.Playback => AnalysisModeEnum.Playback,
                _ => throw new NotImplementedException("SystemStateEnum: " + systemState)
            };
        }

        /// <summary>
        /// A is always fully opaque, so the blend value alone sets how much of B shows through.
        /// </summary>
        private void SetViewPortOpacity(double opacityBlendValue)
        {
            VideoViewA.Opacity = 1;
            VideoViewB.Opacity = opacityBlendValue;
        }

        /// <summary>
        /// Chooses which drop zone to highlight from the target element name and which drag effect
        /// to allow from the dragged data.
        /// </summary>
        private void UpdateDragInfo(IDropInfo dropInfo)
        {
            switch (dropInfo.VisualElementName)
            {
                case QuickStartElementName:
                case ViewPortAElementName:
                    ShowDropZoneA = true;
                    ShowDropZoneB = false;
                    break;
                case ViewPortBElementName:
                    ShowDropZoneA = false;
                    ShowDropZoneB = true;
                    break;
                default:
                    ShowDropZoneA = false;
                    ShowDropZoneB = false;
                    break;
            }

            // order is important here - we need to verify this is an ITakeVM before we
            // verify it is IDataObject - because takes also implement IDataObject, very confusing...
            if (dropInfo.Data is ITakeVM)
            {
                // Takes can always be dropped, as a copy with a highlight adorner.
                dropInfo.DropTargetAdorner = DropTargetAdornerType.Highlight;
                dropInfo.ActiveEffects = DragDropEffects.Copy;
            }
            else if (dropInfo.Data is IDataObject dataObject)
            {
                // One supported extension among the dropped files is enough to allow Copy; if none
                // is supported, ActiveEffects is left as it was.
                if (dataObject.GetDataPresent(DataFormats.FileDrop))
                {
                    string[] files = ((string[]?)dataObject.GetData(DataFormats.FileDrop)) ?? Array.Empty<string>();
                    foreach (string file in files)
                    {
                        var fileInfo = new FileInfo(file);
                        if (ProductGlobals.IsFileTypeSupported(fileInfo.Extension))
                        {
                            // at least one of the files is supported - allow drop operation
                            dropInfo.ActiveEffects = DragDropEffects.Copy;
                        }
                    }
                }
            }
            else
            {
                // Data that is neither a take nor a data object cannot be dropped.
                dropInfo.ActiveEffects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Builds an import worker for the active student and wraps it in a wait view model.
        /// RunAsync is started but not awaited here; ImportStarted is raised so the wait view model
        /// can be shown, and the method awaits its Result. The using block disposes the view model
        /// once the result is in.
        /// </summary>
        private async Task<ImportPleaseWaitResult> ImportFilesAsync(IEnumerable<string> files)
        {
            var worker = _databaseImportWorkerFactory.CreateImportWorkerForActiveStudent(files);
            using (var importVm = new ImportPleaseWaitVM(worker, _schedulers))
            {
                importVm.RunAsync().GetAwaiter().OnCompleted(() => { });
                ImportStarted?.Invoke(importVm);
                return await importVm.Result;
            }
        }

        /// <summary>
        /// Only Compare lets both ports take input at once; Overlay follows the selection flags;
        /// every other mode allows A only.
        /// </summary>
        private void UpdateCanInteract(ViewMode value)
        {
            switch (value)
            {
                case ViewMode.Undefined:
                case ViewMode.SingleSwing:
                case ViewMode.DataCentric:
                case ViewMode.Detailed:
                    CanInteractWithViewPortA = true;
                    CanInteractWithViewPortB = false;
                    break;
                case ViewMode.Compare:
                    CanInteractWithViewPortA = true;
                    CanInteractWithViewPortB = true;
                    break;
                case ViewMode.Overlay:
                    CanInteractWithViewPortA = IsViewPortASelected;
                    CanInteractWithViewPortB = IsViewPortBSelected;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(value), value, null);
            }
        }

        /// <summary>
        /// Single-view modes always link playback. Compare and Overlay unlink only when exactly one
        /// port is selected: A alone gives unlinked, while both or neither give linked.
        /// </summary>
        private void UpdateLinkedPlayback(ViewMode analysisViewMode)
        {
            var isOneSelected = IsViewPortASelected != IsViewPortBSelected;

            switch (analysisViewMode)
            {
                case ViewMode.Undefined:
                case ViewMode.SingleSwing:
                case ViewMode.DataCentric:
                case ViewMode.Detailed:
                    _playbackModel.IsViewPortPlaybackLinked.Value = true;
                    break;
                case ViewMode.Compare:
                    _playbackModel.IsViewPortPlaybackLinked.Value = !isOneSelected;
                    break;
                case ViewMode.Overlay:
                    _playbackModel.IsViewPortPlaybackLinked.Value = !isOneSelected;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(analysisViewMode), analysisViewMode, null);
            }
        }

        /// <summary>
        /// Maps the view mode and HideDataboxes to the layout mode; Undefined uses the SingleSwing
        /// layouts.
        /// </summary>
        private void RefreshDataBoxesVisible()
        {
            switch (AnalysisViewMode.ViewMode)
            {
                case ViewMode.Undefined:
                case ViewMode.SingleSwing:
                    MultiViewMode = HideDataboxes ? MultiViewModeEnum.SingleSwingJustVideo : MultiViewModeEnum.SingleSwing;
                    break;
                case ViewMode.Compare:
                    MultiViewMode = HideDataboxes ? MultiViewModeEnum.TwoSwingJustVideo : MultiViewModeEnum.TwoSwing;
                    break;
                case ViewMode.DataCentric:
                    MultiViewMode = HideDataboxes ? MultiViewModeEnum.LargeDataBoxJustVideo : MultiViewModeEnum.LargeDataBox;
                    break;
                case ViewMode.Overlay:
                    MultiViewMode = MultiViewModeEnum.VideoOverlayMode;
                    break;
                case ViewMode.Detailed:
                    MultiViewMode = MultiViewModeEnum.Detailed;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// A session end resets the angle layout buttons and view port A's angle count.
        /// </summary>
        private void WorkspaceWorkSessionEnding()
        {
            Reset();
        }

        /// <summary>
        /// Mode follows the system state; unmapped states throw from ToAnalysisModeEnum.
        /// </summary>
        private void WorkspaceSystemStateChanged(SystemStateEnum systemState)
        {
            Mode = ToAnalysisModeEnum(systemState);
        }

        /// <summary>
        /// Forces A back to a single angle, reapplies interaction and linking, and disables the 2-,
        /// 3- and 4-camera items.
        /// </summary>
        private void Reset()
        {
            VideoViewA.AngleCount = ViewAnglesEnum.Single;
            UpdateCanInteract(AnalysisViewMode.ViewMode);
            UpdateLinkedPlayback(AnalysisViewMode.ViewMode);
            EnableDisableViewButtons(ViewAnglesEnum.Single);
        }

        /// <summary>
        /// Upper limit of camera angles for the current state. In Playback it is the video count of
        /// take A, or the larger of takes A and B in Compare; in Capture it is the number of video
        /// sources; otherwise 1. The result is clamped to 1..4, so 6 capture sources give 4 and
        /// Compare with takes of 2 and 3 videos gives 3.
        /// </summary>
        private ViewAnglesEnum GetMaxAngles()
        {
            int camCount = 1;
            switch (_systemStateModel.SystemState)
            {
                case SystemStateEnum.Playback:
                    {
                        PlaybackModelTakeEntry entryA = _playbackModel.ActivePlaybackTakeA.Value;
                        switch ( AnalysisViewMode.ViewMode)
                        {
                            case ViewMode.Undefined:
                            case ViewMode.SingleSwing:
                            case ViewMode.DataCentric:
                            case ViewMode.Overlay:
                            case ViewMode.Detailed:
                                // With no take open in A, the count stays at 1.
                                if (entryA?.Take != null)
                                {
                                    camCount = entryA.Take.Entity.Data.Videos.Count;
                                }

                                break;
                            case ViewMode.Compare:
                                if (entryA?.Take != null)
                                {
                                    camCount = entryA.Take.Entity.Data.Videos.Count;
                                }

                                PlaybackModelTakeEntry entryB = _playbackModel.ActivePlaybackTakeB.Value;
                                if (entryB?.Take != null)
                                {
                                    camCount = System.Math.Max(camCount, entryB.Take.Entity.Data.Videos.Count);
                                }

                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                    break;
                case SystemStateEnum.Capture:
                    // Capture counts only sources that are video sources.
                    camCount = _captureModel.CaptureSources.Items.Count(v => v is ICaptureModelSourceVideo);
                    break;
            }

            // The clamped count is cast straight to ViewAnglesEnum, mapping counts 1..4 onto the
            // enum by number.
            return ((ViewAnglesEnum)camCount.Clamp(1, 4));
        }

        /// <summary>
        /// Enables layout items up to the given angle count; None leaves them untouched, and the
        /// 1-camera item is never changed here.
        /// </summary>
        private void EnableDisableViewButtons(ViewAnglesEnum single)
        {
            switch (single)
            {
                case ViewAnglesEnum.None:
                    break;
                case ViewAnglesEnum.Single:
                    _2CamerasScreenLayoutItem.IsEnabled = false;
                    _3CamerasScreenLayoutItem.IsEnabled = false;
                    _4CamerasScreenLayoutItem.IsEnabled = false;
                    break;
                case ViewAnglesEnum.Dual:
                    _2CamerasScreenLayoutItem.IsEnabled = true;
                    _3CamerasScreenLayoutItem.IsEnabled = false;
                    _4CamerasScreenLayoutItem.IsEnabled = false;
                    break;
                case ViewAnglesEnum.Triple:
                    _2CamerasScreenLayoutItem.IsEnabled = true;
                    _3CamerasScreenLayoutItem.IsEnabled = true;
                    _4CamerasScreenLayoutItem.IsEnabled = false;
                    break;
                case ViewAnglesEnum.Quadruple:
                    _2CamerasScreenLayoutItem.IsEnabled = true;
                    _3CamerasScreenLayoutItem.IsEnabled = true;
                    _4CamerasScreenLayoutItem.IsEnabled = true;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(single), single, null);
            }
        }

        /// <summary>
        /// Selects a default layout if none is chosen during Capture or Playback, caps the chosen
        /// layout at the maximum, and pushes the capped count to both views. For example a chosen
        /// 4-camera layout with a 2-video take sets both views to Dual and disables the 3 and 4
        /// items. In Neutral with no selection, the maximum of 1 is used.
        /// </summary>
        private void RefreshAvailableViewAngles()
        {
            SystemStateEnum systemState = _systemStateModel.SystemState;
            ViewAnglesEnum maxAngles = GetMaxAngles();
            if (SelectedScreenLayout == null)
            {
                if (systemState == SystemStateEnum.Capture || systemState == SystemStateEnum.Playback)
                {
                    SetSelectedScreenLayoutInternal(maxAngles);
                }
            }
            // A null selection falls back to the maximum itself.
            ViewAnglesEnum wantedAngle = SelectedScreenLayout?.ViewMode ?? maxAngles;
            var anglesLimited = wantedAngle > maxAngles ? maxAngles : wantedAngle;

            VideoViewA.AngleCount = anglesLimited;
            VideoViewB.AngleCount = anglesLimited;
            EnableDisableViewButtons(maxAngles);
        }

        /// <summary>
        /// Maps an angle count to its layout item, with None treated as Single.
        /// RaiseAndSetIfChanged takes its property name from the calling member, so the
        /// notification carries this method's name and the SelectedScreenLayout handler in the
        /// constructor is not triggered from here.
        /// </summary>
        private void SetSelectedScreenLayoutInternal(ViewAnglesEnum desiredViewAngles)
        {
            IScreenLayoutItemVM layoutItem;
            switch (desiredViewAngles)
            {
                case ViewAnglesEnum.None:
                case ViewAnglesEnum.Single:
                    layoutItem = _1CameraScreenLayoutItem;
                    break;
                case ViewAnglesEnum.Dual:
                    layoutItem = _2CamerasScreenLayoutItem;
                    break;
                case ViewAnglesEnum.Triple:
                    layoutItem = _3CamerasScreenLayoutItem;
                    break;
                case ViewAnglesEnum.Quadruple:
                    layoutItem = _4CamerasScreenLayoutItem;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            this.RaiseAndSetIfChanged(ref _selectedScreenLayout, layoutItem);
        }

        /// <summary>
        /// An opened take hides the quick start menu and may raise the angle limit.
        /// </summary>
        private void WorkspaceTakeOpened(TakeOpenedEventArgs takeOpenedEventArgs)
        {
            ShowQuickStartMenu = false;
            RefreshAvailableViewAngles();
        }

        private void WorkspaceTakeClosed(TakeClosedEventArgs takeClosedEventArgs)
        {
            // The quick start menu returns only when neither view port still has a take.
            if ((_playbackModel.ActivePlaybackTakeA.Value?.Take == null) && (_playbackModel.ActivePlaybackTakeB.Value?.Take == null))
            {
                ShowQuickStartMenu = true;
            }
            else
            {
                ShowQuickStartMenu = false;
            }
        }

        /// <summary>
        /// Applies a saved layout: view mode, angle layout, data box entries for that view mode
        /// and, for multi-angle layouts, the camera order, then saves the settings.
        /// </summary>
        private void ApplyFavoriteLayout(SavedLayout savedLayout)
        {
            // A saved view mode with no matching entry keeps the current one.
            var viewModeEntryVM = AnalysisViewModes.FirstOrDefault(vm => vm.ViewMode == savedLayout.ViewMode) ?? AnalysisViewMode;
            this.RaiseAndSetIfChanged(ref _analysisViewMode, viewModeEntryVM);
            // The field was set with this method's name as the changed property, so
            // AnalysisViewMode is raised explicitly to run its handler.
            this.RaisePropertyChanged(nameof(AnalysisViewMode));

            // If no layout item matches, the selection becomes null and RefreshAvailableViewAngles
            // picks one from the maximum during Capture or Playback.
            IScreenLayoutItemVM? angleItemVm = AngleModes.FirstOrDefault(f => f.ViewMode == (ViewAnglesEnum)savedLayout.AngleMode);
            this.RaiseAndSetIfChanged(ref _selectedScreenLayout, angleItemVm);
            RefreshAvailableViewAngles();
            // Raised explicitly for the same reason as AnalysisViewMode above; this runs the
            // SelectedScreenLayout handler after the direct refresh.
            this.RaisePropertyChanged(nameof(SelectedScreenLayout));

            // Replaces only the entries for this view mode: saved entries for other modes stay,
            // and those for this mode are swapped for the layout's entries.
            var dataBoxLayouts = _settingsModel.Gui.Layout.CustomDataBoxLayout.ToList();
            dataBoxLayouts.RemoveAll(entry => entry.ViewMode == savedLayout.ViewMode);
            dataBoxLayouts.AddRange(savedLayout.DataBoxEntries);
            _settingsModel.Gui.Layout.CustomDataBoxLayout = dataBoxLayouts;

            // Camera order only matters when more than one angle is shown.
            if (savedLayout.PreferredCameraOrder != null
                && (ViewAnglesEnum)savedLayout.AngleMode != ViewAnglesEnum.Single
                && (ViewAnglesEnum)savedLayout.AngleMode != ViewAnglesEnum.None)
            {
                // With no active student, the order is saved as right-handed.
                bool isLeftHanded = this._activeStudentService.ActiveStudent?.IsLeftHanded ?? false;
                _settingsModel.Gui.SaveSpecificOrdering(isLeftHanded, savedLayout.PreferredCameraOrder, savedLayout.PreferredCameraOrder);

                // Reordering waits 100 ms and runs once; the timer subscription is kept in the
                // group so Dispose cancels it if still pending.
                Observable.Timer(TimeSpan.FromMilliseconds(100))
                    .Subscribe(_ =>
                    {
                        if (VideoViewA != null)
                        {
                            VideoViewA.ReorderAngles();
                        }
                        else
                        {
                            Log.VM.Warn("VideoViewA is null, cannot reorder");
                        }

                        if (VideoViewB != null)
                        {
                            VideoViewB.ReorderAngles();
                        }
                        else
                        {
                            Log.VM.Warn("VideoViewB is null, cannot reorder");
                        }

                        // Runs after both views have reordered from settings, then imposes the
                        // saved order on their window lists.
                        ApplyCameraOrderToViewPorts(savedLayout.PreferredCameraOrder);
                    }).AddTo(_subscriptions);
            }

            // Persists the data box layout and any other settings changed above.
            _settingsModel.Save();
        }

        /// <summary>
        /// Reorders the other view port's windows to match the camera-angle order of the given view
        /// port, without saving to settings. Example: source angles X, Y and target windows for Y,
        /// Z, X become X, Y, Z, so matched angles come first in source order and unmatched windows
        /// keep their order at the end.
        /// </summary>
        public void SyncAngleOrderBetweenViewPorts(ViewPort sourceViewPort)
        {
            IVideoViewVM sourceVideoView = sourceViewPort == ViewPort.A ? VideoViewA : VideoViewB;
            IVideoViewVM targetVideoView = sourceViewPort == ViewPort.A ? VideoViewB : VideoViewA;

            var sourceWindows = sourceVideoView.PlaybackWindowVMs?
                .Where(w => w != null)
                .ToList();

            // Nothing to copy when the source has no windows.
            if (sourceWindows == null || sourceWindows.Count == 0)
            {
                return;
            }

            var sourceAngleOrder = sourceWindows
                .WhereNotNull()
                .Select(w => w.VideoSource.CameraAngle)
                .ToList();

            if (sourceAngleOrder.Count == 0)
            {
                return;
            }

            var targetWindows = targetVideoView.PlaybackWindowVMs?
                .Where(w => w != null)
                .ToList();

            if (targetWindows == null || targetWindows.Count == 0)
            {
                return;
            }

            var targetAngleOrder = targetWindows
                .WhereNotNull()
                .Select(w => w.VideoSource.CameraAngle)
                .ToList();

            // Already in the same order, so the views are left alone.
            if (sourceAngleOrder.SequenceEqual(targetAngleOrder))
            {
                return;
            }

            var reorderedWindows = new List<IViewPortWindowVM>();
            foreach (var angle in sourceAngleOrder)
            {
                // Angles are compared as integers; each matched window is removed from the pool so
                // it is placed only once.
                var window = targetWindows
                    .WhereNotNull()
                    .FirstOrDefault(w => (int)w.VideoSource.CameraAngle == (int)angle);

                if (window != null)
                {
                    reorderedWindows.Add(window);
                    targetWindows.Remove(window);
                }
            }

            reorderedWindows.AddRange(targetWindows);

            // Only reorder the target - don't save to settings (ephemeral matching view-only change)
            if (targetVideoView.ReorderedWindowOrder != null)
            {
                targetVideoView.ReorderedWindowOrder.ReorderedPlaybackWindowVMs = reorderedWindows;
                targetVideoView.ReorderAngles();
            }
        }

        /// <summary>
        /// Applies one camera order to both view ports' reordered window lists, logging a warning
        /// for a view port whose list is missing; empty lists are left unchanged.
        /// </summary>
        private void ApplyCameraOrderToViewPorts(CameraAngleEnum[] cameraOrder)
        {
            if (VideoViewA.ReorderedWindowOrder?.ReorderedPlaybackWindowVMs != null)
            {
                var windowsA = VideoViewA.ReorderedWindowOrder.ReorderedPlaybackWindowVMs.ToList();
                if (windowsA.Count > 0)
                {
                    var reorderedWindowsA = ReorderWindowsByAngle(windowsA, cameraOrder);
                    VideoViewA.ReorderedWindowOrder.ReorderedPlaybackWindowVMs = reorderedWindowsA;
                }
            }
            else
            {
                Log.VM.Warn("ViewPort A - ReorderedPlaybackWindowVMs is null");
            }

            if (VideoViewB.ReorderedWindowOrder?.ReorderedPlaybackWindowVMs != null)
            {
                var windowsB = VideoViewB.ReorderedWindowOrder.ReorderedPlaybackWindowVMs.ToList();
                if (windowsB.Count > 0)
                {
                    var reorderedWindowsB = ReorderWindowsByAngle(windowsB, cameraOrder);
                    VideoViewB.ReorderedWindowOrder.ReorderedPlaybackWindowVMs = reorderedWindowsB;
                }
            }
            else
            {
                Log.VM.Warn("ViewPort B - ReorderedPlaybackWindowVMs is null");
            }
        }

        /// <summary>
        /// Sorts windows by the desired angle order, comparing angles as integers. Windows whose
        /// angle is not listed follow in their original order: desired order X, Y on windows Z, Y,
        /// X gives X, Y, Z. Empty or null input is returned as is.
        /// </summary>
        private static List<IViewPortWindowVM> ReorderWindowsByAngle(List<IViewPortWindowVM> windows, CameraAngleEnum[] desiredOrder)
        {
            if (windows == null || desiredOrder == null || windows.Count == 0)
            {
                return windows;
            }

            var sortedWindows = new List<IViewPortWindowVM>();

            foreach (var angle in desiredOrder)
            {
                var window = windows
                    .WhereNotNull()
                    .FirstOrDefault(w => (int)w.VideoSource.CameraAngle == (int)angle);

                if (window != null)
                {
                    sortedWindows.Add(window);
                }
            }

            // Appends every window not placed by the desired order, so no window is lost.
            foreach (var window in windows)
            {
                if (!sortedWindows.Contains(window))
                {
                    sortedWindows.Add(window);
                }
            }

            return sortedWindows;
        }
    }
}
