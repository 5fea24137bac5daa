/*
 * Builds and keeps the lists of video window view models for one viewport, for playback and for
 * capture, and passes drawing, zoom, play/pause and angle-order actions on to those windows.
 * Playback windows come from a cache of opened video sources keyed by position. Each source
 * becomes a window with its own stack of data-visual view models, is sorted by a camera-angle
 * comparer that can be re-run on demand, and is bound to a read-only collection. Capture windows
 * are built the same way from the capture model's video sources, but only in viewport A. Both
 * source lists also feed calibration initialization, and reordered windows are throttled and saved
 * as angle orderings in GUI settings. OpenTake fills the playback cache, CloseTake empties it, and
 * Dispose tears down the subscriptions and the windows.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Entities.Wrappers;
using TelnoRen.Model.Interfaces.Hardware;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.LessonCapture;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.State;
using TelnoRen.ViewModel.Analysis.DataVisuals;
using TelnoRen.ViewModel.Analysis.DataVisuals.Calibration;
using TelnoRen.ViewModel.Analysis.DataVisuals.ForceVectors;
using TelnoRen.ViewModel.Analysis.DataVisuals.PressureDistribution;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Video.Common;
using MelraLin.Video.Core.Playback;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.ML.MotionCapture;
using MelraLin.WPF.Controls.Drawing;
using MelraLin.WPF.Controls.Extensions;
using MelraLin.WPF.VM;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using Splat;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using DynamicData;
using DynamicData.Binding;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Dynamics;
using MelraLin.Video.ML.Common;
using MelraLin.WPF.VM.Extensions;
using Rectangle = System.Windows.Shapes.Rectangle;
using TelnoRen.Model.Analysis.DataVisuals.Calibration;
using TelnoRen.Model.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Analysis.DataVisuals.PressureDistribution;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.Calibration;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.ForceVectors;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.PressureDistribution;
using TelnoRen.Model.Interfaces.Analysis.PersonWeight;
using TelnoRen.Model.Interfaces.Entities;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Persistence;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.LessonCapture;
using TelnoRen.Utilities;
using MelraLin.Video.Filtering.Core;
using MotionCatalyst.Settings.Program;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.Calibration;
using TelnoRen.ViewModel.Analysis.DataVisuals.FrontalPlaneMomentArm;
using TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Helpers;

namespace TelnoRen.ViewModel.Analysis;

/// <summary>
/// Every pipeline built in the constructor is added to _subscriptions, so the whole view model
/// stops reacting once Dispose runs.
/// </summary>
public sealed class VideoViewVM : ReactiveObject, IVideoViewVM
{
    /// <summary>
    /// Static, so it is shared by all instances. While it is true, ReorderAngles returns at once on
    /// every instance. Only ReorderAngles(suppressEvent: true) sets it, and only for the duration
    /// of that call.
    /// </summary>
    private static bool _globalReorderingInProgress;

    public static bool IsGlobalReorderingInProgress => _globalReorderingInProgress;

    /// <summary>
    /// Backs IsScreenCaptureRecording, which is true while the lesson screen capture state is
    /// Recording.
    /// </summary>
    private readonly ObservableAsPropertyHelper<bool> _isScreenCaptureRecordingProp;
    /// <summary>
    /// Holds every constructor subscription so that Dispose can end them together.
    /// </summary>
    private readonly TelnoRen.Utilities.DisposableGroup _subscriptions =
        new TelnoRen.Utilities.DisposableGroup();
    /// <summary>
    /// The playback window list as it was after the previous change. It is diffed against the new
    /// list to move drawing-controller event handlers from removed windows to added ones. It is
    /// swapped under a lock.
    /// </summary>
    private readonly List<IViewPortWindowVM> _prevPlaybackWindowVMs = new List<IViewPortWindowVM>();
    private readonly TelnoRen.Model.Interfaces.Capture.ICaptureModel _captureModel;
    /// <summary>
    /// Replaced on each LatestActiveCapture value, and null when there is no active capture.
    /// PlayPause reads it in Capture state to reach the replay player.
    /// </summary>
    private TelnoRen.Model.Interfaces.Capture.ITakeGatherModel _activeGatherModel;
    private readonly TelnoRen.Model.Interfaces.ISystemStateModel _systemStateModel;
    private readonly ReadOnlyObservableCollection<IViewPortWindowVM> _captureWindowVMs;
    private readonly TelnoRen.ViewModel.Interfaces.IVideoViewWindowOrderVM _reorderedWindowOrder;
    private readonly TelnoRen.Model.Interfaces.State.IPlaybackModel _playbackModel;
    /// <summary>
    /// The comparer used by the playback Sort step. Pushing a different comparer here would re-sort
    /// the playback windows with it.
    /// </summary>
    private readonly BehaviorSubject<IComparer<IViewPortWindowVM>> _playbackSortController;
    /// <summary>
    /// Each Unit pushed here makes the playback Sort re-run with the current comparer.
    /// ReorderAngles is the only code that pushes to it.
    /// </summary>
    private readonly ReplaySubject<Unit> _playbackSortResorter = new ReplaySubject<Unit>(1);
    /// <summary>
    /// Keyed by Position, so adding a source whose position already exists replaces the old entry
    /// and its window.
    /// </summary>
    private readonly SourceCache<OpenVideoSource, int> _playbackVideoSources;
    /// <summary>
    /// Four draw controls for playback. A window takes the one at Position % 4. OpenTake replaces
    /// this list with a resynced one.
    /// </summary>
    private List<DrawControl> _playbackDrawControls;
    private readonly ReadOnlyObservableCollection<IViewPortWindowVM> _playbackWindowVMs;
    private readonly MotionCatalyst.Settings.ISettingsModel _settingsModel;
    private readonly ViewPort _viewPort;
    private Cursor _cursor;
    private Color _drawingColor;
    private double _drawingThickness;
    private DrawingTool _drawingTool;
    private bool _isDisposed;
    private double _opacity;
    private string _opacityValue;
    private DelegateCommand _playPauseCommand;
    private IViewPortWindowVM _primaryCaptureWindow;
    private IViewPortWindowVM _primaryPlaybackWindow;
    private bool _showCaptureWindows;
    private bool _showPlaybackWindows;
    private bool _userInteractionEnabled;
    private VideoZoomModeEnum _viewPortZoomMode;
    private bool _zoomingEnabled;
    /// <summary>
    /// While true, ViewPortWindowsChanged is not raised and the playback handler rewiring is
    /// skipped. It is only set inside ReorderAngles(suppressEvent: true).
    /// </summary>
    private bool _suppressViewPortWindowsChangedEvent;

    /// <summary>
    /// The setter clamps this to GetMaxAvailableAngles, so it never holds more angles than the
    /// current state allows.
    /// </summary>
    private MotionCatalyst.Settings.Gui.ViewAnglesEnum _angleCount = MotionCatalyst.Settings.Gui.ViewAnglesEnum.Single;

    /// <summary>
    /// All reactive pipelines are wired here. After construction, the window lists change only
    /// through the playback source cache, the capture sources and re-sorting.
    /// </summary>
    public VideoViewVM(
        MotionCatalyst.Settings.ISettingsModel settingsModel,
        TelnoRen.Model.Interfaces.State.IPlaybackModel playbackModel,
        TelnoRen.Model.Interfaces.Capture.ICaptureModel captureModel,
        TelnoRen.Model.Interfaces.Capture.IActiveCaptureModel activeCaptureModel,
        ViewPort viewPort,
        TelnoRen.Model.LessonCapture.LessonScreenCaptureModel lessonScreenCaptureModel,
        TelnoRen.Model.Interfaces.IActiveSensorPlateLayoutModel activeSensorPlateLayoutModel,
        TelnoRen.Model.Interfaces.Analysis.IAnalysisPlaybackModel analysisPlaybackModel,
        ICurrentCaptureParametersModel currentCaptureParametersModel,
        TelnoRen.Model.Interfaces.ILicensedProductModel productModel,
        TelnoRen.Model.Interfaces.Analysis.DataVisuals.ForceVectors.IForceVectorModel
            forceVectorModel,
        TelnoRen.Model.Interfaces.Analysis.DataVisuals.ForceVectors.IForceVectorSettingsModel
            forceVectorSettingsModel,
        ICalibrationModel calibrationModel,
        IMotionCaptureSettingsModel motionCaptureSettingsModel,
        IMotionCaptureToolsMenuModel motionCaptureToolsMenuModel,
        IMotionCaptureViewPortModel motionCaptureViewPortModel,
        IPlaybackSensorPlateLayoutModel playbackSensorPlateLayoutModel,
        IPressureDistributionSettingsModel pressureDistributionSettingsModel,
        IPressureDistributionModel pressureDistributionModel,
        IMotionCaptureCenterOfMassModel motionCaptureCenterOfMassModel,
        IMotionCaptureCoMSettingsModel motionCaptureCoMSettingsModel,
        IMotionCaptureLiveServiceFactory motionCaptureLiveServiceFactory,
        IMotionCapturePlaybackModel motionCapturePlaybackModel,
        IToastVM toastVM,
        IUserWeightModel userWeightModel,
        ISystemStateModel systemStateModel,
        IActiveStudentService activeStudentService,
        IShaderCompiler shaderCompiler,
        TelnoRen.ViewModel.Interfaces.IVideoViewWindowOrderVM reorderedWindowOrder,
        IVideoViewPortsWindowOrderVM videoViewPortsWindowOrderVM,
        IDbRepository repository,
        ISchedulers schedulers,
        ISportActivityModel sportActivityModel, 
        ViewPortWindowCaptureVMFactory viewPortWindowCaptureVMFactory)
    {
        ArgumentNullException.ThrowIfNull(activeSensorPlateLayoutModel);
        ArgumentNullException.ThrowIfNull(analysisPlaybackModel);
        ArgumentNullException.ThrowIfNull(currentCaptureParametersModel);
        ArgumentNullException.ThrowIfNull(productModel);
        ArgumentNullException.ThrowIfNull(forceVectorModel);
        ArgumentNullException.ThrowIfNull(forceVectorSettingsModel);
        ArgumentNullException.ThrowIfNull(calibrationModel);
        ArgumentNullException.ThrowIfNull(motionCaptureCenterOfMassModel);
        ArgumentNullException.ThrowIfNull(motionCaptureSettingsModel);
        ArgumentNullException.ThrowIfNull(motionCaptureToolsMenuModel);
        ArgumentNullException.ThrowIfNull(motionCaptureViewPortModel);
        ArgumentNullException.ThrowIfNull(playbackSensorPlateLayoutModel);
        ArgumentNullException.ThrowIfNull(pressureDistributionSettingsModel);
        ArgumentNullException.ThrowIfNull(pressureDistributionModel);
        ArgumentNullException.ThrowIfNull(motionCaptureLiveServiceFactory);
        ArgumentNullException.ThrowIfNull(motionCapturePlaybackModel);
        ArgumentNullException.ThrowIfNull(toastVM);
        ArgumentNullException.ThrowIfNull(userWeightModel);
        ArgumentNullException.ThrowIfNull(systemStateModel);
        ArgumentNullException.ThrowIfNull(shaderCompiler);
        ArgumentNullException.ThrowIfNull(reorderedWindowOrder);
        ArgumentNullException.ThrowIfNull(videoViewPortsWindowOrderVM);
        ArgumentNullException.ThrowIfNull(repository);
        ArgumentNullException.ThrowIfNull(schedulers);
        ArgumentNullException.ThrowIfNull(sportActivityModel);

        _settingsModel = settingsModel;
        _playbackModel = playbackModel;
        _captureModel = captureModel;
        _viewPort = viewPort;
        _systemStateModel = systemStateModel ?? throw new ArgumentNullException(nameof(systemStateModel));
        _reorderedWindowOrder =
            reorderedWindowOrder ?? throw new ArgumentNullException(nameof(reorderedWindowOrder));

        // Initial drawing thickness until the view sets DrawingThickness.
        _drawingThickness = 2.5;
        
        OpenCameraSettingsCommand = new DelegateCommand(OpenCameraSettings);
        
        // Two separate sets of four draw controls. The capture set is handed out by a running
        // counter in viewport A, and the playback set is picked by source position.
        var drawControlsFactory = new DrawControlsFactory(this, _settingsModel, toastVM);
        var captureDrawControls = drawControlsFactory.Create("Capture", 4);
        _playbackDrawControls = drawControlsFactory.Create("Playback", 4);
        
        // Position is the key, so two sources with the same position cannot coexist in the cache.
        _playbackVideoSources =
            new SourceCache<OpenVideoSource, int>(v => v.Position);

        // Windows are ordered first by their index in the camera-angle order. When that comparer
        // returns 0 (equal indices, or a null window), the video source name decides, and then the
        // identifier.
        _playbackSortController =
            new BehaviorSubject<IComparer<IViewPortWindowVM>>(new VmSortBasedOnAngleComparer(_playbackModel,
                activeStudentService,
                _settingsModel.Gui, _viewPort, videoViewPortsWindowOrderVM)
                .ThenBy(v => v.VideoSource.Name)
                .ThenBy(v => v.VideoSource.Identifier));

        // Keeps only the latest gather model, so play/pause in Capture state always targets the
        // newest active capture.
        activeCaptureModel.LatestActiveCapture
            .SubCatchLog(v =>
            {
                _activeGatherModel = v?.TakeGatherModel;
            })
            .AddTo(_subscriptions);

        // Saves the window order as a per-handedness angle ordering. Throttling means a burst of
        // reorders within 500 ms leads to one save, made with the last list, on the UI dispatcher.
        void SaveAnglesOrder(IObservable<IList<IViewPortWindowVM>> windowsObservable, SystemStateEnum systemState)
        {
            // Null lists (produced when the system state does not match) and empty lists are
            // dropped before the throttle, so they never reset or overwrite a saved ordering.
            windowsObservable
                .Where(windows => windows != null && windows.Count > 0)
                .Throttle(500.ms(), schedulers.Default)
                .ObserveOn(schedulers.UiDispatcher)
                .SubCatchLog(windows =>
                {
                    var angles = windows
                        .Where(w => w != null)
                        .Select(w => w.VideoSource.CameraAngle)
                        .ToArray();

                    // A list that holds only null windows yields no angles, so nothing is saved.
                    if (angles.Length == 0) return;

                    // Handedness defaults to right-handed when there is no active student. It
                    // selects which stored ordering is written.
                    bool isLeftHanded = activeStudentService.ActiveStudent?.IsLeftHanded ?? false;

                    Log.VM.Info(
                        $"Saving video angles order ({systemState}): {string.Join(", ", angles)}, isLeftHanded: {isLeftHanded}");

                    // The same angle array is passed as both arguments. The result is written
                    // through UpdateAndSaveIfNeeded under SpecificAngleOrderings.
                    var ordering = _settingsModel.Gui.GetSpecificOrdering(isLeftHanded, angles, angles);
                    _settingsModel.Gui.UpdateAndSaveIfNeeded(g => g.SpecificAngleOrderings, ordering);
                })
                .AddTo(_subscriptions);
        }

        // CombineLatest maps the playback window list to null whenever the state is not Playback.
        // A reorder seen in another state therefore never reaches the save and is not stored as a
        // playback ordering.
        SaveAnglesOrder(
            reorderedWindowOrder.WhenAnyValue(x => x.ReorderedPlaybackWindowVMs)
                .CombineLatest(systemStateModel.SystemStateObservable,
                    (windows, state) => state == SystemStateEnum.Playback ? windows : null),
            SystemStateEnum.Playback);

        // Same mapping for capture: the capture window list passes only while the system state is
        // Capture.
        SaveAnglesOrder(
            reorderedWindowOrder.WhenAnyValue(x => x.ReorderedCaptureWindowVMs)
                .CombineLatest(systemStateModel.SystemStateObservable,
                    (windows, state) => state == SystemStateEnum.Capture ? windows : null),
            SystemStateEnum.Capture);

        // Playback Windows
        _playbackVideoSources.Connect()
            .ObserveOn(schedulers.UiDispatcher)
            .Transform(source =>
            {
                // This one identifier ties every data visual of the window to its source,
                // viewport, camera angle, Playback state and rotation. The calibration entries
                // built further down use the same fields.
                var identifier =
                    new DataVisualViewIdentifier
                    {
                        VideoSourceIdentifier = source.VideoSource.Identifier,
                        ViewPort = _viewPort,
                        CameraAngle = source.VideoSource.CameraAngle,
                        State = SystemStateEnum.Playback,
                        VideoRotation = source.VideoSource.SettingsCommon.Rotate
                    };

                // A single calibration view model per window, shared by the force vector,
                // decomposition, pressure distribution and moment-arm view models created below.
                var calibrationViewPortVM =
                    new CalibrationViewPortVM(activeSensorPlateLayoutModel, calibrationModel, identifier,
                        playbackSensorPlateLayoutModel, schedulers);

                var forceVectorsPlaybackVM =
                    new VideoForceVectorPlaybackVM(forceVectorModel, forceVectorSettingsModel,
                        calibrationModel, calibrationViewPortVM, schedulers,
                        identifier, sportActivityModel.Sport);

                // The joint trajectory model reads from the analysis playback model and the motion
                // capture playback model for this window's identifier.
                IMotionCaptureJointTrajectoryBaseModel
                    motionCaptureJointTrajectoryModel = new MotionCaptureJointTrajectoryPlaybackModel(analysisPlaybackModel, motionCapturePlaybackModel, identifier);

                // Playback COM/MotionCapture per view
                var motionCaptureViewPortPlaybackVM =
                    new MotionCaptureViewPortPlaybackVM(motionCaptureCenterOfMassModel,
                        motionCaptureCoMSettingsModel,
                        motionCaptureJointTrajectoryModel, motionCapturePlaybackModel, motionCaptureSettingsModel,
                        motionCaptureToolsMenuModel, motionCaptureViewPortModel,
                        _settingsModel, schedulers, identifier, source.VideoSource);

                // Takes the motion capture view model, so it must be created after it. The
                // pressure distribution and moment-arm view models below depend on it in the same
                // way.
                var forceVectorDecompositionPlaybackVM =
                    new ForceVectorDecompositionPlaybackVM(forceVectorSettingsModel, forceVectorModel,
                        calibrationViewPortVM, identifier,
                        schedulers, sportActivityModel.Sport, motionCaptureViewPortPlaybackVM);

                var videoPressureDistributionPlaybackVM =
                    new VideoPressureDistributionPlaybackVM(
                        calibrationViewPortVM,
                        systemStateModel,
                        schedulers,
                        identifier,
                        pressureDistributionSettingsModel,
                        pressureDistributionModel,
                        playbackModel,
                        sportActivityModel.Sport,
                        motionCaptureViewPortPlaybackVM);

                var dataVisualsDebugSettingsVM =
                    new DataVisualsDebugSettingsVM(_settingsModel.Debug, schedulers);

                // Viewport A reads UnifiedForceDataA. Every other viewport reads
                // UnifiedForceDataB.
                var frontalPlaneMomentArmVM =
                    new FrontalPlaneMomentArmVM((viewPort == ViewPort.A
                            ? forceVectorModel.UnifiedForceDataA
                            : forceVectorModel.UnifiedForceDataB),
                        forceVectorSettingsModel, schedulers, calibrationViewPortVM, identifier,
                        motionCaptureViewPortPlaybackVM);
                
                // Collects all per-window data visuals into one object that the window view model
                // owns.
                var dataVisualsViewPortVM = new DataVisualsViewPortVM(calibrationViewPortVM,
                    forceVectorsPlaybackVM,
                    forceVectorDecompositionPlaybackVM,
                    forceVectorSettingsModel,
                    videoPressureDistributionPlaybackVM,
                    pressureDistributionSettingsModel,
                    motionCaptureViewPortPlaybackVM,
                    dataVisualsDebugSettingsVM,
                    frontalPlaneMomentArmVM,
                    schedulers,
                    identifier);

                // The draw control wraps by position. For example, position 5 uses control 1, so
                // positions 1 and 5 would share one. Each window gets a new VideoFrameDistributor.
                var windowVM = new ViewPortWindowPlaybackVM(this, dataVisualsViewPortVM, source.VideoSource,
                    source.Position, _settingsModel.General, _playbackModel,
                    _playbackDrawControls[source.Position % 4],
                    _viewPort, shaderCompiler, repository,
                    new VideoFrameDistributor()
                    );

                // Cast to the interface so that the sort comparer, the bound collection and the
                // rewiring diff all work with IViewPortWindowVM.
                return windowVM as IViewPortWindowVM;
            }, true)
            .AutoRefresh(v => v.VideoSource.CameraAngle)
            .Sort(_playbackSortController, _playbackSortResorter)
            .Do(sortedChangeSet =>
            {
                // This Do runs before ObserveOn and Bind, so ViewPortWindowsChanged is raised
                // before PlaybackWindowVMs shows the change.
                if (!_suppressViewPortWindowsChangedEvent)
                {	
                    ViewPortWindowsChanged?.Invoke(_viewPort);
                }
            })
            .ObserveOn(schedulers.UiDispatcher)
            .Bind(out _playbackWindowVMs)
            .DisposeMany()
            .SubCatchLog(changeSet =>
            {
                // Capture the current state before updating
                var newVms = _playbackWindowVMs.ToList();
                // The previous snapshot is read and replaced in one locked step, so the diff
                // always compares a consistent old list with the list just bound.
                List<IViewPortWindowVM> oldVmsCopy;

                lock (_prevPlaybackWindowVMs)
                {
                    oldVmsCopy = _prevPlaybackWindowVMs.ToList();
                    _prevPlaybackWindowVMs.Clear();
                    _prevPlaybackWindowVMs.AddRange(newVms);
                }

                // Only fire event if not suppressed
                if (!_suppressViewPortWindowsChangedEvent)
                {
                    // Moves UndoEntryAdded and ToolChangedEvent handlers from windows that left to
                    // windows that arrived.
                    OnViewPortWindowsChanged(oldVmsCopy, newVms);
                }
            })
            .AddTo(_subscriptions);

        // A second connection to the same cache. It rebuilds the full calibration list for
        // playback on every change. There is no ObserveOn here, so it runs on the thread that
        // edits the cache.
        _playbackVideoSources
            .Connect()
            .Transform(source => new ViewCalibrationProgress
            {
                Identifier = new DataVisualViewIdentifier()
                {
                    VideoSourceIdentifier = source.VideoSource.Identifier,
                    ViewPort = _viewPort,
                    State = SystemStateEnum.Playback,
                    CameraAngle = source.VideoSource.CameraAngle,
                    VideoRotation = source.VideoSource.SettingsCommon.Rotate
                },
                SortIndex = source.Position % 4
            })
            .ToCollection()
            .Subscribe(calibration =>
            {
                // Initialize receives the whole current collection each time, including an empty
                // one after CloseTake.
                calibrationModel.Initialize(_viewPort, SystemStateEnum.Playback, calibration);
            })
            .AddTo(_subscriptions);

        // Only viewport A builds capture windows and capture calibration.
        if (_viewPort == ViewPort.A)
        {
            // Counter that hands out capture draw controls in creation order. It rises with each
            // window created and is stepped back when a window reports a position change. It is
            // never reset on removal, so it can exceed 3; the draw control is picked modulo 4.
            var viewPortIndex = 0;
            // Narrows the capture sources to video sources and casts them. The capture comparer
            // and both pipelines below read from this one list.
            var captureModelSourceVideoDevices = captureModel.CaptureSources
                .Connect()
                .Filter(v => v is ICaptureModelSourceVideo)
                .Transform(v => (ICaptureModelSourceVideo)v).AsObservableList();
                
            // Capture windows are sorted by their index in the saved angle order, then by source
            // name, then by identifier.
            var captureWindowCompare = new DeviceModelDeviceAngleComparer(_settingsModel.Gui, activeStudentService,
                        captureModelSourceVideoDevices)
                    .ThenBy(v => v.VideoDevice.VideoSource.Name)
                    .ThenBy(v => v.VideoDevice.VideoSource.Identifier);

            // Capture Windows
            captureModelSourceVideoDevices
                .Connect()
                .AutoRefresh(v => v.VideoDevice.VideoSource.CameraAngle)
                .Filter(v => v.VideoDevice.VideoSource.IsEnabled)
                .Sort(captureWindowCompare)
                .ObserveOn(schedulers.UiDispatcher)
                .Transform(captureModelSourceVideo =>
                    {
                        // The undo callback forwards to whatever UndoActionAdded handlers exist
                        // when an entry is added. The position callback steps the draw-control
                        // counter back.
                        var windowVM = viewPortWindowCaptureVMFactory.Create(
                            this, 
                            captureModelSourceVideo, 
                            viewPort, 
                            captureDrawControls[viewPortIndex % 4], 
                            (o, n, a) => UndoActionAdded?.Invoke(o, n, a),
                            ViewPortWindowPositionChanged
                            );
                        // The increment comes after Create, so the first window uses draw control
                        // 0 and the second uses 1. Because Transform runs with its refresh flag,
                        // an angle change that arrives as a refresh builds a new window and also
                        // advances the counter.
                        viewPortIndex++;
                        return windowVM;
                    },
                    true)
                .Do(changeSet =>
                {
                    // Raised on every capture window change set unless suppression is active,
                    // before the UI-dispatched rebinding is applied.
                    if (!_suppressViewPortWindowsChangedEvent)
                    {	
                        ViewPortWindowsChanged?.Invoke(_viewPort);
                    }
                })
                .Bind(out _captureWindowVMs)
                .DisposeMany()
                .SubCatchLog()
                .AddTo(_subscriptions);

            // The counter has a floor of zero. For example, a value of 2 becomes 1, and 0 stays 0.
            void ViewPortWindowPositionChanged()
            {
                if (viewPortIndex > 0)
                {
                    viewPortIndex--;
                }
            }

            // Capture HMD
            var calibrationIndex = -1;
            // Unlike the capture windows, this list is not filtered by IsEnabled, so disabled
            // video sources also get calibration entries.
            captureModelSourceVideoDevices
                .Connect()
                .AutoRefresh(v => v.VideoDevice.VideoSource.CameraAngle)
                .Transform(source =>
                {
                    // Starting at -1 gives the first source index 0. The counter only rises, also
                    // on angle-change refreshes. For example, three sources get 0, 1 and 2, and an
                    // angle change on one of them then gives it 3.
                    calibrationIndex++;

                    return new ViewCalibrationProgress
                    {
                        Identifier = new DataVisualViewIdentifier()
                        {
                            VideoSourceIdentifier = source.VideoDevice.VideoSource.Identifier,
                            ViewPort = _viewPort,
                            State = SystemStateEnum.Capture,
                            CameraAngle = source.VideoDevice.VideoSource.CameraAngle,
                            VideoRotation = source.VideoDevice.VideoSource.SettingsCommon.Rotate
                        },
                        SortIndex = calibrationIndex
                    };
                }, true)
                .ToCollection()
                .Subscribe((calibration) => calibrationModel.Initialize(_viewPort, SystemStateEnum.Capture, calibration))
                .AddTo(_subscriptions);
        }
        else
        {
            // Viewport B gets a fixed empty capture list, so every loop over CaptureWindowVMs does
            // nothing there.
            _captureWindowVMs = new ReadOnlyObservableCollection<IViewPortWindowVM>(new ObservableCollection<IViewPortWindowVM>());
        }

        // Goes through the setter, which also writes the value back to settings and applies it to
        // the windows.
        ViewPortZoomMode = _settingsModel.Gui.VideoZoomMode;

        // If the state stream fails, the error is logged and the stream ends, so the property
        // keeps its last value.
        _isScreenCaptureRecordingProp = lessonScreenCaptureModel.State
            .Select(v => v == LessonCaptureStateEnum.Recording)
            .Catch((Exception e) =>
            {
                Log.VM.Error(e,
                    "Error when determining the value for the IsScreenCaptureRecording property");
                return Observable.Empty<bool>();
            })
            .ToProperty(this, vm => vm.IsScreenCaptureRecording);
    }

    public ICommand OpenCameraSettingsCommand { get; }

    public TelnoRen.ViewModel.Interfaces.IVideoViewWindowOrderVM ReorderedWindowOrder =>
        _reorderedWindowOrder;      

    // Should happen when windows are moved etc. Will happen for loads and playbacks
    public event Action<ViewPort> ViewPortWindowsChanged;

    /// <summary>
    /// Forwarded from each playback window's drawing controller by OnViewPortWindowsChanged, and
    /// from capture windows through the factory callback.
    /// </summary>
    public event UndoEntryAddedEventHandler UndoActionAdded;

    /// <summary>
    /// Attached to each added playback window's ToolChangedEvent by OnViewPortWindowsChanged.
    /// </summary>
    public event DrawingController.ToolChanged OnToolChanged;

    /// <summary>
    /// Safe to call twice. The flag is set in finally, so even a failure part-way through marks the
    /// instance as disposed.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
            return;

        try
        {
            // Subscriptions are ended first so that no pipeline reacts while the subjects, windows
            // and cache are torn down.
            _subscriptions.Dispose();
            _playbackSortResorter.Dispose();
            _playbackSortController.Dispose();
            
            // Cache the VM lists before disposal to avoid enumerating disposed ReadOnlyObservableCollection
            var playbackVms = _playbackWindowVMs.ToList();
            var captureVms = _captureWindowVMs.ToList();
            
            // Null entries are skipped. In viewport B the capture list is empty.
            foreach (var vm in playbackVms)
                vm?.Dispose();
            foreach (var vm in captureVms)
                vm?.Dispose();
            _isScreenCaptureRecordingProp.Dispose();
            _playbackVideoSources.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Plain auto-properties that raise no change notification, unlike the ShowPlaybackWindows and
    /// ShowCaptureWindows properties below.
    /// </summary>
    public bool PlaybackWindowsVisible { get; set; }

    public bool CaptureWindowsVisible { get; set; }

    public double Opacity
    {
        get => _opacity;
        set => this.RaiseAndSetIfChanged(ref _opacity, value);
    }

    public string OpacityValue
    {
        get => _opacityValue;
        set => this.RaiseAndSetIfChanged(ref _opacityValue, value);
    }

    /// <summary>
    /// Pushes the new value to every window that exists at that moment. Windows created later are
    /// not updated here.
    /// </summary>
    public bool ZoomingEnabled
    {
        get => _zoomingEnabled;
        set
        {
            if (_zoomingEnabled == value)
                return;

            this.RaiseAndSetIfChanged(ref _zoomingEnabled, value);

            foreach (var vm in PlaybackWindowVMs)
            {
                vm.Zoom.ZoomingEnabled = value;
            }

            foreach (var vm in CaptureWindowVMs)
            {
                vm.Zoom.ZoomingEnabled = value;
            }
        }
    }

    public Cursor Cursor
    {
        get => _cursor;
        set
        {
            if (_cursor == value)
                return;

            this.RaiseAndSetIfChanged(ref _cursor, value);
        }
    }

    /// <summary>
    /// The command is created on first access and then reused.
    /// </summary>
    public ICommand PlayPauseCommand =>
        _playPauseCommand ?? (_playPauseCommand = new DelegateCommand(PlayPause));

    public bool IsScreenCaptureRecording => _isScreenCaptureRecordingProp.Value;

    public ReadOnlyObservableCollection<IViewPortWindowVM> PlaybackWindowVMs => _playbackWindowVMs;

    public IViewPortWindowVM PrimaryCaptureWindow
    {
        get => _primaryCaptureWindow;
        set => this.RaiseAndSetIfChanged(ref _primaryCaptureWindow, value);
    }

    public IViewPortWindowVM PrimaryPlaybackWindow
    {
        get => _primaryPlaybackWindow;
        set => this.RaiseAndSetIfChanged(ref _primaryPlaybackWindow, value);
    }

    public ReadOnlyObservableCollection<IViewPortWindowVM> CaptureWindowVMs => _captureWindowVMs;

    /// <summary>
    /// For example, in playback with a single-view mode and a take in viewport A that has 2 videos,
    /// a requested value above the one cast from 2 is lowered to it.
    /// </summary>
    public MotionCatalyst.Settings.Gui.ViewAnglesEnum AngleCount
    {
        get => _angleCount;
        set
        {
            if (value > GetMaxAvailableAngles())
            {
                value = GetMaxAvailableAngles();
            }

            this.RaiseAndSetIfChanged(ref _angleCount, value);
        }
    }

    /// <summary>
    /// The order is notify, then persist to GUI settings, then apply to the windows of the current
    /// state.
    /// </summary>
    public VideoZoomModeEnum ViewPortZoomMode
    {
        get => _viewPortZoomMode;
        set
        {
            this.RaiseAndSetIfChanged(ref _viewPortZoomMode, value);

            _settingsModel.Gui.UpdateAndSaveIfNeeded(
                g => g.VideoZoomMode, value);

            UpdateViewportZoomMode(value);
        }
    }

    public bool ShowCaptureWindows
    {
        get => _showCaptureWindows;
        set => this.RaiseAndSetIfChanged(ref _showCaptureWindows, value);
    }

    public bool ShowPlaybackWindows
    {
        get => _showPlaybackWindows;
        set => this.RaiseAndSetIfChanged(ref _showPlaybackWindows, value);
    }

    public DrawingTool DrawingTool
    {
        get => _drawingTool;
        set => this.RaiseAndSetIfChanged(ref _drawingTool, value);
    }

    public double DrawingThickness
    {
        get => _drawingThickness;
        set => this.RaiseAndSetIfChanged(ref _drawingThickness, value);
    }

    public Color DrawingColor
    {
        get => _drawingColor;
        set => this.RaiseAndSetIfChanged(ref _drawingColor, value);
    }

    /// <summary>
    /// Emptying the cache removes every playback window. DisposeMany disposes them, and calibration
    /// receives an empty playback list.
    /// </summary>
    public void CloseTake()
    {
        _playbackVideoSources.Clear();
    }

    public bool UserInteractionEnabled
    {
        get => _userInteractionEnabled;
        set => this.RaiseAndSetIfChanged(ref _userInteractionEnabled, value);
    }

    /// <summary>
    /// Clears drawings only in the current state's windows. Playdrills returns null and does
    /// nothing; an unhandled state makes GetViewPortVms throw.
    /// </summary>
    public void ClearDrawings()
    {
        var systemState = _systemStateModel.SystemState;
        var vms = GetViewPortVms(systemState);

        if (vms == null)
            return;

        foreach (var vm in vms)
        {
            vm.DrawingController.ClearAll();
        }
    }

    /// <summary>
    /// The draw controls are resynced by comparing the sources still in the cache with the new
    /// ones, so this must happen before Clear.
    /// </summary>
    public void OpenTake()
    {
        var vss = _playbackModel.GetVideoSources(_viewPort);

        _playbackDrawControls = DrawControlsFactory.ReSyncByCameraAngles(
            _playbackDrawControls,
            _playbackVideoSources.Items.Select(s => s.VideoSource).ToList(),
            vss.Select(s => s.Value).ToList());

        // Clearing first and then adding means every playback window is rebuilt, even for sources
        // at unchanged positions.
        _playbackVideoSources.Clear();

        _playbackVideoSources.Edit(l =>
        {
            foreach (var source in vss.Select(v => new OpenVideoSource(v.Key, v.Value)))
            {
                l.AddOrUpdate(source);
            }
        });
    }

    /// <summary>
    /// Returns early while any instance runs a suppressed reorder. Otherwise it re-sorts with the
    /// change event raised as usual.
    /// </summary>
    public void ReorderAngles()
    {
        if (_globalReorderingInProgress)
            return;

        ReorderAngles(suppressEvent: false);
    }

    /// <summary>
    /// The push to the resorter runs the Sort and the following Do synchronously, so the
    /// suppression covers those steps. Both flags are cleared in finally, even if sorting throws.
    /// </summary>
    public void ReorderAngles(bool suppressEvent)
    {
        if (_globalReorderingInProgress)
            return;

        if (suppressEvent)
        {
            _suppressViewPortWindowsChangedEvent = true;
            _globalReorderingInProgress = true;
        }

        try
        {
            _playbackSortResorter.OnNext(Unit.Default);
        }
        finally
        {
            if (suppressEvent)
            {
                _suppressViewPortWindowsChangedEvent = false;
                _globalReorderingInProgress = false;
            }
        }
    }

    /// <summary>
    /// Except uses default equality. Note that += attaches the delegate the event holds at that
    /// moment, so handlers added to UndoActionAdded or OnToolChanged later are not attached to
    /// existing windows. A null event value attaches nothing.
    /// </summary>
    private void OnViewPortWindowsChanged(List<IViewPortWindowVM> oldVms, List<IViewPortWindowVM> newVms)
    {
        var removed = oldVms.Except(newVms).ToList();
        var added = newVms.Except(oldVms).ToList();

        foreach (var vm in removed)
        {
            vm.DrawingController.UndoEntryAdded -= UndoActionAdded;
            vm.DrawingController.ToolChangedEvent -= OnToolChanged;
        }

        foreach (var vm in added)
        {
            vm.DrawingController.UndoEntryAdded += UndoActionAdded;
            vm.DrawingController.ToolChangedEvent += OnToolChanged;
        }
    }

    /// <summary>
    /// In Playback the playback model toggles. In Capture the active gather's replay player
    /// toggles, if there is one. In any other state, or with no replay player, nothing happens.
    /// </summary>
    private void PlayPause()
    {
        IPlaybackService playbackService = null;
        
        switch (_systemStateModel.SystemState)
        {
            case SystemStateEnum.Playback:
                playbackService = _playbackModel;
                break;
            case SystemStateEnum.Capture:
                if (_activeGatherModel?.ReplayPlayer != null)
                {
                    playbackService = _activeGatherModel.ReplayPlayer.PlaybackService;
                }
                break;
        }
        
        if (playbackService != null)
        {
            playbackService.StartOrPause();
        }
    }

    /// <summary>
    /// For capture in viewport A, the count of video sources, disabled ones included, is cast
    /// directly to the enum. Viewport B, Playdrills and every other case allow a single angle.
    /// </summary>
    private MotionCatalyst.Settings.Gui.ViewAnglesEnum GetMaxAvailableAngles()
    {
        switch (_systemStateModel.SystemState)
        {
            case SystemStateEnum.Playback:
                return GetMaxAvailableAnglesForPlayback();
            case SystemStateEnum.Capture:
                switch (_viewPort)
                {
                    case ViewPort.A:
                        var viewPortCount = _captureModel.CaptureSources.Items.Count(v => v is ICaptureModelSourceVideo);
                        return (MotionCatalyst.Settings.Gui.ViewAnglesEnum)viewPortCount;
                    case ViewPort.B:
                        return MotionCatalyst.Settings.Gui.ViewAnglesEnum.Single;
                    default:
                        return MotionCatalyst.Settings.Gui.ViewAnglesEnum.Single;
                }
            case SystemStateEnum.Playdrills:
                return MotionCatalyst.Settings.Gui.ViewAnglesEnum.Single;
            default:
                return MotionCatalyst.Settings.Gui.ViewAnglesEnum.Single;
        }
    }

    /// <summary>
    /// In Dual mode this takes the larger video count of the two takes, capped at 4. For example, A
    /// with 3 and B with 2 gives 3, and A with 6 gives 4. Otherwise it uses this viewport's take
    /// count with no cap, and falls back to a single angle when there is no take.
    /// </summary>
    private MotionCatalyst.Settings.Gui.ViewAnglesEnum GetMaxAvailableAnglesForPlayback()
    {
        ITakeWithData take = _playbackModel.ActivePlaybackTakeA.Value.Take;
        ITakeWithData oppositeTake = _playbackModel.ActivePlaybackTakeB.Value.Take;

        if (_settingsModel.Gui.ViewModePlayback == MotionCatalyst.Settings.Gui.ViewMode.Dual)
        {
            // show the maximum number of videos here, and not the minimum since the UI code will handle other cases
            var maxAngleCountForTakesAandB = 0;
            if (take != null)
                maxAngleCountForTakesAandB = take.Entity.Data.Video.Count;
            if (oppositeTake != null)
                maxAngleCountForTakesAandB = Math.Max(maxAngleCountForTakesAandB, oppositeTake.Entity.Data.Video.Count);

            return (MotionCatalyst.Settings.Gui.ViewAnglesEnum)Math.Min(maxAngleCountForTakesAandB, 4);
        }

        switch (_viewPort)
        {
            case ViewPort.A:
                return take != null
                    ? (MotionCatalyst.Settings.Gui.ViewAnglesEnum)take.Entity.Data.Video.Count
                    : MotionCatalyst.Settings.Gui.ViewAnglesEnum.Single;
            case ViewPort.B:
                return oppositeTake != null
                    ? (MotionCatalyst.Settings.Gui.ViewAnglesEnum)oppositeTake.Entity.Data.Video.Count
                    : MotionCatalyst.Settings.Gui.ViewAnglesEnum.Single;
        }

        return MotionCatalyst.Settings.Gui.ViewAnglesEnum.Single;
    }

    /// <summary>
    /// Called when a window reports a position change. It raises ViewPortWindowsChanged unless
    /// suppressed, then re-applies the current zoom mode to the windows.
    /// </summary>
    internal void HandleViewPortWindowPositionChanged()
    {
        if (!_suppressViewPortWindowsChangedEvent)
        {
            ViewPortWindowsChanged?.Invoke(_viewPort);
        }

        UpdateViewportZoomMode(ViewPortZoomMode);
    }

    /// <summary>
    /// In playback Dual or RowWise modes every playback window gets the mode. Other playback modes
    /// update only windows in viewport A. In Capture every capture window is updated, and other
    /// states change nothing.
    /// </summary>
    private void UpdateViewportZoomMode(VideoZoomModeEnum videoZoomModeEnum)
    {
        if (_systemStateModel.SystemState == SystemStateEnum.Playback)
        {
            if (_settingsModel.Gui.ViewModePlayback == MotionCatalyst.Settings.Gui.ViewMode.Dual ||
                _settingsModel.Gui.ViewModePlayback == MotionCatalyst.Settings.Gui.ViewMode.RowWise)
            {
                foreach (var vm in PlaybackWindowVMs)
                {
                    vm.Zoom.ViewPortZoomMode = videoZoomModeEnum;
                }
            }
            else
            {
                foreach (var vm in PlaybackWindowVMs.Where(v => v.ViewPort == ViewPort.A))
                {
                    vm.Zoom.ViewPortZoomMode = videoZoomModeEnum;
                }
            }
        }

        if (_systemStateModel.SystemState == SystemStateEnum.Capture)
        {
            foreach (var vm in CaptureWindowVMs)
            {
                vm.Zoom.ViewPortZoomMode = videoZoomModeEnum;
            }
        }
    }

    /// <summary>
    /// Maps the system state to its window list. Playdrills has none, and an unknown state throws.
    /// </summary>
    private ReadOnlyObservableCollection<IViewPortWindowVM>
        GetViewPortVms(SystemStateEnum systemState)
    {
        switch (systemState)
        {
            case SystemStateEnum.Capture:
                return _captureWindowVMs;
            case SystemStateEnum.Playback:
                return _playbackWindowVMs;
            case SystemStateEnum.Playdrills:
                return null;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Sends the request through the MVVM Light default messenger, so any registered recipient can
    /// open the camera settings.
    /// </summary>
    private static void OpenCameraSettings()
    {
        Messenger.Default.Send(new OpenSettingsMenuMessage(SettingsCategory.Cameras));
    }

    // Comparers
    private sealed class DeviceModelDeviceAngleComparer : IComparer<ICaptureModelSourceVideo>
    {
        private readonly MotionCatalyst.Settings.Program.GuiSettings _guiSettings;
        private readonly IObservableList<ICaptureModelSourceVideo> _videoDevices;
        private readonly IActiveStudentService _activeStudentService;

        public DeviceModelDeviceAngleComparer(MotionCatalyst.Settings.Program.GuiSettings guiSettings,
            IActiveStudentService activeStudentService,
            IObservableList<ICaptureModelSourceVideo> videoDevices)
        {
            _guiSettings = guiSettings ?? throw new ArgumentNullException(nameof(guiSettings));
            _activeStudentService =
                activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
            _videoDevices = videoDevices ?? throw new ArgumentNullException(nameof(videoDevices));
        }

        /// <summary>
        /// Each comparison rebuilds the angle order from the current video device list and compares
        /// the two devices' positions in it. A device that is not found gets index -1 and sorts
        /// ahead of all found ones.
        /// </summary>
        public int Compare(ICaptureModelSourceVideo a, ICaptureModelSourceVideo b)
        {
            bool isStudentLeftHanded = _activeStudentService.ActiveStudent?.IsLeftHanded ?? false;
            var cameraAngles = _videoDevices.Items.Select(v => v.VideoDevice.VideoSource.CameraAngle).ToArray();

            CameraAngleEnum[] cameraAnglesOrder = _guiSettings.GetSpecificOrdering(
                isStudentLeftHanded,
                cameraAngles);

            var orderedObjects = CameraAngleSorter.SortObjectsByAngleOrder(_videoDevices.Items,
                v => v.VideoDevice.VideoSource.CameraAngle,
                cameraAnglesOrder);

            var aIndex = orderedObjects.IndexOf(a);
            var bIndex = orderedObjects.IndexOf(b);
            return Comparer<int>.Default.Compare(aIndex, bIndex);
        }
    }

    private sealed class VmSortBasedOnAngleComparer : IComparer<IViewPortWindowVM>
    {
        private readonly MotionCatalyst.Settings.Program.GuiSettings _guiSettings;
        private readonly IPlaybackModel _playbackModel;
        private readonly ViewPort _viewPort;
        private readonly IVideoViewPortsWindowOrderVM _videoViewPortsWindowOrderVM;
        private readonly IActiveStudentService _activeStudentService;

        public VmSortBasedOnAngleComparer(IPlaybackModel playbackModel,
            IActiveStudentService activeStudentService, MotionCatalyst.Settings.Program.GuiSettings guiSettings,
            ViewPort viewPort, IVideoViewPortsWindowOrderVM videoViewPortsWindowOrderVM)
        {
            _playbackModel = playbackModel ?? throw new ArgumentNullException(nameof(playbackModel));
            _activeStudentService =
                activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
            _guiSettings = guiSettings ?? throw new ArgumentNullException(nameof(guiSettings));
            _viewPort = viewPort;
            _videoViewPortsWindowOrderVM = videoViewPortsWindowOrderVM ??
                                           throw new ArgumentNullException(nameof(videoViewPortsWindowOrderVM));
        }

        /// <summary>
        /// Each comparison rebuilds the order from this viewport's playback sources. A non-empty
        /// order from the windows-order view model overrides the saved per-handedness ordering.
        /// Windows are placed by their video source's index in that order, and an unfound source
        /// gets -1 and sorts first.
        /// </summary>
        public int Compare(IViewPortWindowVM a, IViewPortWindowVM b)
        {
            // A null window compares as equal, which leaves the decision to the name and
            // identifier tie-breakers.
            if (a == null || b == null)
            {
                return 0;
            }

            var cameraSources = _playbackModel.GetVideoSources(_viewPort)
                .Select(v => v.Value)
                .ToArray();

            bool isStudentLeftHanded = _activeStudentService.ActiveStudent?.IsLeftHanded ?? false;
            var cameraAngles = cameraSources.Select(v => v.CameraAngle).ToArray();


            var overrideObsOrder = _videoViewPortsWindowOrderVM.GetPlaybackVideoAnglesOrder(_viewPort)?.ToArray();
            var finalOrder = overrideObsOrder != null && overrideObsOrder.Length > 0
                ? overrideObsOrder
                : _guiSettings.GetSpecificOrdering(isStudentLeftHanded, cameraAngles);

            var orderedObjects = CameraAngleSorter.SortObjectsByAngleOrder(cameraSources, v => v.CameraAngle, finalOrder);
            var aIndex = orderedObjects.IndexOf(a.VideoSource);
            var bIndex = orderedObjects.IndexOf(b.VideoSource);
            return Comparer<int>.Default.Compare(aIndex, bIndex);
        }
    }
}
