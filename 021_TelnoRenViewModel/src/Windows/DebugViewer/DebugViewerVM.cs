/*
 * Builds the debug window's view model as a container of child view models, one per debug tab or
 * area. The constructor null-checks part of its dependencies, then creates each child from the
 * subset of models and settings sections it needs. `FeatureFlags` is the one child passed in
 * instead of created here. The window binds to the child properties, and `WindowClosingCommand`
 * marks `WindowState` closed. `Dispose` tears down four of the children once, and a guard flag
 * turns any repeat call into a no-op.
 */
using System;
using System.Windows.Input;
using MelraLin.Utils.Rx;
using MelraLin.Video.Filtering.DirectX;
using MelraLin.WPF.VM;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Hardware;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.Capture.BusinessLogic;
using TelnoRen.Model.Capture.Trigger;
using TelnoRen.Model.Hardware.Lights;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using TelnoRen.ViewModel.Settings.Hardware;
using TelnoRen.ViewModel.Windows.DebugViewer.Hardware;

namespace TelnoRen.ViewModel.Windows.DebugViewer;

public class DebugViewerVM : ReactiveUI.ReactiveObject, IDebugViewerVM
{
    #region Data members

    /// <summary>
    /// Set in the `finally` of `Dispose`, so it is true after the first call even if a child's
    /// `Dispose` threw.
    /// </summary>
    private bool _isDisposed;
    /// <summary>
    /// Created on the first read of `WindowClosingCommand` and reused afterwards.
    /// </summary>
    private DelegateCommand _windowClosingCommand;
    #endregion

    #region Ctor and infrastructure
    public DebugViewerVM( AnalysisPlaybackModel analysisPlaybackModel,
                          IWorkModel workModel,
                          LightingControlModel lightingControlModel,
                          ICaptureModel captureModel,
                          ISettingsModel settings,
                          LaunchMonitorSettings launchMonitorSettings,
                          ManualTriggerModel manualTriggerModel,
                          IPlaybackModel playbackModel,
                          IForcePlateDevicesModel forcePlateDevicesModel,
                          IPressurePadDevicesModel pressurePadDevicesModel,
                          DevicesToCaptureModel devicesToCaptureModel,
                          IDataBoxesVM dataBoxesVM,
                          IStackVM stackVM,
                          IStartCaptureModel startCaptureModel,
                          IStackModel stackModel,
                          IHardwareSystemTakes hardwareSystemTakes,
                          ISensorPlateVersionModel sensorPlateVersionModel,
                          IHardwareSystemSimulated hardwareSystemSimulated,
                          ISensorPlateDevicesListVM sensorPlateDevicesListVM,
                          ISchedulers schedulers,
                          IAnalysisCaptureVM analysisCaptureVM,
                          IFeatureFlagsDebugViewVM featureFlagsViewVM,
                          IActiveCaptureModel activeCaptureModel,
                          ISportActivityModel sportActivityModel,
                          IShaderCompiler shaderCompiler)
    {
        // Only these arguments are checked here; the others are passed straight into the child
        // constructors below.
        ArgumentNullException.ThrowIfNull(analysisPlaybackModel);
        ArgumentNullException.ThrowIfNull(launchMonitorSettings);
        ArgumentNullException.ThrowIfNull(forcePlateDevicesModel);
        ArgumentNullException.ThrowIfNull(pressurePadDevicesModel);
        ArgumentNullException.ThrowIfNull(devicesToCaptureModel);
        ArgumentNullException.ThrowIfNull(dataBoxesVM);
        ArgumentNullException.ThrowIfNull(stackVM);
        ArgumentNullException.ThrowIfNull(startCaptureModel);
        ArgumentNullException.ThrowIfNull(stackModel);
        ArgumentNullException.ThrowIfNull(activeCaptureModel);
        ArgumentNullException.ThrowIfNull(sportActivityModel);

        // The settings model is split by section for some children (`Debug`, `Hardware`,
        // `General`, `COGBoxDebugSettings`), while `HardwareDebug`, `FakeHardwareSettings` and
        // `DataVisuals` receive the whole model.
        HardwareDebug = new HardwareDeviceDebugViewVM(sensorPlateDevicesListVM, settings);
        DataBoxPressureAndStance = new DataBoxPressureAndStanceDebugViewVM(settings.Debug.COGBoxDebugSettings);
        LightingControl = new LightingControlDebugViewVM(lightingControlModel);
        // Its `IsOpen` is cleared by `WindowClosing` when the window's closing command fires.
        WindowState = new WindowStateInfo();
        FakeHardwareSettings = new FakeHardwareSettingsDebugViewVM(devicesToCaptureModel, launchMonitorSettings, manualTriggerModel, settings, hardwareSystemTakes, hardwareSystemSimulated);
        CustomHardwareSettings = new HardwareSettingsDebugViewVM(settings.Hardware, settings.Debug, forcePlateDevicesModel, pressurePadDevicesModel);
        PressureZeroSet = new PressureZeroSetDebugViewVM(pressurePadDevicesModel);
        SensorPlate = new SensorPlateVersionsVM(sensorPlateVersionModel, schedulers);
        Foresight = new ForesightDebuggingVM(devicesToCaptureModel);
        GaldaRio = new GaldaRioDebuggingVM(devicesToCaptureModel);
        StressTesting = new StressTestingVM(activeCaptureModel, analysisCaptureVM, captureModel, manualTriggerModel, sportActivityModel, stackModel, startCaptureModel, workModel, dataBoxesVM);
        MemoryStatus = new MemoryStatusDebugViewVM();
        DataDump = new DataDumpViewVM(workModel, analysisPlaybackModel, playbackModel, dataBoxesVM, stackVM);
        LaunchMonitor = new LaunchMonitorDebugViewVM(devicesToCaptureModel, schedulers);
        Capture = new CaptureDebugViewVM(captureModel);
        DirectXDebug = new DirectXDebugViewVM(settings.Debug);
        // Supplied by the caller rather than constructed here, and not disposed by `Dispose`
        // below.
        FeatureFlags = featureFlagsViewVM;
        DataVisuals = new DataVisualsDebugViewVM(settings);
        ActiveVideoCaptureSources = new ActiveVideoCaptureSourcesViewVM(captureModel, shaderCompiler, settings.General, schedulers);
    }
    #endregion
    
    #region IDebugViewerVM interface

    /// <summary>
    /// The only child with a public setter, so it can be swapped after construction while the
    /// others are fixed.
    /// </summary>
    public IActiveVideoCaptureSourcesViewVM ActiveVideoCaptureSources { get; set;}
    public ICaptureDebugViewVM Capture { get; }
    public IDirectXDebugViewVM DirectXDebug { get; }
    public ICustomHardwareSettingsDebugViewVM CustomHardwareSettings { get; }
    public IDataBoxPressureAndStanceDebugViewVM DataBoxPressureAndStance { get; }
    public IDataDumpViewVM DataDump { get; }
    public IFakeHardwareSettingsDebugViewVM FakeHardwareSettings { get; }
    public IForeSightDebuggingVM Foresight { get; }
    public IGaldaRioDebuggingVM GaldaRio { get; }
    public IHardwareStatusDebugViewVM HardwareDebug { get; }
    public ILaunchMonitorDebugVM LaunchMonitor { get; }
    public ILightingControlDebugViewVM LightingControl { get; }
    public IMemoryStatusDebugViewVM MemoryStatus { get; }
    public IPressureZeroSetDebugViewVM PressureZeroSet { get; }
    public ISensorPlateVersionsVM SensorPlate { get; }
    public IStressTestingVM StressTesting { get; }
    public IFeatureFlagsDebugViewVM FeatureFlags { get; }
    public IDataVisualsDebugViewVM DataVisuals { get; }

    /// <summary>
    /// The `??` with assignment creates the command on the first read; later reads return that same
    /// instance.
    /// </summary>
    public ICommand WindowClosingCommand => _windowClosingCommand ?? (_windowClosingCommand = new DelegateCommand(WindowClosing));

    public WindowStateInfo WindowState { get; set; }
    #endregion

    #region Private methods
    
    public void Dispose()
    {
        // A second call returns at once, so the children are never disposed twice through this
        // path.
        if (_isDisposed)
        {
            return;
        }
        // If `Capture.Dispose` throws, the remaining children are skipped, but the flag is still
        // set, so they are not retried later. Only these four children are disposed; `DataDump`,
        // `DataVisuals`, `LaunchMonitor` and the rest are left untouched.
        try
        {
            // Stop any running test
            Capture.Dispose();
            // Runs after `Capture` is disposed, so stress testing is torn down only once capture
            // has stopped.
            StressTesting.Dispose();
            HardwareDebug.Dispose();
            PressureZeroSet.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    private void WindowClosing()
    {
        // Marks the window closed through the shared state object the view reads, rather than
        // closing the window directly.
        WindowState.IsOpen = false;
    }
    #endregion
}
