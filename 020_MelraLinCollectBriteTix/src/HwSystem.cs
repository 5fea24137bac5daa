/*
 * Exposes the BriteTix launch monitor to the hardware layer as one system of a single type. It
 * builds one ConnectivityService and hands that same object out both as the connectivity service
 * and as the receiver factory, so discovery and receiver creation share one device list.
 * Initialization goes through a dummy initializer, and availability follows that initializer's
 * Initialized flag.
 */
using System;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings.Hardware;
using ReactiveUI;

namespace MelraLin.Collect.BriteTix;

public sealed class HwSystem : IHardwareSystemLaunchMonitor, 
                               IHardwareSystemReceiver<LaunchMonitorTypeEnum, LaunchMonitorIdentifier, LaunchMonitorAddress, ILaunchMonitorReceiver>, 
                               IHardwareSystem<LaunchMonitorTypeEnum, LaunchMonitorIdentifier, LaunchMonitorAddress>, 
                               IDisposable,
                               MelraLin.MotionCatalyst.DomainModel.ISystemComponent
{
  private readonly ConnectivityService _connectivityService;
  private bool _isDisposed;

  /// <summary>
  /// The dummy initializer stands in for a real one, so IsAvailable depends only on it and not on
  /// any device being found.
  /// </summary>
  public IHardwareSystemInitializer Initializer { get; } = new HardwareSystemInitializerDummy();

  public LaunchMonitorTypeEnum[] Types { get; } = new LaunchMonitorTypeEnum[1]
  {
    LaunchMonitorTypeEnum.LaunchMonitor_BriteTix
  };

  public HwSystem(
    HardwareSettings hwSettings,
    DebugSettings debugSettings,
    IShouldSearchForLaunchMonitorDevicesService shouldSearchForLaunchMonitorDevices,
    ISchedulers schedulers)
  {
    ArgumentNullException.ThrowIfNull(hwSettings, nameof (hwSettings));
    ArgumentNullException.ThrowIfNull(debugSettings, nameof (debugSettings));
    this._connectivityService = new ConnectivityService(hwSettings, debugSettings, shouldSearchForLaunchMonitorDevices, schedulers);
  }

  public IHardwareSystemConnectivityService<LaunchMonitorTypeEnum, LaunchMonitorIdentifier, LaunchMonitorAddress> ConnectivityService => (IHardwareSystemConnectivityService<LaunchMonitorTypeEnum, LaunchMonitorIdentifier, LaunchMonitorAddress>) this._connectivityService;

  /// <summary>
  /// WhenAnyValue emits the current value first and then each change, so subscribers learn
  /// availability right away.
  /// </summary>
  public IObservable<bool> IsAvailable => this.Initializer.WhenAnyValue<IHardwareSystemInitializer, bool>((System.Linq.Expressions.Expression<Func<IHardwareSystemInitializer, bool>>) (x => x.Initialized));

  public void StartInitialization() => this.Initializer.Initialize();

  public MelraLin.MotionCatalyst.DomainModel.Collect.IHardwareSystemReceiverFactory<LaunchMonitorIdentifier, ILaunchMonitorReceiver> ReceiverFactory => (MelraLin.MotionCatalyst.DomainModel.Collect.IHardwareSystemReceiverFactory<LaunchMonitorIdentifier, ILaunchMonitorReceiver>) this._connectivityService;

  public void Dispose()
  {
    if (this._isDisposed)
      return;
    try
    {
      // Only the connectivity service is disposed. The flag is set in finally, so a second call
      // does nothing even if this call threw.
      this._connectivityService.Dispose();
    }
    finally
    {
      this._isDisposed = true;
    }
  }
}
