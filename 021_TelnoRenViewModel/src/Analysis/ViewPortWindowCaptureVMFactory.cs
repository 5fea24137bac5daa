/*
 * Builds a capture viewport window together with the data visual view models it shows. Create
 * first forms an identifier from the capture source's video source, the viewport and the Capture
 * state. It then builds a calibration view model that the force vector, decomposition, pressure
 * distribution and frontal plane moment arm view models all consume. A live joint trajectory model
 * feeds the live motion capture view model, which is passed on to the decomposition, pressure and
 * moment arm view models. All of these are bundled into one data visuals view model and handed to
 * a new ViewPortWindowCaptureVM.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.Utils.Rx;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.Video.Filtering.DirectX.Effects;
using MelraLin.Video.Filtering.DirectX.Filters;
using MelraLin.WPF.Controls.Drawing;
using MotionCatalyst.Settings;
using TelnoRen.Model.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.ForceVectors;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Hardware;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.Calibration;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.PressureDistribution;
using TelnoRen.Model.Interfaces.Capture.Filters;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Analysis.DataVisuals;
using TelnoRen.ViewModel.Analysis.DataVisuals.Calibration;
using TelnoRen.ViewModel.Analysis.DataVisuals.ForceVectors;
using TelnoRen.ViewModel.Analysis.DataVisuals.FrontalPlaneMomentArm;
using TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Analysis.DataVisuals.PressureDistribution;
using TelnoRen.ViewModel.Filters.Video;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Analysis;

/// <summary>
/// Holds the shared models, settings and services given once. Each Create call reuses them while
/// building fresh view models for that window.
/// </summary>
public sealed class ViewPortWindowCaptureVMFactory(
    IActiveCaptureModel activeCaptureModel,
    ISettingsModel settingsModel,
    IActiveSensorPlateLayoutModel activeSensorPlateLayoutModel,
    IForceVectorModel forceVectorModel,
    IForceVectorSettingsModel forceVectorSettingsModel,
    ICalibrationModel calibrationModel,
    ISchedulers schedulers,
    IPressureDistributionSettingsModel pressureDistributionSettingsModel,
    IPressureDistributionModel pressureDistributionModel,
    IActiveStudentService activeStudentService,
    IPlaybackModel playbackModel,
    IMotionCaptureCenterOfMassModel motionCaptureCenterOfMassModel,
    IMotionCaptureCoMSettingsModel motionCaptureCoMSettingsModel,
    IMotionCaptureSettingsModel motionCaptureSettingsModel,
    IMotionCaptureToolsMenuModel motionCaptureToolsMenuModel,
    IMotionCaptureViewPortModel motionCaptureViewPortModel,
    IShaderCompiler shaderCompiler,
    ICurrentCaptureParametersModel currentCaptureParameters,
    ISystemStateModel systemStateModel,
    IPlaybackSensorPlateLayoutModel playbackSensorPlateLayoutModel,
    ISportActivityModel sportActivityModel)
{

    /// <summary>
    /// decrementViewPortIndex becomes the window's dispose action, so it runs when the returned
    /// window is disposed.
    /// </summary>
    public IViewPortWindowVM Create(VideoViewVM videoViewVM, ICaptureModelSourceVideo captureSource,
        ViewPort viewPort, DrawControl drawControl, UndoEntryAddedEventHandler undoActionAdded, Action decrementViewPortIndex)
    {
        // Every data visual below receives this same identifier, built from the source, viewport,
        // camera angle, rotation and the Capture state.
        DataVisualViewIdentifier dataVisualViewIdentifier = new()
        {
            VideoSourceIdentifier = captureSource.VideoDevice.VideoSource.Identifier,
            ViewPort = viewPort,
            CameraAngle = captureSource.VideoDevice.VideoSource.CameraAngle,
            State = SystemStateEnum.Capture,
            VideoRotation = captureSource.VideoDevice.VideoSource.SettingsCommon.Rotate
        };

        // Built first because the force vector, decomposition, pressure distribution, moment arm
        // and data visuals view models all take it.
        CalibrationViewPortVM calibrationViewPortVM = new(activeSensorPlateLayoutModel, calibrationModel, dataVisualViewIdentifier, playbackSensorPlateLayoutModel, schedulers);

        VideoForceVectorLiveVM videoForceVectorLiveVM = new(forceVectorModel, forceVectorSettingsModel, calibrationModel, calibrationViewPortVM, dataVisualViewIdentifier, schedulers, sportActivityModel.Sport);

        // A new live trajectory model is created for each window rather than being injected.
        IMotionCaptureJointTrajectoryBaseModel motionCaptureJointTrajectoryLiveModel = new MotionCaptureJointTrajectoryLiveModel(currentCaptureParameters, settingsModel);

        // Must exist before the decomposition, pressure distribution and moment arm view models,
        // which each take it.
        MotionCaptureViewPortLiveVM motionCaptureViewPortLiveVM = new(
            motionCaptureCenterOfMassModel,
            motionCaptureCoMSettingsModel,
            motionCaptureJointTrajectoryLiveModel,
            captureSource.MotionCaptureLiveModel,
            motionCaptureSettingsModel,
            motionCaptureToolsMenuModel,
            motionCaptureViewPortModel,
            settingsModel,
            schedulers,
            dataVisualViewIdentifier);

        ForceVectorDecompositionLiveVM forceVectorDecompositionLiveVM = new(forceVectorModel, forceVectorSettingsModel, calibrationViewPortVM, dataVisualViewIdentifier, schedulers, sportActivityModel.Sport, motionCaptureViewPortLiveVM);
        VideoPressureDistributionLiveVM videoPressureDistributionLiveVM = new(calibrationViewPortVM, systemStateModel, schedulers, dataVisualViewIdentifier, pressureDistributionSettingsModel, pressureDistributionModel, activeStudentService, playbackModel, sportActivityModel.Sport, motionCaptureViewPortLiveVM);
        DataVisualsDebugSettingsVM dataVisualsDebugSettingsVM = new(settingsModel.Debug, schedulers);
        // Uses the live unified force data, matching the Capture state in the identifier.
        FrontalPlaneMomentArmVM frontalPlaneMomentArmVM = new(forceVectorModel.UnifiedForceDataLive, forceVectorSettingsModel, schedulers, calibrationViewPortVM, dataVisualViewIdentifier, motionCaptureViewPortLiveVM);

        // Gathers every visual view model built above into the single object the window receives.
        DataVisualsViewPortVM dataVisualsViewPortVM = new(calibrationViewPortVM, videoForceVectorLiveVM, forceVectorDecompositionLiveVM, forceVectorSettingsModel, videoPressureDistributionLiveVM, pressureDistributionSettingsModel, motionCaptureViewPortLiveVM, dataVisualsDebugSettingsVM, frontalPlaneMomentArmVM, schedulers, dataVisualViewIdentifier);

        // settingsModel.General becomes the window's general settings, whose UseVideoReplay
        // decides whether the buffering sink is re-added.
        return new ViewPortWindowCaptureVM(videoViewVM, dataVisualsViewPortVM, captureSource, activeCaptureModel,
            settingsModel.General, viewPort,
            drawControl, undoActionAdded, decrementViewPortIndex, shaderCompiler);
    }
}
