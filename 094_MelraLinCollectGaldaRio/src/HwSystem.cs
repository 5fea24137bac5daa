/*
 * Presents the GaldaRio launch monitor as a hardware system of a single type. One
 * ConnectivityService, built from the constructor's settings and services, serves as both the
 * connectivity service and the receiver factory, and this class owns it and disposes it.
 * Initialization goes through HardwareSystemInitializerDummy, and IsAvailable follows that
 * initializer's Initialized property.
 */
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings.Hardware;
using ReactiveUI;

namespace MelraLin.Collect.GaldaRio;

public sealed class HwSystem(
    HardwareSettings hwSettings,
    DebugSettings debugSettings,
    IShouldSearchForLaunchMonitorDevicesService shouldSearchForLaunchMonitorDevices,
    ISchedulers schedulers):
    IHardwareSystemLaunchMonitor,
    ISystemComponent {
    /// <summary>
    /// This single instance is returned by both ConnectivityService and ReceiverFactory.
    /// </summary>
    readonly ConnectivityService _connectivityService = new(
        hardwareSettings: hwSettings,
        debugSettings: debugSettings,
        shouldSearchForLaunchMonitorDevices: shouldSearchForLaunchMonitorDevices,
        schedulers: schedulers);

    bool _isDisposed;

    public IHardwareSystemInitializer Initializer { get; } = new HardwareSystemInitializerDummy();

    public LaunchMonitorTypeEnum[] Types { get; } = [LaunchMonitorTypeEnum.GaldaRio];

    public IHardwareSystemConnectivityService<LaunchMonitorTypeEnum, LaunchMonitorIdentifier, LaunchMonitorAddress> ConnectivityService => _connectivityService;

    /// <summary>
    /// The observable is built from Initializer on each access and tracks changes to its
    /// Initialized value.
    /// </summary>
    public IObservable<bool> IsAvailable => Initializer.WhenAnyValue(x => x.Initialized);

    public void StartInitialization() {
        Initializer.Initialize();
    }

    public IHardwareSystemReceiverFactory<LaunchMonitorIdentifier, ILaunchMonitorReceiver> ReceiverFactory => _connectivityService;

    /// <summary>
    /// Repeated calls are ignored. The flag is set in finally, so even if the service's Dispose
    /// throws, later calls return at once.
    /// </summary>
    public void Dispose() {
        if (_isDisposed) {
            return;
        }

        try {
            _connectivityService.Dispose();
        }
        finally {
            _isDisposed = true;
        }
    }
}
