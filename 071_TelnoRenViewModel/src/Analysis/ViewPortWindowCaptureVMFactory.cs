/*
 * Builds one live-capture view port window VM per call from a set of shared models that are
 * injected once. Create first forms a data-visual view identifier for the camera and view port. It
 * then constructs the calibration, force vector, motion capture, force decomposition, pressure
 * distribution, debug and frontal plane moment arm VMs, passing the calibration VM and the motion
 * capture VM into those built after them. These VMs are combined into a DataVisualsViewPortVM.
 * That goes, with the caller's video view, source, drawing objects and callbacks, into a new
 * ViewPortWindowCaptureVM. The shared models are reused across calls, while each data-visual VM is
 * new for each window.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.Drawing;
using MelraLin.Utils.Rx;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.WpfFramework.Controls.Drawing;
using MotionCatalyst.Settings;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.Calibration;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.ForceVectors;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.PressureDistribution;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Hardware;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Analysis.DataVisuals;
using TelnoRen.ViewModel.Analysis.DataVisuals.Calibration;
using TelnoRen.ViewModel.Analysis.DataVisuals.ForceVectors;
using TelnoRen.ViewModel.Analysis.DataVisuals.FrontalPlaneMomentArm;
using TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Analysis.DataVisuals.PressureDistribution;
using TelnoRen.Utilities;
using System;
using IViewPortWindowCaptureVM = TelnoRen.ViewModel.Interfaces.IViewPortWindowCaptureVM;
using IViewPortWindowVM        = TelnoRen.ViewModel.Interfaces.IViewPortWindowVM;

namespace TelnoRen.ViewModel.Analysis;

public sealed class ViewPortWindowCaptureVMFactory
{
    /// <summary>
    /// Shared models held for the factory's lifetime and handed unchanged to every window that
    /// Create builds.
    /// </summary>
    private readonly IActiveCaptureModel                activeCaptureModel;
    private readonly IActiveSensorPlateLayoutModel      activeSensorPlateLayoutModel;
    private readonly IActiveStudentService              activeStudentService;
    private readonly ICalibrationModel                  calibrationModel;
    private readonly ICurrentCaptureParametersModel     currentCaptureParameters;
    private readonly IForceVectorModel                  forceVectorModel;
    private readonly IForceVectorSettingsModel          forceVectorSettingsModel;
    private readonly IMotionCaptureCenterOfMassModel    motionCaptureCenterOfMassModel;
    private readonly IMotionCaptureCoMSettingsModel     motionCaptureCoMSettingsModel;
    private readonly IMotionCaptureSettingsModel        motionCaptureSettingsModel;
    private readonly IMotionCaptureToolsMenuModel       motionCaptureToolsMenuModel;
    private readonly IMotionCaptureViewPortModel        motionCaptureViewPortModel;
    private readonly IPlaybackModel                     playbackModel;
    private readonly IPlaybackSensorPlateLayoutModel    playbackSensorPlateLayoutModel;
    private readonly IPressureDistributionModel         pressureDistributionModel;
    private readonly IPressureDistributionSettingsModel pressureDistributionSettingsModel;
    private readonly ISchedulers                        schedulers;
    private readonly ISettingsModel                     settingsModel;
    private readonly IShaderCompiler                    shaderCompiler;
    private readonly IToastVM                           toastVM;

    private readonly ISportActivityModel sportActivityModel;

    private readonly ISubjectFocusModelFactory subjectFocusModelFactory;
    private readonly ISystemStateModel         systemStateModel;
    private readonly IMessageDialogService      messageDialogService;

    /// <summary>
    /// Only stores each dependency. Nothing is validated here, so a null argument shows up only
    /// when Create or one of the VMs it builds uses it.
    /// </summary>
    public ViewPortWindowCaptureVMFactory(IActiveCaptureModel                activeCaptureModel,
                                          ISettingsModel                     settingsModel,
                                          IActiveSensorPlateLayoutModel      activeSensorPlateLayoutModel,
                                          IForceVectorModel                  forceVectorModel,
                                          IForceVectorSettingsModel          forceVectorSettingsModel,
                                          ICalibrationModel                  calibrationModel,
                                          ISchedulers                        schedulers,
                                          IPressureDistributionSettingsModel pressureDistributionSettingsModel,
                                          IPressureDistributionModel         pressureDistributionModel,
                                          IActiveStudentService              activeStudentService,
                                          IPlaybackModel                     playbackModel,
                                          IMotionCaptureCenterOfMassModel    motionCaptureCenterOfMassModel,
                                          IMotionCaptureCoMSettingsModel     motionCaptureCoMSettingsModel,
                                          IMotionCaptureSettingsModel        motionCaptureSettingsModel,
                                          IMotionCaptureToolsMenuModel       motionCaptureToolsMenuModel,
                                          IMotionCaptureViewPortModel        motionCaptureViewPortModel,
                                          IShaderCompiler                    shaderCompiler,
                                          ICurrentCaptureParametersModel     currentCaptureParameters,
                                          ISystemStateModel                  systemStateModel,
                                          IPlaybackSensorPlateLayoutModel    playbackSensorPlateLayoutModel,
                                          IToastVM                           toastVM,
                                          ISportActivityModel                sportActivityModel,
                                          ISubjectFocusModelFactory          subjectFocusModelFactory,
                                          IMessageDialogService              messageDialogService)
    {
        this.activeCaptureModel                   = activeCaptureModel;
        this.settingsModel                        = settingsModel;
        this.activeSensorPlateLayoutModel = activeSensorPlateLayoutModel;
        this.forceVectorModel             = forceVectorModel;
        this.forceVectorSettingsModel     = forceVectorSettingsModel;
        this.calibrationModel             = calibrationModel;
        this.schedulers                   = schedulers;
        this.pressureDistributionSettingsModel = pressureDistributionSettingsModel;
        this.pressureDistributionModel         = pressureDistributionModel;
        this.activeStudentService              = activeStudentService;
        this.playbackModel                     = playbackModel;
        this.motionCaptureCenterOfMassModel    = motionCaptureCenterOfMassModel;
        this.motionCaptureCoMSettingsModel     = motionCaptureCoMSettingsModel;
        this.motionCaptureSettingsModel        = motionCaptureSettingsModel;
        this.motionCaptureToolsMenuModel       = motionCaptureToolsMenuModel;
        this.motionCaptureViewPortModel        = motionCaptureViewPortModel;
        this.shaderCompiler                    = shaderCompiler;
        this.currentCaptureParameters          = currentCaptureParameters;
        this.systemStateModel                  = systemStateModel;
        this.playbackSensorPlateLayoutModel    = playbackSensorPlateLayoutModel;
        this.toastVM                           = toastVM;
        this.sportActivityModel                = sportActivityModel;
        this.subjectFocusModelFactory          = subjectFocusModelFactory;
        this.messageDialogService              = messageDialogService;
    }

    /// <summary>
    /// The caller supplies the parts that belong to one window. undoActionAdded is attached to that
    /// window's drawing controller. decrementViewPortIndex is invoked once when that window is
    /// disposed.
    /// </summary>
    public IViewPortWindowCaptureVM Create(VideoViewVM                      videoViewVM,
                                                  ICaptureModelSourceVideo         captureSource,
                                                  MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort viewPort,
                                                  DrawControl                      drawControl,
                                                  MelraLin.MotionCatalyst.DomainModel.Analysis.Drawing.UndoEntryAddedEventHandler undoActionAdded,
                                                  Action                           decrementViewPortIndex)
    {
        // All data-visual VMs of this window share one identifier, which ties them to this camera
        // angle, view port, video source identifier and rotation. State is set to Capture for
        // every window this factory builds. The camera angle is cast from the video source's value
        // to the domain model's CameraAngleEnum.
        var dataVisualsViewIdentifier = new MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.DataVisualViewIdentifier
        {
            CameraAngle = (MelraLin.MotionCatalyst.DomainModel.Video.CameraAngleEnum)captureSource.VideoDevice.VideoSource.CameraAngle,
            ViewPort    = viewPort,
            State       = MelraLin.MotionCatalyst.DomainModel.Analysis.SystemStateEnum.Capture,
            VideoSourceIdentifier = captureSource.VideoDevice.VideoSource.Identifier,
            VideoRotation         = captureSource.VideoDevice.VideoSource.SettingsCommon.Rotate
        };

        // ReSharper disable once SuspiciousTypeConversion.Global
        var calibrationDrawingVM = new CalibrationViewPortVM(
            activeSensorPlateLayoutModel,
            calibrationModel,
            dataVisualsViewIdentifier,
            playbackSensorPlateLayoutModel,
            schedulers);


        // Takes the calibration VM built above, so that VM must be created first. It also receives
        // the sport activity model's Sport member.
        var forceVectorVisualModel =
            new VideoForceVectorLiveVM(forceVectorModel,
                                       forceVectorSettingsModel,
                                       calibrationModel,
                                       calibrationDrawingVM,
                                       dataVisualsViewIdentifier,
                                       schedulers,
                                       sportActivityModel.Sport);

        // A new joint trajectory model for each window, built from the current capture parameters
        // and the settings. Only the motion capture VM below uses it.
        IMotionCaptureJointTrajectoryBaseModel motionCaptureJointTrajectoryBaseModel =
            new Model.Analysis.DataVisuals.MotionCapture.MotionCaptureJointTrajectoryLiveModel(
                                                                                currentCaptureParameters,
                                                                                settingsModel);

        // Receives the capture source's own live motion capture model, which may be null. The
        // window VM checks the same model to decide whether to set up subject focus.
        var motionCaptureViewPortLiveVM =
            new MotionCaptureViewPortLiveVM(motionCaptureCenterOfMassModel,
                                            motionCaptureCoMSettingsModel,
                                            motionCaptureJointTrajectoryBaseModel,
                                            captureSource.MotionCaptureLiveModel,
                                            motionCaptureSettingsModel,
                                            motionCaptureToolsMenuModel,
                                            motionCaptureViewPortModel,
                                            settingsModel,
                                            schedulers,
                                            dataVisualsViewIdentifier);

        // The force decomposition, pressure distribution and frontal plane moment arm VMs all take
        // both the calibration VM and the motion capture VM, so those two are built before them.
        var viewModel = new ForceVectorDecompositionLiveVM(forceVectorModel,
                                                           forceVectorSettingsModel,
                                                           calibrationDrawingVM,
                                                           dataVisualsViewIdentifier,
                                                           schedulers,
                                                           sportActivityModel.Sport, motionCaptureViewPortLiveVM);


        // This is the only data-visual VM here that is given the system state model and the
        // playback model, along with the pressure settings and data models.
        var videoPressureDistributionViewVM = new VideoPressureDistributionLiveVM(
            calibrationDrawingVM,
            systemStateModel,
            schedulers,
            dataVisualsViewIdentifier,
            pressureDistributionSettingsModel,
            pressureDistributionModel,
            activeStudentService,
            playbackModel,
            sportActivityModel.Sport,
            motionCaptureViewPortLiveVM
        );

        // Built only from the debug section of the settings.
        var dataVisualsDebugViewModel = new DataVisualsDebugSettingsVM(settingsModel.Debug, schedulers);

        // Receives just the live unified force data from the force vector model, not the whole
        // model.
        var frontalPlaneMomentArm =
            new FrontalPlaneMomentArmVM(forceVectorModel.UnifiedForceDataLive, forceVectorSettingsModel, schedulers,
                                        calibrationDrawingVM, dataVisualsViewIdentifier, motionCaptureViewPortLiveVM);

        // Aggregates every VM built above. The force vector and pressure distribution settings
        // models are passed again alongside them.
        var dataVisualsViewPortVM = new DataVisualsViewPortVM(
            calibrationDrawingVM,
            forceVectorVisualModel,
            viewModel,
            forceVectorSettingsModel,
            videoPressureDistributionViewVM,
            pressureDistributionSettingsModel, motionCaptureViewPortLiveVM, dataVisualsDebugViewModel,
            frontalPlaneMomentArm,
            schedulers, dataVisualsViewIdentifier);

        // The window's own dependencies, such as the active capture model, settings, shader
        // compiler and subject focus factory, come straight from the factory's fields. The
        // caller's arguments are passed through unchanged.
        return new ViewPortWindowCaptureVM(videoViewVM, dataVisualsViewPortVM, captureSource, activeCaptureModel,
                                                  settingsModel, viewPort, drawControl, undoActionAdded,
                                                  decrementViewPortIndex,
                                                  shaderCompiler, schedulers, subjectFocusModelFactory, toastVM,
                                                  messageDialogService);
    }
}
