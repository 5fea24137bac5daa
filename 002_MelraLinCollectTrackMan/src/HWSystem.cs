/*
 * Packages one TrackMan ConnectivityService as a launch monitor hardware system, exposing that
 * same instance as both its connectivity service and its receiver factory. Initialization and
 * availability are delegated to a dummy initializer, and disposal releases the connectivity
 * service once.
 */
namespace MelraLin.Collect.TrackMan;

using System;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using global::MotionCatalyst.Settings.Hardware;
using ReactiveUI;

using MelraLin.Utils.Rx;

/// <summary>
/// Represents a HwSystem for TrackMan LaunchMonitors.
/// </summary>
public sealed class HwSystem : IHardwareSystemLaunchMonitor
{
    private readonly ConnectivityService _connectivityService;
    private bool _isDisposed;

    public IHardwareSystemInitializer Initializer { get; } = new HardwareSystemInitializerDummy();

    public LaunchMonitorTypeEnum[] Types { get; } = new[] { LaunchMonitorTypeEnum.TrackMan };

    public HwSystem(HardwareSettings hwSettings, IShouldSearchForLaunchMonitorDevicesService shouldSearchForLaunchMonitorDevices, ISchedulers schedulers)
    {
        // shouldSearchForLaunchMonitorDevices is checked for null by the ConnectivityService
        // constructor.
        ArgumentNullException.ThrowIfNull(hwSettings);

        _connectivityService = new ConnectivityService(hwSettings, shouldSearchForLaunchMonitorDevices, schedulers);
    }

    public IHardwareSystemConnectivityService<LaunchMonitorTypeEnum, LaunchMonitorIdentifier, LaunchMonitorAddress> ConnectivityService => _connectivityService;

    /// <summary>
    /// Emits the initializer's current Initialized value, then each change to it.
    /// </summary>
    public IObservable<bool> IsAvailable => Initializer.WhenAnyValue(x => x.Initialized);

    public void StartInitialization()
    {
        // Only forwards to the dummy initializer; no TrackMan-specific setup happens here.
        Initializer.Initialize();
    }

    public IHardwareSystemReceiverFactory<LaunchMonitorIdentifier, ILaunchMonitorReceiver> ReceiverFactory => _connectivityService;

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _connectivityService.Dispose();
        }
        finally
        {
            // The flag is set even if disposal throws, so a later call does not retry it.
            _isDisposed = true;
        }
    }
}
