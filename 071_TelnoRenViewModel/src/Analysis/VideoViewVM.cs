/*
 * Builds and maintains the video windows shown in one viewport, both for a playback take and, on
 * viewport A only, for live capture. Playback sources go into a keyed cache that OpenTake fills
 * and CloseTake empties. A DynamicData pipeline turns each source into a window view model with
 * its calibration, force, pressure and motion-capture visuals, sorts the windows by a camera-angle
 * ranking and binds them to PlaybackWindowVMs. A second pipeline builds capture windows from the
 * capture model's video sources in the same way. Separate subscriptions pass each source list to
 * the calibration model and save any user reordering of windows to the GUI settings. Drawing, zoom
 * and angle-count settings are applied across the windows, ReorderAngles forces a re-sort, and
 * Dispose tears everything down.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using DynamicData;
using DynamicData.Binding;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.Collect.Core;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.Drawing;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Protocol;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Video.Common;
using MelraLin.Video.Core.Playback;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.ML.MotionCapture;
using MelraLin.WpfFramework.Controls.Drawing;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Gui;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Model.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Analysis.DataVisuals.PressureDistribution;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.Calibration;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.ForceVectors;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.PressureDistribution;
using TelnoRen.Model.Interfaces.Analysis.PersonWeight;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Hardware;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.LessonCapture;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Analysis.DataVisuals;
using TelnoRen.ViewModel.Analysis.DataVisuals.Calibration;
using TelnoRen.ViewModel.Analysis.DataVisuals.ForceVectors;
using TelnoRen.ViewModel.Analysis.DataVisuals.FrontalPlaneMomentArm;
using TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Analysis.DataVisuals.PressureDistribution;
using TelnoRen.ViewModel.Helpers;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Platform;
using TelnoRen.ViewModel.Interfaces.Windows;
using wf = MelraLin.WpfFramework.Controls.Drawing;
using ViewPort = MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort;
using Color = System.Windows.Media.Color;
using SystemStateEnum = TelnoRen.Model.Interfaces.SystemStateEnum;
using DrawingTool = MelraLin.MotionCatalyst.DomainModel.Analysis.Drawing.DrawingTool;
using ToolChangedEventHandler = MelraLin.MotionCatalyst.DomainModel.Analysis.Drawing.ToolChangedEventHandler;
using ViewAnglesEnum = TelnoRen.ViewModel.Interfaces.ViewAnglesEnum;

namespace TelnoRen.ViewModel.Analysis
{
    public sealed class VideoViewVM : ReactiveObject, IVideoViewVM, IDisposable
    {
        /// <summary>
        /// Wires up every pipeline of the view model; each subscription is added to _subscriptions
        /// and lives until Dispose. The capture pipelines are built only for ViewPort.A, while any
        /// other viewport gets an empty capture window collection.
        /// </summary>
        public VideoViewVM(
            ISettingsModel settingsModel,
            IPlaybackModel playbackModel,
            ICaptureModel captureModel,
            IActiveCaptureModel activeCaptureModel,
            ViewPort viewPort,
            ILessonScreenCaptureModel lessonScreenCaptureModel,
            IActiveSensorPlateLayoutModel activeSensorPlateLayoutModel,
            IAnalysisPlaybackModel analysisPlaybackModel,
            ICurrentCaptureParametersModel currentCaptureParametersModel,
            ILicensedProductModel productModel,
            IForceVectorModel forceVectorModel,
            IForceVectorSettingsModel forceVectorSettingsModel,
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
            IVideoViewWindowOrderVM reorderedWindowOrder,
            IVideoViewPortsWindowOrderVM videoViewPortsWindowOrderVM,
            IUnitOfWork unitOfWork,
            ISchedulers schedulers,
            ISportActivityModel sportActivityModel,
            ViewPortWindowCaptureVMFactory viewPortWindowCaptureVMFactory,
            IDispatcherService dispatcherService)
        {
            // These checks throw ArgumentNullException before any subscription or factory is
            // created, so a missing dependency fails at construction rather than inside a
            // pipeline.
            ArgumentNullException.ThrowIfNull(activeSensorPlateLayoutModel, nameof(activeSensorPlateLayoutModel));
            ArgumentNullException.ThrowIfNull(analysisPlaybackModel, nameof(analysisPlaybackModel));
            ArgumentNullException.ThrowIfNull(currentCaptureParametersModel);
            ArgumentNullException.ThrowIfNull(productModel);
            ArgumentNullException.ThrowIfNull(forceVectorModel, nameof(forceVectorModel));
            ArgumentNullException.ThrowIfNull(forceVectorSettingsModel, nameof(forceVectorSettingsModel));
            ArgumentNullException.ThrowIfNull(calibrationModel, nameof(calibrationModel));
            ArgumentNullException.ThrowIfNull(motionCaptureCenterOfMassModel, nameof(motionCaptureCenterOfMassModel));
            ArgumentNullException.ThrowIfNull(motionCaptureSettingsModel, nameof(motionCaptureSettingsModel));
            ArgumentNullException.ThrowIfNull(motionCaptureToolsMenuModel, nameof(motionCaptureToolsMenuModel));
            ArgumentNullException.ThrowIfNull(motionCaptureViewPortModel, nameof(motionCaptureViewPortModel));
            ArgumentNullException.ThrowIfNull(playbackSensorPlateLayoutModel, nameof(playbackSensorPlateLayoutModel));
            ArgumentNullException.ThrowIfNull(pressureDistributionSettingsModel, nameof(pressureDistributionSettingsModel));
            ArgumentNullException.ThrowIfNull(pressureDistributionModel, nameof(pressureDistributionModel));
            ArgumentNullException.ThrowIfNull(motionCaptureLiveServiceFactory, nameof(motionCaptureLiveServiceFactory));
            ArgumentNullException.ThrowIfNull(motionCapturePlaybackModel, nameof(motionCapturePlaybackModel));
            ArgumentNullException.ThrowIfNull(toastVM, nameof(toastVM));
            ArgumentNullException.ThrowIfNull(userWeightModel);
            ArgumentNullException.ThrowIfNull(systemStateModel, nameof(systemStateModel));
            ArgumentNullException.ThrowIfNull(shaderCompiler, nameof(shaderCompiler));
            ArgumentNullException.ThrowIfNull(reorderedWindowOrder, nameof(reorderedWindowOrder));
            ArgumentNullException.ThrowIfNull(videoViewPortsWindowOrderVM, nameof(videoViewPortsWindowOrderVM));
            ArgumentNullException.ThrowIfNull(schedulers);
            ArgumentNullException.ThrowIfNull(sportActivityModel);
            _settingsModel = settingsModel;
            _playbackModel = playbackModel;
            _captureModel = captureModel;
            _viewPort = viewPort;
            _systemStateModel = systemStateModel ?? throw new ArgumentNullException(nameof(systemStateModel));
            _reorderedWindowOrder = reorderedWindowOrder ?? throw new ArgumentNullException(nameof(reorderedWindowOrder));

            #region Initialization
            // The starting pen thickness is written straight to the field, so no change
            // notification is raised during construction.
            _drawingThickness = 2.5;

            // The command calls the static OpenCameraSettings, which sends a messenger message
            // asking for the Cameras settings category.
            OpenCameraSettingsCommand = ReactiveCommand.Create(OpenCameraSettings);

            var drawControlsFactory = new DrawControlsFactory(this, _settingsModel, toastVM, dispatcherService);
            // Each lazy list holds four draw controls built on first use, one list for capture and
            // one for playback; windows pick a control by index modulo the list size, so windows
            // beyond the fourth share controls with earlier ones.
            var captureDrawControlsLazy = new Lazy<List<DrawControl>>(() => drawControlsFactory.Create("Capture", 4));
            _playbackDrawControlsLazy = new Lazy<List<DrawControl>>(() => drawControlsFactory.Create("Playback", 4));

            // The cache is keyed by each source's Position, so adding a source at a Position that
            // is already taken replaces that entry instead of adding a second one.
            _playbackVideoSources = new SourceCache<OpenVideoSource, int>(v => v.Position);

            // The BehaviorSubject hands the current comparer to Sort. The comparer itself reads
            // live state (student handedness, moved angles, settings) on every comparison, so it
            // does not need to be pushed again when that state changes.
            _playbackSortController = new BehaviorSubject<IComparer<IViewPortWindowVM>>(CreatePlaybackSortComparer(_playbackModel, activeStudentService, _settingsModel.Gui, _viewPort, videoViewPortsWindowOrderVM));

            // A null job clears the gather model, and PlayPause then finds no playback service
            // while in Capture state.
            void SetActiveCaptureModel(ITakeCaptureJob job)
            {
                _activeGatherModel = job?.TakeGatherModel;
            }

            activeCaptureModel.LatestActiveCapture
              .SubCatchLog(SetActiveCaptureModel)
              .AddTo(_subscriptions);

            // Saves the camera-angle order of a reordered window list to the GUI settings. Null
            // and empty lists are dropped, and Throttle waits for 500 ms of quiet, so three
            // reorders 200 ms apart produce a single save 500 ms after the last one. The save
            // itself runs on the UI dispatcher.
            void HandleWindowsChange(IObservable<IList<IViewPortWindowVM>> windowsObservable, SystemStateEnum systemState)
            {
                windowsObservable
                  .Where(windows => windows != null && windows.Count > 0)
                  .Throttle(500.ms(), schedulers.Default)
                  .ObserveOn(schedulers.UiDispatcher)
                  .SubCatchLog(windows =>
                  {
                      // Null windows are skipped and each remaining window's angle is cast to the
                      // domain camera-angle enum that the settings ordering expects.
                      var angles = windows
                        .Where(w => w != null)
                        .Select(w => (MelraLin.MotionCatalyst.DomainModel.Video.CameraAngleEnum)w.VideoSource.CameraAngle)
                        .ToArray();

                      // A list made up only of null windows yields no angles and nothing is saved.
                      if (angles.Length == 0) return;

                      // With no active student, or one who isn't left-handed, the ordering is
                      // stored under the right-handed variant.
                      var isLeftHanded = activeStudentService.ActiveStudent?.Handedness == Handedness.Left;
                      Log.VM.Info($"Saving video angles order ({systemState}): {string.Join(", ", angles)}, isLeftHanded: {isLeftHanded}");
                      var specificOrder = _settingsModel.Gui.GetSpecificOrdering(isLeftHanded, angles, angles);
                      _settingsModel.Gui.UpdateAndSaveIfNeeded(g => g.SpecificAngleOrderings, specificOrder, null);
                  })
                  .AddTo(_subscriptions);
            }

            // CombineLatest maps the playback window list to null whenever the system is not in
            // Playback, and the Where in HandleWindowsChange drops those nulls, so only reorders
            // made while in Playback are saved for Playback; the capture call below does the same
            // for Capture.
            HandleWindowsChange(
              _reorderedWindowOrder.WhenAnyValue(x => x.ReorderedPlaybackWindowVMs)
                .CombineLatest(systemStateModel.SystemStateObservable, (windows, state) => state == SystemStateEnum.Playback ? windows : null),
              SystemStateEnum.Playback);

            HandleWindowsChange(
              _reorderedWindowOrder.WhenAnyValue(x => x.ReorderedCaptureWindowVMs)
                .CombineLatest(systemStateModel.SystemStateObservable, (windows, state) => state == SystemStateEnum.Capture ? windows : null),
              SystemStateEnum.Capture);

            // Playback pipeline: each cached source becomes a window view model, windows are
            // re-sorted when an angle or name changes or when ReorderAngles pushes the resorter,
            // the sorted result is bound to _playbackWindowVMs, and DisposeMany disposes windows
            // as they are removed or replaced. Transform is given true, so a refresh of a source
            // builds a new window for it.
            _playbackVideoSources.Connect()
              .ObserveOn(schedulers.UiDispatcher)
              .Transform(v =>
              {
                  // One identifier is shared by all the data visuals of a window, so calibration,
                  // force, pressure and motion-capture views all refer to the same source,
                  // viewport, angle and rotation.
                  var identifier = new DataVisualViewIdentifier
                  {
                      VideoSourceIdentifier = v.VideoSource.Identifier,
                      ViewPort = _viewPort,
                      CameraAngle = (MelraLin.MotionCatalyst.DomainModel.Video.CameraAngleEnum)v.VideoSource.CameraAngle,
                      State = MelraLin.MotionCatalyst.DomainModel.Analysis.SystemStateEnum.Playback,
                      VideoRotation = v.VideoSource.SettingsCommon.Rotate
                  };

                  // This calibration view model is passed into the force vector, decomposition,
                  // pressure and moment-arm view models below, so they share one calibration per
                  // window.
                  var calibrationVM = new CalibrationViewPortVM(
                    activeSensorPlateLayoutModel,
                    calibrationModel,
                    identifier,
                    playbackSensorPlateLayoutModel,
                    schedulers);

                  var forceVectorVM = new VideoForceVectorPlaybackVM(forceVectorModel, forceVectorSettingsModel, calibrationModel, calibrationVM, schedulers, identifier, sportActivityModel.Sport);
                  IMotionCaptureJointTrajectoryBaseModel motionCaptureJointTrajectoryBaseModel = new MotionCaptureJointTrajectoryPlaybackModel(analysisPlaybackModel, motionCapturePlaybackModel, identifier);
                  // The motion-capture view model is created before the decomposition, pressure
                  // and moment-arm view models because each of them takes it as an argument.
                  var motionCaptureViewPortVM = new MotionCaptureViewPortPlaybackVM(motionCaptureCenterOfMassModel, motionCaptureCoMSettingsModel, motionCaptureJointTrajectoryBaseModel, motionCapturePlaybackModel, motionCaptureSettingsModel, motionCaptureToolsMenuModel, motionCaptureViewPortModel, settingsModel, schedulers, identifier, v.VideoSource);
                  var forceVectorDecompositionVM = new ForceVectorDecompositionPlaybackVM(forceVectorSettingsModel, forceVectorModel, calibrationVM, identifier, schedulers, sportActivityModel.Sport, motionCaptureViewPortVM);
                  var pressureDistributionVM = new VideoPressureDistributionPlaybackVM(calibrationVM, systemStateModel, schedulers, identifier, pressureDistributionSettingsModel, pressureDistributionModel, playbackModel, sportActivityModel.Sport, motionCaptureViewPortVM);
                  var dataVisualsDebugSettingsVM = new DataVisualsDebugSettingsVM(settingsModel.Debug, schedulers);
                  // The moment-arm view model reads force data A when this window belongs to
                  // ViewPort.A and force data B for any other viewport.
                  var frontalPlaneMomentArmVM = new FrontalPlaneMomentArmVM(identifier.ViewPort == ViewPort.A ? forceVectorModel.UnifiedForceDataA : forceVectorModel.UnifiedForceDataB, forceVectorSettingsModel, schedulers, calibrationVM, identifier, motionCaptureViewPortVM);
                  var dataVisualsViewPortVM = new DataVisualsViewPortVM(calibrationVM, forceVectorVM, forceVectorDecompositionVM, forceVectorSettingsModel, pressureDistributionVM, pressureDistributionSettingsModel, motionCaptureViewPortVM, dataVisualsDebugSettingsVM, frontalPlaneMomentArmVM, schedulers, identifier);

                  // The draw control is chosen by Position modulo 4, so a source at Position 5
                  // uses control 1, the same one as Position 1. Every playback window of this
                  // instance receives the same _sharedPoseModel.
                  return (IViewPortWindowVM)new ViewPortWindowPlaybackVM(
                      this,
                      dataVisualsViewPortVM,
                      v.VideoSource,
                      v.Position,
                      _settingsModel.General,
                      _playbackModel,
                      PlaybackDrawControls[v.Position % 4],
                      _viewPort,
                      shaderCompiler,
                      unitOfWork,
                      new VideoFrameDistributor(null),
                      motionCapturePlaybackModel,
                      _sharedPoseModel,
                      identifier,
                      schedulers,
                      toastVM);
              }, true)
              .AutoRefresh(v => v.VideoSource.CameraAngle)
              .AutoRefresh(v => v.VideoSource.Name)
              .Sort(_playbackSortController, _playbackSortResorter, SortOptimisations.None, 1)
              .Do(_ =>
              {
                  // This Do step comes before the second hop to the UI dispatcher. A re-sort
                  // started by ReorderAngles(true) therefore reaches this check while the suppress
                  // flag is still set and skips the event.
                  if (_suppressViewPortWindowsChangedEvent) return;
                  ViewPortWindowsChanged?.Invoke(_viewPort);
              })
              .ObserveOn(schedulers.UiDispatcher)
              .Bind(out _playbackWindowVMs)
              .DisposeMany()
              .SubCatchLog(
                  _ =>
                  {
                      // Copies the bound collection after Bind has applied the change, giving the
                      // current set of windows.
                      var prevPlaybackWindowVMs = _playbackWindowVMs.ToList();

                      List<IViewPortWindowVM> oldVms;
                      // The lock protects the swap of the previous-window list: oldVms receives
                      // the last snapshot and the stored list is replaced by the current one, so
                      // the next change is compared against this one.
                      lock (_prevPlaybackWindowVMs)
                      {
                          oldVms = _prevPlaybackWindowVMs.ToList();

                          _prevPlaybackWindowVMs.Clear();
                          _prevPlaybackWindowVMs.AddRange(prevPlaybackWindowVMs);
                      }

                      // Moves the undo and tool-change event wiring from removed windows to newly
                      // added ones.
                      OnViewPortWindowsChanged(oldVms, prevPlaybackWindowVMs);
                  })
              .AddTo(_subscriptions);

            // Each change to the playback cache sends the whole collection of calibration entries
            // to the calibration model. SortIndex is Position modulo 4, matching the draw-control
            // choice above.
            _playbackVideoSources.Connect()
              .Transform(source => new ViewCalibrationProgress
              {
                  Identifier = new DataVisualViewIdentifier
                  {
                      VideoSourceIdentifier = source.VideoSource.Identifier,
                      ViewPort = _viewPort,
                      State = MelraLin.MotionCatalyst.DomainModel.Analysis.SystemStateEnum.Playback,
                      CameraAngle = (MelraLin.MotionCatalyst.DomainModel.Video.CameraAngleEnum)source.VideoSource.CameraAngle,
                      VideoRotation = source.VideoSource.SettingsCommon.Rotate
                  },
                  SortIndex = source.Position % 4
              })
              .ToCollection()
              .Subscribe(calibration => calibrationModel.Initialize(_viewPort, MelraLin.MotionCatalyst.DomainModel.Analysis.SystemStateEnum.Playback, calibration))
              .AddTo(_subscriptions);

            // Capture windows and capture calibration are built only for viewport A.
            if (viewPort == ViewPort.A)
            {
                // Keeps only the capture sources that are video sources. The resulting observable
                // list is read by the comparer and by the membership check further down.
                var captureSourcesList = captureModel.CaptureSources
                  .Connect()
                  .Filter(v => v is ICaptureModelSourceVideo)
                  .Transform(v => (ICaptureModelSourceVideo)v)
                  .AsObservableList();

                var comparer = CreateCaptureSortComparer(_settingsModel.Gui, activeStudentService, captureSourcesList);

                // Counts capture windows to choose their draw control. It goes up by one for each
                // window created, and the callback passed to the factory lowers it by one but
                // never below zero.
                var captureViewPortIndex = 0;

                void DecrementCaptureViewPortIndex()
                {
                    if (captureViewPortIndex > 0)
                    {
                        captureViewPortIndex--;
                    }
                }

                // AutoRefresh sits ahead of the filter and sort, so a change to a device's angle
                // or name re-sorts the list. Because Transform is given true, a refreshed source
                // also gets a new window, and DisposeMany disposes the old one.
                captureSourcesList
                  .Connect()
                  .AutoRefresh(v => v.VideoDevice.VideoSource.CameraAngle)
                  .AutoRefresh(v => v.VideoDevice.VideoSource.Name)
                  .Filter(v => v.VideoDevice.VideoSource.IsEnabled)
                  .Sort(comparer)
                  .ObserveOn(schedulers.UiDispatcher)
                  .Filter(v => captureSourcesList.Items.Contains(v) && v.VideoDevice.VideoSource.IsEnabled)
                  .Transform(captureModelSourceVideo =>
                  {
                      // When the testing delegate is set, it supplies the window and the
                      // draw-control counter is not advanced.
                      if (_createCaptureWindowForTesting != null)
                      {
                          return _createCaptureWindowForTesting(captureModelSourceVideo);
                      }

                      // With four draw controls, a counter of 6 gives index 2.
                      var idx = captureViewPortIndex % captureDrawControlsLazy.Value.Count;
                      // The undo callback looks up UndoActionAdded when it is called, so
                      // subscribers attached after the window was created still receive entries.
                      // Capture windows report undo entries through this callback, not through
                      // OnViewPortWindowsChanged.
                      var vm = viewPortWindowCaptureVMFactory.Create(
                          this,
                          captureModelSourceVideo,
                          viewPort,
                          captureDrawControlsLazy.Value[idx],
                          (o, n, a) => UndoActionAdded?.Invoke(o, n, a),
                          DecrementCaptureViewPortIndex);
                      captureViewPortIndex++;
                      return vm;
                  }, true)
                  .Do(_ =>
                  {
                      // Unlike playback, capture window changes always raise the event because
                      // there is no suppression check here.
                      ViewPortWindowsChanged?.Invoke(_viewPort);
                  })
                  .Bind(out _captureWindowVMs)
                  .DisposeMany()
                  .SubCatchLog()
                  .AddTo(_subscriptions);

                // Capture calibration entries use each source's index in captureSourcesList as
                // SortIndex. This list is not filtered by IsEnabled or sorted by the comparer, and
                // every angle change resends the full collection.
                captureSourcesList.Connect()
                  .AutoRefresh(v => v.VideoDevice.VideoSource.CameraAngle)
                  .ToCollection()
                  .Subscribe(sources =>
                  {
                      IEnumerable<ViewCalibrationProgress> calibration = sources.Select((source, index) => new ViewCalibrationProgress
                      {
                          Identifier = new DataVisualViewIdentifier
                          {
                              VideoSourceIdentifier = source.VideoDevice.VideoSource.Identifier,
                              ViewPort = _viewPort,
                              State = MelraLin.MotionCatalyst.DomainModel.Analysis.SystemStateEnum.Capture,
                              CameraAngle = (MelraLin.MotionCatalyst.DomainModel.Video.CameraAngleEnum)source.VideoDevice.VideoSource.CameraAngle,
                              VideoRotation = source.VideoDevice.VideoSource.SettingsCommon.Rotate
                          },
                          SortIndex = index
                      });

                      calibrationModel.Initialize(_viewPort, MelraLin.MotionCatalyst.DomainModel.Analysis.SystemStateEnum.Capture, calibration);
                  })
                  .AddTo(_subscriptions);
            }
            else
            {
                // Other viewports get an empty read-only collection so that loops over
                // CaptureWindowVMs and bindings still work.
                _captureWindowVMs = new ReadOnlyObservableCollection<IViewPortWindowCaptureVM>(new ObservableCollection<IViewPortWindowCaptureVM>());
            }
            #endregion Initialization

            #region Observables
            // Assigning through the property also saves the mode back to the settings and applies
            // it to the current windows.
            ViewPortZoomMode = _settingsModel.Gui.VideoZoomMode;

            // If the state stream fails, the error is logged and the stream completes, so
            // IsScreenCaptureRecording keeps its last value.
            _isScreenCaptureRecordingProp = lessonScreenCaptureModel.State
              .Select(v => v == LessonCaptureStateEnum.Started)
              .Catch((Exception e) =>
              {
                  Log.VM.Error(e, "Error when determining the value for the IsScreenCaptureRecording property");
                  return Observable.Empty<bool>();
              })
              .ToProperty(this, vm => vm.IsScreenCaptureRecording);
            #endregion Observables
        }

        #region Members

        /// <summary>
        /// Holds every pipeline subscription made in the constructor; Dispose releases them all
        /// together.
        /// </summary>
        private readonly DisposableGroup _subscriptions = new DisposableGroup();

        private readonly ICaptureModel _captureModel;
        private readonly ReadOnlyObservableCollection<IViewPortWindowCaptureVM> _captureWindowVMs;
        private readonly IPlaybackModel _playbackModel;
        private readonly BehaviorSubject<IComparer<IViewPortWindowVM>> _playbackSortController;
        private readonly SourceCache<OpenVideoSource, int> _playbackVideoSources;
        private readonly ReadOnlyObservableCollection<IViewPortWindowVM> _playbackWindowVMs;
        /// <summary>
        /// Pushing a value forces the playback Sort to re-sort with the current comparer. The
        /// replay size of one means a late subscriber still receives the most recent request.
        /// </summary>
        private readonly ReplaySubject<Unit> _playbackSortResorter = new ReplaySubject<Unit>(1);
        private readonly ISettingsModel _settingsModel;
        private readonly ViewPort _viewPort;

        private Cursor _cursor;
        private Color _drawingColor;
        private double _drawingThickness;
        private DrawingTool _drawingTool;
        /// <summary>
        /// Marked volatile so that ReorderAngles reads the latest value written by Dispose, even
        /// when the two run on different threads.
        /// </summary>
        private volatile bool _isDisposed;
        private Action _reorderAnglesGuardPassedForTesting;
        private Func<ICaptureModelSourceVideo, IViewPortWindowCaptureVM> _createCaptureWindowForTesting;
        private double _opacity;
        private string _opacityValue;
        private ReactiveCommand<Unit, Unit> _playPauseCommand;
        private IViewPortWindowVM _primaryCaptureWindow;
        private IViewPortWindowVM _primaryPlaybackWindow;
        private bool _showCaptureWindows;
        private bool _showPlaybackWindows;
        private bool _userInteractionEnabled;
        private VideoZoomModeEnum _viewPortZoomMode;
        private bool _zoomingEnabled;
        private readonly ObservableAsPropertyHelper<bool> _isScreenCaptureRecordingProp;
        private ITakeGatherModel _activeGatherModel;
        private readonly ISystemStateModel _systemStateModel;
        private readonly IVideoViewWindowOrderVM _reorderedWindowOrder;
        private readonly Lazy<List<DrawControl>> _playbackDrawControlsLazy;
        /// <summary>
        /// Stays null until PlaybackDrawControls is first read; OpenTake replaces it with a list
        /// re-synced to the new take's camera angles.
        /// </summary>
        private List<DrawControl> _playbackDrawControls;
        private bool _suppressViewPortWindowsChangedEvent;
        private ViewAnglesEnum _angleCount = ViewAnglesEnum.Single;
        /// <summary>
        /// One pose model per instance, shared by every playback window of this viewport.
        /// </summary>
        private readonly IPoseModel _sharedPoseModel = new PoseModel();

        #endregion Members

        #region Properties, etc.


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
        /// The new value is copied to every current playback and capture window's zoom.
        /// </summary>
        public bool ZoomingEnabled
        {
            get => _zoomingEnabled;
            set
            {
                if (_zoomingEnabled == value) return;
                this.RaiseAndSetIfChanged(ref _zoomingEnabled, value);
                foreach (var vm in PlaybackWindowVMs) vm.Zoom.ZoomingEnabled = value;
                foreach (var vm in CaptureWindowVMs) vm.Zoom.ZoomingEnabled = value;
            }
        }

        public Cursor Cursor
        {
            get => _cursor;
            set
            {
                // Returning early on an unchanged cursor skips the setter call entirely.
                if (_cursor == value) return;
                this.RaiseAndSetIfChanged(ref _cursor, value);
            }
        }

        /// <summary>
        /// The command is created on first access and reused afterwards.
        /// </summary>
        public ICommand PlayPauseCommand => _playPauseCommand ?? (_playPauseCommand = ReactiveCommand.Create(PlayPause));

        public bool IsScreenCaptureRecording => _isScreenCaptureRecordingProp.Value;

        public IVideoViewWindowOrderVM ReorderedWindowOrder => _reorderedWindowOrder;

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

        public ReadOnlyObservableCollection<IViewPortWindowCaptureVM> CaptureWindowVMs => _captureWindowVMs;

        /// <summary>
        /// Values above what the current state can show are clamped to that limit. For example,
        /// asking for four angles with three capture video sources on viewport A stores the count 3
        /// cast to ViewAnglesEnum.
        /// </summary>
        public ViewAnglesEnum AngleCount
        {
            get => _angleCount;
            set
            {
                if (value > GetMaxAvailableAngles())
                    value = GetMaxAvailableAngles();
                this.RaiseAndSetIfChanged(ref _angleCount, value);
            }
        }

        /// <summary>
        /// Each assignment raises change notification, saves the mode to the GUI settings and
        /// pushes it to the windows that match the current state and view mode.
        /// </summary>
        public VideoZoomModeEnum ViewPortZoomMode
        {
            get => _viewPortZoomMode;
            set
            {
                this.RaiseAndSetIfChanged(ref _viewPortZoomMode, value);
                _settingsModel.Gui.UpdateAndSaveIfNeeded(g => g.VideoZoomMode, value);
                this.UpdateViewportZoomMode(value);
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
        /// Emptying the cache removes every playback window (DisposeMany disposes each one) and
        /// sends an empty calibration collection to the calibration model.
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

        public void ClearDrawings()
        {
            var systemState = _systemStateModel.SystemState;
            var vmList = GetViewPortVms(systemState);
            // A null list (the Initialized state, no take) leaves drawings untouched.
            if (vmList is null) return;

            foreach (var window in vmList)
            {
                window.DrawingController.ClearAll();
            }
        }

        /// <summary>
        /// Re-syncs the playback draw controls from the old sources' camera angles to the new
        /// take's before the cache is touched, so drawings follow their angle. Clearing the cache
        /// before adding the new sources means every playback window is rebuilt, even one whose
        /// position is unchanged.
        /// </summary>
        public void OpenTake()
        {
            var vss = _playbackModel.GetVideoSources((TelnoRen.Model.Interfaces.ViewPort)_viewPort);
            _playbackDrawControls = DrawControlsFactory.ReSyncByCameraAngles(
              PlaybackDrawControls,
              _playbackVideoSources.Items.Select(s => s.VideoSource).ToList(),
              vss.Select(s => s.Value).ToList());
            _playbackVideoSources.Clear();
            _playbackVideoSources.Edit(l =>
            {
                foreach (var source in vss.Select(v => new OpenVideoSource(v.Key, v.Value)))
                {
                    l.AddOrUpdate(source);
                }
            });
        }

        public ICommand OpenCameraSettingsCommand { get; }

        /// <summary>
        /// The parameterless call does not suppress ViewPortWindowsChanged.
        /// </summary>
        public void ReorderAngles()
        {
            ReorderAngles(false);
        }

        public void ReorderAngles(bool suppressEvent)
        {
            // After disposal the resorter must not be used, so the call returns at once.
            if (_isDisposed) return;
            _reorderAnglesGuardPassedForTesting?.Invoke();
            // The static flag is set for the duration of the resort, so
            // IsGlobalReorderingInProgress reports it to any caller.
            _globalReorderingInProgress = true;
            _suppressViewPortWindowsChangedEvent = suppressEvent;
            try
            {
                // Forces the playback Sort to re-sort with the current comparer; this picks up any
                // new handedness, moved-angle order or settings ordering.
                _playbackSortResorter.OnNext(Unit.Default);
            }
            catch (ObjectDisposedException) when (_isDisposed)
            {
            }
            finally
            {
                // Resetting both flags in finally means they are cleared even when the resort
                // throws.
                _suppressViewPortWindowsChangedEvent = false;
                _globalReorderingInProgress = false;
            }
        }

        // The windows' drawing controllers report WPF drawing tools; OnToolChanged subscribers get the
        // view model's tool.
        private void HandleDrawingControllerToolChanged(wf.DrawingTool tool) => OnToolChanged?.Invoke(tool.ToDomainDrawingTool());

        /// <summary>
        /// Example: with old windows {W1, W2} and new windows {W2, W3}, W1 is unhooked from the
        /// undo and tool events and W3 is hooked, while W2 is left alone, so no window is
        /// subscribed twice.
        /// </summary>
        private void OnViewPortWindowsChanged(List<IViewPortWindowVM> oldVms, List<IViewPortWindowVM> newVms)
        {
            var removedVMs = oldVms.Except(newVms).ToList();
            var addedVMs = newVms.Except(oldVms).ToList();

            foreach (var vm in removedVMs)
            {
                vm.DrawingController.UndoEntryAdded -= UndoActionAdded;
                vm.DrawingController.ToolChangedEvent -= HandleDrawingControllerToolChanged;
            }

            foreach (var vm in addedVMs)
            {
                vm.DrawingController.UndoEntryAdded += UndoActionAdded;
                vm.DrawingController.ToolChangedEvent += HandleDrawingControllerToolChanged;
            }
        }

        public event UndoEntryAddedEventHandler UndoActionAdded;
        public event ToolChangedEventHandler OnToolChanged;

        /// <summary>
        /// Raised with this instance's viewport whenever its window set or the window positions
        /// change.
        /// </summary>
        public event Action<ViewPort> ViewPortWindowsChanged;

        private static bool _globalReorderingInProgress; // Flag to indicate global reordering is in progress

        /// <summary>
        /// The backing field is static, so the value reflects a reorder running in any VideoViewVM
        /// instance.
        /// </summary>
        public static bool IsGlobalReorderingInProgress => _globalReorderingInProgress;

        #endregion Properties

        /// <summary>
        /// A second call does nothing. Windows are disposed first, then the subscriptions, the
        /// screen-capture property, both subjects and finally the source cache.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed) return;
            _isDisposed = true;
            // ToArray copies each collection before disposing, so changes made to the bound
            // collection during disposal don't disturb the loop.
            foreach (var vm in PlaybackWindowVMs.ToArray()) vm?.Dispose();
            foreach (var vm in CaptureWindowVMs.ToArray()) vm?.Dispose();
            _subscriptions.Dispose();
            _isScreenCaptureRecordingProp.Dispose();
            _playbackSortResorter.Dispose();
            _playbackSortController.Dispose();
            _playbackVideoSources.Dispose();
        }

        #region Backing Fields

        private readonly List<IViewPortWindowVM> _prevPlaybackWindowVMs = new List<IViewPortWindowVM>();

        /// <summary>
        /// Reads the lazy list once and caches it in _playbackDrawControls, which OpenTake can
        /// later replace.
        /// </summary>
        private List<DrawControl> PlaybackDrawControls => _playbackDrawControls ?? (_playbackDrawControls = _playbackDrawControlsLazy.Value);

        /// <summary>
        /// In Playback the playback model is used if it implements IPlaybackService; in Capture the
        /// active gather model's replay player is used. Any other state, or a missing service,
        /// makes the call do nothing.
        /// </summary>
        private void PlayPause()
        {
            var playbackService = _systemStateModel.SystemState switch
            {
                SystemStateEnum.Playback => _playbackModel as IPlaybackService,
                SystemStateEnum.Capture => _activeGatherModel?.ReplayPlayer?.PlaybackService,
                _ => null
            };
            playbackService?.StartOrPause();
        }


        /// <summary>
        /// Returns the largest number of angles the current state can show; AngleCount uses it as
        /// the upper bound.
        /// </summary>
        private ViewAnglesEnum GetMaxAvailableAngles()
        {
            var systemState = _systemStateModel.SystemState;

            switch (systemState)
            {
                case SystemStateEnum.Capture:
                    switch (_viewPort)
                    {
                        case ViewPort.A:
                            // Viewport A in Capture allows one angle per video capture source,
                            // while viewport B allows a single angle.
                            return (ViewAnglesEnum)_captureModel.CaptureSources.Items.Count(v => v is ICaptureModelSourceVideo);
                        case ViewPort.B:
                            return ViewAnglesEnum.Single;
                    }
                    break;
                case SystemStateEnum.Playback:
                    // In Compare mode both takes count, and the larger video count wins: take A
                    // with 2 videos and take B with 3 gives 3. With no take loaded in either
                    // viewport, this returns the count 0 cast to ViewAnglesEnum.
                    if (_settingsModel.Gui.ViewModePlayback == ViewMode.Compare)
                    {
                        var takeA = _playbackModel.ActivePlaybackTakeA.Value?.Take;
                        var takeB = _playbackModel.ActivePlaybackTakeB.Value?.Take;
                        var countA = takeA?.Entity.Data.Videos.Count ?? 0;
                        var countB = takeB?.Entity.Data.Videos.Count ?? 0;
                        return (ViewAnglesEnum)Math.Max(countA, countB);
                    }
                    // Outside Compare mode, only this viewport's own take counts; without one,
                    // control falls through to Single.
                    switch (_viewPort)
                    {
                        case ViewPort.A:
                            var takeWithDataA = _playbackModel.ActivePlaybackTakeA.Value?.Take;
                            if (takeWithDataA != null) return (ViewAnglesEnum)takeWithDataA.Entity.Data.Videos.Count;
                            break;
                        case ViewPort.B:
                            var takeWithDataB = _playbackModel.ActivePlaybackTakeB.Value?.Take;
                            if (takeWithDataB != null) return (ViewAnglesEnum)takeWithDataB.Entity.Data.Videos.Count;
                            break;
                    }
                    break;
            }

            // Any state other than Capture or Playback, or a case with no count found, falls back
            // to Single.
            return ViewAnglesEnum.Single;
        }

        #endregion Backing Fields

        /// <summary>
        /// Raises the window-change event and applies the current zoom mode again.
        /// </summary>
        internal void HandleViewPortWindowPositionChanged()
        {
            ViewPortWindowsChanged?.Invoke(_viewPort);
            UpdateViewportZoomMode(ViewPortZoomMode);
        }

        /// <summary>
        /// In Playback, Compare and Overlay modes apply the mode to all playback windows; any other
        /// view mode applies it only to windows on ViewPort.A. In Capture, it is applied to all
        /// capture windows; any other state changes nothing.
        /// </summary>
        private void UpdateViewportZoomMode(VideoZoomModeEnum videoZoomModeEnum)
        {
            if (_systemStateModel.SystemState == SystemStateEnum.Playback)
            {
                if (_settingsModel.Gui.ViewModePlayback is ViewMode.Compare or ViewMode.Overlay)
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
                foreach (var vm in CaptureWindowVMs)
                {
                    vm.Zoom.ViewPortZoomMode = videoZoomModeEnum;
                }
        }

        private IEnumerable<IViewPortWindowVM> GetViewPortVms(SystemStateEnum systemState)
        {
            // Capture and Playback return their window lists; Initialized (no take) returns null; any other
            // state throws.
            return systemState switch
            {
                SystemStateEnum.Capture => CaptureWindowVMs,
                SystemStateEnum.Playback => PlaybackWindowVMs,
                SystemStateEnum.Initialized => null,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        /// Sends the message through the default messenger, so any registered receiver opens the
        /// Cameras settings category.
        /// </summary>
        private static void OpenCameraSettings()
        {
            Messenger.Default.Send(new OpenSettingsMenuMessage(SettingsCategory.Cameras));
        }

        /// <summary>
        /// Ranks capture sources by camera angle and breaks ties by display name, then by
        /// identifier. Two sources with the same angle named "B" and "A" therefore sort as "A",
        /// "B".
        /// </summary>
        internal static IComparer<ICaptureModelSourceVideo> CreateCaptureSortComparer(GuiSettings guiSettings, IActiveStudentService activeStudentService, IObservableList<ICaptureModelSourceVideo> videoDevices)
        {
            var deviceModelDeviceAngleComparer = new DeviceModelDeviceAngleComparer(guiSettings, activeStudentService, videoDevices);
            return deviceModelDeviceAngleComparer
              .ThenBy(v => v.VideoDevice.VideoSource.DisplayName)
              .ThenBy(v => v.VideoDevice.VideoSource.Identifier);
        }

        /// <summary>
        /// Ranks playback windows by camera angle and breaks ties by display name, then by
        /// identifier.
        /// </summary>
        internal static IComparer<IViewPortWindowVM> CreatePlaybackSortComparer(IPlaybackModel playbackModel, IActiveStudentService activeStudentService, GuiSettings guiSettings, ViewPort viewPort, IVideoViewPortsWindowOrderVM videoViewPortsWindowOrderVM)
        {
            var vmSortBasedOnAngleComparer = new VmSortBasedOnAngleComparer(playbackModel, activeStudentService, guiSettings, viewPort, videoViewPortsWindowOrderVM);
            return vmSortBasedOnAngleComparer
              .ThenBy(v => v.VideoSource.DisplayName)
              .ThenBy(v => v.VideoSource.Identifier);
        }

        /// <summary>
        /// Ranks capture sources by their camera angle's position in the angle ordering stored in
        /// the GUI settings for the current handedness.
        /// </summary>
        private sealed class DeviceModelDeviceAngleComparer : IComparer<ICaptureModelSourceVideo>
        {
            private readonly GuiSettings _guiSettings;
            private readonly IObservableList<ICaptureModelSourceVideo> _videoDevices;
            private readonly IActiveStudentService _activeStudentService;

            public DeviceModelDeviceAngleComparer(GuiSettings guiSettings, IActiveStudentService activeStudentService, IObservableList<ICaptureModelSourceVideo> videoDevices)
            {
                _guiSettings = guiSettings ?? throw new ArgumentNullException(nameof(guiSettings));
                _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
                _videoDevices = videoDevices ?? throw new ArgumentNullException(nameof(videoDevices));
            }

            public int Compare(ICaptureModelSourceVideo a, ICaptureModelSourceVideo b)
            {
                // The handedness and the full set of device angles are read on every comparison,
                // so each sort uses the state at that moment.
                var isLeftHanded = _activeStudentService.ActiveStudent?.Handedness == Handedness.Left;
                var allAngles = _videoDevices.Items.Select(v => (MelraLin.MotionCatalyst.DomainModel.Video.CameraAngleEnum)v.VideoDevice.VideoSource.CameraAngle).ToArray();
                var specificOrdering = _guiSettings.GetSpecificOrdering(isLeftHanded, allAngles);
                var aRank = CameraAngleSorter.GetAngleOrderRank(a.VideoDevice.VideoSource.CameraAngle, specificOrdering);
                var bRank = CameraAngleSorter.GetAngleOrderRank(b.VideoDevice.VideoSource.CameraAngle, specificOrdering);
                // A lower rank sorts first.
                return Comparer<int>.Default.Compare(aRank, bRank);
            }
        }

        /// <summary>
        /// Ranks playback windows by camera angle. An order the user set by moving windows takes
        /// priority; otherwise the settings ordering for the current handedness and this viewport's
        /// angles is used.
        /// </summary>
        private sealed class VmSortBasedOnAngleComparer : IComparer<IViewPortWindowVM>
        {
            private readonly GuiSettings _guiSettings;
            private readonly IPlaybackModel _playbackModel;
            private readonly ViewPort _viewPort;
            private readonly IVideoViewPortsWindowOrderVM _videoViewPortsWindowOrderVM;
            private readonly IActiveStudentService _activeStudentService;

            public VmSortBasedOnAngleComparer(IPlaybackModel playbackModel, IActiveStudentService activeStudentService, GuiSettings guiSettings, ViewPort viewPort, IVideoViewPortsWindowOrderVM videoViewPortsWindowOrderVM)
            {
                _playbackModel = playbackModel ?? throw new ArgumentNullException(nameof(playbackModel));
                _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
                _guiSettings = guiSettings ?? throw new ArgumentNullException(nameof(guiSettings));
                _viewPort = viewPort;
                _videoViewPortsWindowOrderVM = videoViewPortsWindowOrderVM ?? throw new ArgumentNullException(nameof(videoViewPortsWindowOrderVM));
            }

            public int Compare(IViewPortWindowVM a, IViewPortWindowVM b)
            {
                // A null window compares equal to anything, so it keeps its place relative to the
                // others.
                if (a is null || b is null) return 0;
                var isLeftHanded = _activeStudentService.ActiveStudent?.Handedness == Handedness.Left;
                var allAngles = _playbackModel.GetVideoSources((TelnoRen.Model.Interfaces.ViewPort)_viewPort).Select(v => (MelraLin.MotionCatalyst.DomainModel.Video.CameraAngleEnum)v.Value.CameraAngle).ToArray();
                // A null or empty moved-angle order falls back to the ordering from the settings.
                var anglesMoved = _videoViewPortsWindowOrderVM.GetPlaybackVideoAnglesOrder(_viewPort)?.ToArray();
                var specificOrdering = anglesMoved is { Length: > 0 }
                  ? anglesMoved
                  : _guiSettings.GetSpecificOrdering(isLeftHanded, allAngles);

                // Both windows are ranked against the same ordering, and a lower rank sorts first.
                var aRank = CameraAngleSorter.GetAngleOrderRank(a.VideoSource.CameraAngle, specificOrdering);
                var bRank = CameraAngleSorter.GetAngleOrderRank(b.VideoSource.CameraAngle, specificOrdering);
                return Comparer<int>.Default.Compare(aRank, bRank);
            }
        }
    }
}
