/*
 * Builds one live list of capture sources from the device lists in DevicesToCaptureModel. Each
 * video device, force plate, pressure pad, launch monitor and audio device entry is wrapped in a
 * matching capture-source object as it appears, and the five wrapped streams are merged into the
 * list exposed by Sources. DisposeMany disposes a wrapper when its entry leaves its list, so
 * wrappers live as long as their entries. The merged list subscribes during construction, so
 * wrappers for entries already present are built before the constructor returns, and disposing
 * this object ends that subscription and disposes every remaining wrapper.
 */
using DynamicData;

using TelnoRen.Utilities.Time;
using MelraLin.Video.ML.MotionCapture;

using MotionCatalyst.Logging;

using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.Calibration;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Hardware.Audio;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.State;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.MotionCatalyst.Services.Files.Interfaces.FileStorage;

namespace TelnoRen.Model.Capture.BusinessLogic;

/// <summary>
/// Maintains a list of <see cref="ICaptureModelSource"/> instances for
/// devices that are available to capture from.
/// </summary>
public sealed class CaptureSources : ICaptureSources
{
    /// <summary>
    /// Read-only list fed by the merged pipelines; disposing it ends the subscription that keeps
    /// those pipelines running.
    /// </summary>
    private readonly IObservableList<ICaptureModelSource> _captureSources;

    /// <summary>
    /// Initializes a new instance of the <see cref="CaptureSources"/> class.
    /// </summary>
    public CaptureSources(
        DevicesToCaptureModel devicesToCaptureModel,
        MotionCatalyst.Settings.ISettingsModel settingsModel,
        Installation.Info.IApplicationPaths applicationPaths,
        IAudioTriggerModel audioTriggerDeviceModel,
        IFileStorageService fileStorageService,
        ITakeDataFilesService takeDataFilesService,
        IControlCaptureStateService controlCaptureStateService,
        IPleaseWaitModel pleaseWaitModel,
        IVideoEncodingSettingsModel videoEncodingSettingsModel,
        ICurrentCaptureParametersModel currentCaptureParametersModel,
        IPrecisionClockFactory clockFactory,
        IVisualizationCalibrationSerializationService visualizationCalibrationSerializationService,
        MelraLin.Collect.Video.VideoEncoderService videoEncoderService,
        IMotionCaptureSettingsModel motionCaptureSettingsModel,
        IMotionCaptureServiceFactory motionCaptureServiceFactory,
        ISportActivityModel sportActivityModel,
        IActiveStudentService activeStudentService,
        IMotionCaptureLiveServiceFactory motionCaptureLiveServiceFactory)
    {
        // These checks throw before any pipeline is built, so a null dependency fails construction
        // instead of surfacing later when a device arrives and its wrapper is created.
        ArgumentNullException.ThrowIfNull(settingsModel);
        ArgumentNullException.ThrowIfNull(applicationPaths);
        ArgumentNullException.ThrowIfNull(audioTriggerDeviceModel);
        ArgumentNullException.ThrowIfNull(fileStorageService);
        ArgumentNullException.ThrowIfNull(takeDataFilesService);
        ArgumentNullException.ThrowIfNull(visualizationCalibrationSerializationService);
        ArgumentNullException.ThrowIfNull(videoEncoderService);
        ArgumentNullException.ThrowIfNull(currentCaptureParametersModel);
        ArgumentNullException.ThrowIfNull(videoEncodingSettingsModel);
        ArgumentNullException.ThrowIfNull(motionCaptureSettingsModel);
        ArgumentNullException.ThrowIfNull(motionCaptureServiceFactory);
        ArgumentNullException.ThrowIfNull(sportActivityModel);
        ArgumentNullException.ThrowIfNull(activeStudentService);

        // Transform builds a new wrapper for each added device and hands it the shared services; a
        // removed device's wrapper leaves the stream and is disposed by DisposeMany.
        var videoDevices = ObservableListEx.DisposeMany(
            devicesToCaptureModel.VideoDevices.Connect().Transform(
                device => (ICaptureModelSource)new CaptureModelSourceVideo(
                    device,
                    settingsModel,
                    fileStorageService,
                    takeDataFilesService,
                    applicationPaths.TempDir,
                    currentCaptureParametersModel,
                    clockFactory,
                    settingsModel.Hardware,
                    visualizationCalibrationSerializationService,
                    videoEncoderService,
                    motionCaptureSettingsModel,
                    motionCaptureServiceFactory,
                    sportActivityModel,
                    activeStudentService,
                    motionCaptureLiveServiceFactory)));

        // Force plate additions and removals are logged with the device identifier and address
        // before wrapping, and the plate's info version is passed next to the plate itself.
        var forcePlates = ObservableListEx.DisposeMany(
            devicesToCaptureModel.ForcePlates
                .Connect()
                .OnItemAdded(a => Log.Model.Debug(
                    $"Added device: {a.Device.Identifier} {a.Device.Address}"))
                .OnItemRemoved(a => Log.Model.Debug(
                    $"Removed device: {a.Device.Identifier} {a.Device.Address}"))
                .Transform(
                    f => (ICaptureModelSource)new CaptureModelSourceForcePlate(
                        f,
                        f.Info.Version,
                        settingsModel.Capture,
                        settingsModel.Hardware,
                        takeDataFilesService,
                        controlCaptureStateService,
                        pleaseWaitModel,
                        settingsModel.DeviceLayout,
                        fileStorageService,
                        currentCaptureParametersModel,
                        clockFactory)));

        // Pressure pads follow the force plate pattern but also receive the debug settings.
        var pressurePads = ObservableListEx.DisposeMany(
            devicesToCaptureModel.PressurePads
                .Connect()
                .OnItemAdded(a => Log.Model.Debug(
                    $"Added device: {a.Device.Identifier} {a.Device.Address}"))
                .OnItemRemoved(a => Log.Model.Debug(
                    $"Removed device: {a.Device.Identifier} {a.Device.Address}"))
                .Transform(
                    p => (ICaptureModelSource)new CaptureModelSourcePressurePad(
                        p,
                        p.Info.Version,
                        settingsModel.Capture,
                        settingsModel.Hardware,
                        settingsModel.Debug,
                        takeDataFilesService,
                        settingsModel.DeviceLayout,
                        fileStorageService,
                        currentCaptureParametersModel,
                        clockFactory)));

        var launchMonitors = ObservableListEx.DisposeMany(
            devicesToCaptureModel.LaunchMonitors.Connect().Transform(
                lm => (ICaptureModelSource)new CaptureModelSourceLaunchMonitor(
                    lm,
                    settingsModel.Hardware,
                    settingsModel.Capture,
                    takeDataFilesService,
                    currentCaptureParametersModel,
                    clockFactory)));

        // The audio entry itself is ignored: each entry yields a wrapper built only from the
        // shared audio trigger model, so two entries give two wrappers over the same trigger
        // model.
        var audioDevices = ObservableListEx.DisposeMany(
            devicesToCaptureModel.AudioDevices.Connect().Transform(
                _ => (ICaptureModelSource)new CaptureModelSourceAudio(
                    audioTriggerDeviceModel,
                    settingsModel.Hardware,
                    currentCaptureParametersModel,
                    clockFactory)));

        // Or keeps every item present in any of the five lists, and each wrapper is a separate
        // object, so nothing is merged away; AsObservableList subscribes at once and holds the
        // combined contents.
        _captureSources = videoDevices
            .Or(forcePlates)
            .Or(pressurePads)
            .Or(launchMonitors)
            .Or(audioDevices)
            .AsObservableList();
    }

    /// <inheritdoc/>
    public IObservableList<ICaptureModelSource> Sources
    {
        get => _captureSources;
    }

    private bool _isDisposed;

    /// <inheritdoc/>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // The flag is set in finally so a disposal that throws is still not repeated on a second
        // call.
        try
        {
            _captureSources.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
