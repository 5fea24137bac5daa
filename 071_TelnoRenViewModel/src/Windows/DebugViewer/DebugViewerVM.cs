/*
 * Builds the view model tree behind the debug window. DebugViewerVM takes the application's models
 * and services and creates one child view model per debug panel, each exposed as a property for
 * binding. The other types in this file are some of those panels. DirectXDebugViewVM passes
 * DirectX debug toggles straight through to the debug settings. DeviceStatusDebugViewVM and its
 * force plate and pressure pad subclasses turn a device's data monitor events into bindable
 * statistics on the UI thread. GaldaRioDebuggingVM keeps a live list of GaldaRio receivers and
 * sends each command to every receiver in it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Input;
using DynamicData;
using DynamicData.Alias;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Collect.Core.ForcePlate;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using ReactiveUI;
using SharpDX.Diagnostics;
using TelnoRen.Model.Analysis;
using TelnoRen.Model.Capture;
using TelnoRen.Model.Capture.BusinessLogic;
using TelnoRen.Model.Capture.Trigger;
using TelnoRen.Model.Hardware.Lights;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using MelraLin.Collect.Core.PressurePad;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using TelnoRen.ViewModel.Settings;
using TelnoRen.ViewModel.Settings.Hardware;
using System.Reactive.Concurrency;
using TelnoRen.ViewModel.Interfaces.Hardware.SensorPlateConfigDialog;
using TelnoRen.Model.Interfaces.Capture;
using MelraLin.Utils.Rx;
using TelnoRen.ViewModel.Windows.DebugViewer.Hardware;
using MelraLin.Video.Filtering.DirectX;
using TelnoRen.Model.Collect;

namespace TelnoRen.ViewModel.Windows.DebugViewer;

/// <summary>
/// Built once with all of its panels, which are then read by the debug window. Closing the window
/// only hides it through WindowState, and releasing resources needs a separate call to Dispose.
/// </summary>
public class DebugViewerVM : ReactiveObject, IDebugViewerVM
{
    /// <summary>
    /// Set by the first call to Dispose so that later calls return at once.
    /// </summary>
    private bool _isDisposed;
    /// <summary>
    /// Left null until WindowClosingCommand is first read.
    /// </summary>
    private ReactiveCommand<Unit, Unit> _windowClosingCommand;

    /// <summary>
    /// One instance is shared by the stress testing and data dump panels.
    /// </summary>
    private readonly IMessageDialogService _messageDialogService;

    /// <summary>
    /// The twelve arguments checked below fail fast with ArgumentNullException before any panel is
    /// built. The other arguments are passed on without a check at this level.
    /// </summary>
    public DebugViewerVM(AnalysisPlaybackModel analysisPlaybackModel,
                         IWorkModel workModel,
                         LightingControlModel lightingControlModel,
                         ICaptureModel captureModel,
                         ISettingsModel settings,
                         MotionCatalyst.Settings.Hardware.LaunchMonitorSettings launchMonitorSettings,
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
                         IStationModel stationModel,
                         IBrokerListenerService brokerListenerService,
                         IShaderCompiler shaderCompiler,
                         IMessageDialogService messageDialogService,
                         MelraLin.Collect.Core.ForcePlate.IAxioForceDiagnostics axioForceDiagnostics,
                         ISimDeviceInventory simDeviceInventory)
    {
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
        ArgumentNullException.ThrowIfNull(brokerListenerService);

        // Assigned without a null check.
        _messageDialogService = messageDialogService;

        HardwareDebug       = new HardwareDeviceDebugViewVM(sensorPlateDevicesListVM, settings);
        DataBoxPressureAndStance = new DataBoxPressureAndStanceDebugViewVM(settings.Debug.COGBoxDebugSettings);
        LightingControl     = new LightingControlDebugViewVM(lightingControlModel);
        WindowState         = new WindowStateInfo();
        // The resetInventory callback does not run here. It runs each time the fake hardware panel
        // invokes it.
        FakeHardwareSettings = new FakeHardwareSettingsDebugViewVM(devicesToCaptureModel,
                                                                   launchMonitorSettings,
                                                                   manualTriggerModel,
                                                                   settings,
                                                                   hardwareSystemTakes,
                                                                   hardwareSystemSimulated,
                                                                   stationModel,
                                                                   resetInventory: () =>
                                                                   {
                                                                       // The simulated inventory is reset before any
                                                                       // station loses its device assignments.
                                                                       simDeviceInventory.ResetInventory();
                                                                       // Items is read when the callback runs, so only the
                                                                       // stations present at that moment are cleared.
                                                                       foreach (var station in stationModel.Stations.Items)
                                                                           stationModel.ClearStationDeviceAssignments(station.Id);
                                                                   });
        // The hardware and debug sections of the settings are passed separately, together with
        // both device models, so this panel reads and writes the shared settings objects directly.
        CustomHardwareSettings = new HardwareSettingsDebugViewVM(settings.Hardware, settings.Debug, forcePlateDevicesModel, pressurePadDevicesModel);
        PressureZeroSet     = new PressureZeroSetDebugViewVM(pressurePadDevicesModel);
        SensorPlate         = new SensorPlateVersionsVM(sensorPlateVersionModel, schedulers);
        Foresight           = new ForesightDebuggingVM(devicesToCaptureModel);
        GaldaRio         = new GaldaRioDebuggingVM(devicesToCaptureModel);
        // The stress test panel gets the capture, trigger, stack and analysis models, so it can
        // drive whole capture cycles through the same objects the main window uses.
        StressTesting       = new StressTestingVM(activeCaptureModel, analysisCaptureVM, captureModel, manualTriggerModel, sportActivityModel, stackModel, startCaptureModel, workModel, dataBoxesVM, _messageDialogService);
        MemoryStatus        = new MemoryStatusDebugViewVM();
        DataDump            = new DataDumpViewVM(workModel, analysisPlaybackModel, playbackModel, dataBoxesVM, stackVM, _messageDialogService);
        LaunchMonitor       = new LaunchMonitorDebugViewVM(devicesToCaptureModel, schedulers, settings);
        Capture             = new CaptureDebugViewVM(captureModel);
        DirectXDebug        = new DirectXDebugViewVM(settings.Debug);
        // This panel is injected rather than created here, and Dispose below does not release it.
        FeatureFlags        = featureFlagsViewVM;
        DataVisuals         = new DataVisualsDebugViewVM(settings);
        BufferedPlayback    = new BufferedPlaybackDebugVM(settings.Video.BufferedPlayback);
        BrokerListener      = new BrokerListenerDebugViewVM(brokerListenerService, schedulers);
        // Of all the panel properties, this is the only one with a public setter, so it can be
        // replaced after construction.
        ActiveVideoCaptureSources = new ActiveVideoCaptureSourcesViewVM(captureModel, shaderCompiler, settings.General, schedulers);
        AxioForce           = new AxioForceDebugViewVM(settings.Hardware.SensorPlate.AxioForce, axioForceDiagnostics);
    }

    public IActiveVideoCaptureSourcesViewVM ActiveVideoCaptureSources { get; set; }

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

    /// <inheritdoc />
    public IStressTestingVM StressTesting { get; }

    /// <inheritdoc />
    public IFeatureFlagsDebugViewVM FeatureFlags { get; }

    public IDataVisualsDebugViewVM DataVisuals { get; }

    public IBufferedPlaybackDebugVM BufferedPlayback { get; }

    public IBrokerListenerDebugViewVM BrokerListener { get; }

    /// <summary>Gets the Axio Force driver diagnostics panel.</summary>
    public IAxioForceDebugViewVM AxioForce { get; }

    /// <summary>
    /// The command is created on first access and cached in _windowClosingCommand, so every read
    /// returns the same instance.
    /// </summary>
    public ICommand WindowClosingCommand => _windowClosingCommand ??= ReactiveCommand.Create(WindowClosing);

    /// <inheritdoc/>
    public WindowStateInfo WindowState { get; set; }

    /// <summary>
    /// Only the five panels listed in the try block are disposed here. The other panels, and the
    /// injected FeatureFlags, are left as they are.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed) return;
        try
        {
            Capture.Dispose();
            StressTesting.Dispose();
            HardwareDebug.Dispose();
            PressureZeroSet.Dispose();
            BrokerListener.Dispose();
        }
        finally
        {
            // Runs even if a panel's Dispose throws, so a second call to Dispose returns early and
            // does not retry.
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Only sets the shared WindowStateInfo to closed and disposes nothing, so the view model can
    /// be shown again later.
    /// </summary>
    private void WindowClosing()
    {
        WindowState.IsOpen = false;
    }
}

/// <summary>
/// Holds no state of its own. Every toggle reads and writes the injected debug settings object,
/// which is why Dispose has nothing to release.
/// </summary>
public sealed class DirectXDebugViewVM : IDirectXDebugViewVM
{
    private readonly MotionCatalyst.Settings.Hardware.DebugSettings _settingsDebug;

    public DirectXDebugViewVM(MotionCatalyst.Settings.Hardware.DebugSettings settingsDebug)
    {
        _settingsDebug = settingsDebug ?? throw new ArgumentNullException(nameof(settingsDebug));
    }

    public void Dispose() { }

    /// <summary>
    /// The auto-property initializer makes one command per instance. The command asks SharpDX's
    /// ObjectTracker for objects that are still alive and logs a report to the video log only when
    /// at least one is found.
    /// </summary>
    public ICommand ReportLiveObject { get; } = ReactiveCommand.Create(() =>
    {
        if (ObjectTracker.FindActiveObjects().Count > 0)
            Log.Video.Error($"Detected active objects:\n{ObjectTracker.ReportActiveObjects()}");
    });

    /// <summary>
    /// The setter writes directly to the settings and this class raises no change notification, so
    /// the view sees the new value only through its own binding.
    /// </summary>
    public bool EnableDxDebug
    {
        get => _settingsDebug.EnableDxDebug;
        set => _settingsDebug.EnableDxDebug = value;
    }

    public bool EnableSharpDxLeakDetection
    {
        get => _settingsDebug.EnableSharpDxLeakDetection;
        set => _settingsDebug.EnableSharpDxLeakDetection = value;
    }
    
    public bool EnableDxReportLiveObjects
    {
        get => _settingsDebug.EnableDxReportLiveObjects;
        set => _settingsDebug.EnableDxReportLiveObjects = value;
    }
}

/// <summary>
/// Connection state comes from the device view model's IsConnected. The monitor and identifier come
/// from the device's data device.
/// </summary>
public abstract class DeviceStatusDebugViewForcePlateVM : DeviceStatusDebugViewVM
{
    protected DeviceStatusDebugViewForcePlateVM(IHardwareDeviceForcePlateVM deviceVM)
        : base(deviceVM.DataDevice.DataMonitor, deviceVM, deviceVM.WhenAnyValue(v => v.IsConnected), deviceVM.DataDevice.Identifier.Identifier)
    { }
}

/// <summary>
/// Unlike the force plate variant, this class takes its connection state from the data device's
/// IsConnected rather than from the device view model's. It also exposes the pad's calibration view
/// model.
/// </summary>
public sealed class DeviceStatusDebugViewPressurePadVM : DeviceStatusDebugViewVM, IDeviceStatusDebugViewPressurePadVM
{
    public DeviceStatusDebugViewPressurePadVM(IHardwareDevicePressurePadVM deviceVM) : base(deviceVM.DataDevice.DataMonitor, deviceVM, deviceVM.DataDevice.WhenAnyValue(v => v.IsConnected), deviceVM.DataDevice.Identifier.Identifier)
    {
        // Read once here, so the panel keeps the calibration view model the device held at
        // construction.
        PressurePadCalibrationVM = deviceVM.PressurePadCalibration;
    }

    public IPressurePadCalibrationVM PressurePadCalibrationVM { get; }
}

/// <summary>
/// Turns a hardware data monitor's events into bindable properties. Each sample batch triggers a
/// new random brush and a refresh of the three averages. Each duplicate timestamp event adds one to
/// a counter. All of these changes are moved onto the main thread scheduler.
/// </summary>
public abstract class DeviceStatusDebugViewVM : ReactiveObject, IDeviceStatusDebugViewVM
{
    private readonly IHardwareDeviceVM _deviceVM;
    private readonly MelraLin.Collect.Core.HardwareDataMonitor _monitor;
    /// <summary>
    /// Used only to pick the brush colour that changes with each sample batch.
    /// </summary>
    private readonly Random _random;

    private System.Windows.Media.Brush _dataMonitorColorBrush;

    /// <summary>
    /// Counts duplicate timestamp events from the monitor since this view model was created. It is
    /// only changed on the main thread.
    /// </summary>
    private uint _duplicateTimestampOccurrences;

    private readonly ObservableAsPropertyHelper<bool> _isConnectedProp;

    private bool _isDisposed;

    private readonly ObservableAsPropertyHelper<bool> _isEnabledProp;

    protected DeviceStatusDebugViewVM(MelraLin.Collect.Core.HardwareDataMonitor monitor,
                                      IHardwareDeviceVM deviceVM,
                                      IObservable<bool> isConnected,
                                      [DisallowNull] string deviceIdentifier)
    {
        _monitor = monitor;
        _deviceVM = deviceVM ?? throw new ArgumentNullException(nameof(deviceVM));
        _random = new Random();

        DeviceIdentifier = deviceIdentifier;

        // IsConnected follows the latest value from the observable passed in and raises a change
        // notification each time that value changes.
        _isConnectedProp = isConnected.ToProperty(this, vm => vm.IsConnected);
        // If reading IsEnabled fails, the error is logged and the sequence ends. IsEnabled then
        // keeps its last value and no error reaches ToProperty.
        _isEnabledProp   = deviceVM.WhenAnyValue(v => v.IsEnabled)
                                   .Catch((Exception e) =>
                                   {
                                       Log.VM.Error(e, "Error when determining the value of the IsEnabled property");
                                       return Observable.Empty<bool>();
                                   })
                                   .ToProperty(this, vm => vm.IsEnabled);

        // With no monitor, no handlers are attached, so the counter and the brush keep their
        // initial values.
        if (monitor != null)
        {
            monitor.DuplicateTimestampsDetected += MonitorOnDuplicateTimestampsDetected;
            monitor.SampleBatchReceived         += MonitorOnSampleBatchReceived;
        }
    }

    /// <summary>
    /// Detaches the handlers from the monitor and releases the two property helpers.
    /// </summary>
    public virtual void Dispose()
    {
        // Repeated calls return at once. The finally block marks the object disposed even if
        // detaching the handlers throws.
        if (_isDisposed) return;
        try
        {
            if (_monitor != null)
            {
                _monitor.DuplicateTimestampsDetected -= MonitorOnDuplicateTimestampsDetected;
                _monitor.SampleBatchReceived         -= MonitorOnSampleBatchReceived;
            }

            _isEnabledProp?.Dispose();
            _isConnectedProp.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// The three averages are computed by the monitor and are not stored here. Change notifications
    /// for them come only from MonitorOnSampleBatchReceived.
    /// </summary>
    public double AverageBatchesPerSecond => _monitor.AverageBatchesPerSecond;

    public double AverageSamplesPerBatch => _monitor.AverageSamplesPerBatch;

    public double AverageSamplesPerSecond => _monitor.AverageSamplesPerSecond;

    public System.Windows.Media.Brush DataMonitorColorBrush
    {
        get => _dataMonitorColorBrush;
        set => this.RaiseAndSetIfChanged(ref _dataMonitorColorBrush, value);
    }

    public string DeviceIdentifier { get; }

    public string DeviceTypeName => _deviceVM.DataDevice.DeviceTypeName;

    public uint DuplicateTimestampOccurrences
    {
        get => _duplicateTimestampOccurrences;
        set => this.RaiseAndSetIfChanged(ref _duplicateTimestampOccurrences, value);
    }

    public bool IsConnected => _isConnectedProp.Value;

    public bool IsEnabled
    {
        // Reads false when there is no property helper. The setter writes to the device view
        // model, and the new value comes back through the WhenAnyValue subscription rather than
        // being stored here.
        get => _isEnabledProp?.Value ?? false;
        set => _deviceVM.IsEnabled = value;
    }

    /// <summary>
    /// The monitor may raise this event off the UI thread, so the increment and its property change
    /// notification are scheduled on the main thread.
    /// </summary>
    private void MonitorOnDuplicateTimestampsDetected()
    {
        RxSchedulers.MainThreadScheduler.Schedule(() => DuplicateTimestampOccurrences++);
    }

    /// <summary>
    /// Each batch schedules one UI update. The colour changes with every batch, so a flickering
    /// swatch shows that data is arriving. The three averages are refreshed at the same time.
    /// </summary>
    private void MonitorOnSampleBatchReceived()
    {
        RxSchedulers.MainThreadScheduler.Schedule(() =>
        {
            // Three random bytes become red, green and blue, each from 0 to 255. For example, {12,
            // 200, 7} gives Color.FromRgb(12, 200, 7).
            var colorBytes = new byte[3];
            _random.NextBytes(colorBytes);
            DataMonitorColorBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(colorBytes[0], colorBytes[1], colorBytes[2]));

            this.RaisePropertyChanged(nameof(AverageSamplesPerSecond));
            this.RaisePropertyChanged(nameof(AverageSamplesPerBatch));
            this.RaisePropertyChanged(nameof(AverageBatchesPerSecond));
        });
    }
}

/// <summary>
/// Represents the view model for GaldaRio debugging operations.
/// </summary>
public sealed class GaldaRioDebuggingVM : ReactiveObject, IGaldaRioDebuggingVM
{
    /// <summary>
    /// Built with AsObservableList, so Items always reflects the receivers that are currently
    /// present. Dispose ends that subscription.
    /// </summary>
    private readonly DynamicData.IObservableList<MelraLin.Collect.GaldaRioNew.Receiver> _devices;

    private bool _isDisposed;
    private ICommand _uploadSampleFile;
    private ICommand _triggerFakeShot;
    private ICommand _arm;
    private ICommand _disarm;

    public GaldaRioDebuggingVM(DevicesToCaptureModel devicesToCaptureModel)
    {
        ArgumentNullException.ThrowIfNull(devicesToCaptureModel);
        // The list holds only receivers whose type tag is GaldaRioReceiver and whose Receiver
        // really is the GaldaRioNew type. That is why the cast in Transform cannot fail. The
        // list stays live, adding and dropping receivers as the launch monitor collection changes,
        // until Dispose.
        _devices = devicesToCaptureModel.LaunchMonitors.Connect()
                                        .Where(v => v.Identifier.Type == MelraLin.DomainModel.Collect.LaunchMonitor.LaunchMonitorTypeEnum.GaldaRioReceiver && v.Receiver is MelraLin.Collect.GaldaRioNew.Receiver)
                                        .Transform(v => (MelraLin.Collect.GaldaRioNew.Receiver)v.Receiver)
                                        .AsObservableList();
    }

    /// <summary>
    /// Each command is created on first access and cached, so bindings keep getting the same
    /// instance.
    /// </summary>
    public ICommand UploadSampleFile => _uploadSampleFile ??= ReactiveCommand.Create(OpenAndUploadSampleFile);

    public ICommand TriggerFakeShot => _triggerFakeShot ??= ReactiveCommand.Create(FakeTrigger);

    public ICommand Arm => _arm ??= ReactiveCommand.Create(ArmDevice);

    public ICommand Disarm => _disarm ??= ReactiveCommand.Create(DisarmDevice);

    /// <summary>Arms all GaldaRio receivers.</summary>
    private void ArmDevice()
    {
        // Works on Items as they are when the command runs. With no receivers present, the command
        // does nothing.
        foreach (var d in _devices.Items) d.Arm();
    }

    /// <summary>Disarms all GaldaRio receivers.</summary>
    private void DisarmDevice()
    {
        foreach (var d in _devices.Items) d.Disarm();
    }

    public void Dispose()
    {
        if (_isDisposed) return;
        try
        {
            // Stops the list from tracking the launch monitor collection. The receivers themselves
            // are not disposed.
            _devices.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Shows a modal file picker. Only a confirmed choice is uploaded, and the same path goes to
    /// every receiver.
    /// </summary>
    private void OpenAndUploadSampleFile()
    {
        // FilterIndex is 1-based, so 2 selects "All files (*.*)" as the initial filter. The using
        // declaration disposes the dialog when the method returns.
        using var openFileDialog = new System.Windows.Forms.OpenFileDialog
        {
            InitialDirectory = "c:\\",
            Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*",
            FilterIndex = 2,
            RestoreDirectory = true
        };

        // Cancelling or closing the dialog returns here before any receiver is touched.
        if (openFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            return;
        var fileName = openFileDialog.FileName;

        // Each receiver gets the same file name in list order. If one receiver throws, the
        // receivers after it are not reached.
        foreach (var d in _devices.Items)
            d.UploadSampleFile(fileName);
    }

    /// <summary>
    /// Asks every receiver in the list as it is now to produce a fake shot, in list order.
    /// </summary>
    private void FakeTrigger()
    {
        foreach (var d in _devices.Items)
            d.FakeTrigger();
    }
}
