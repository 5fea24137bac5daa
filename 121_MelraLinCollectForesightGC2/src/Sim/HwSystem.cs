using MelraLin.Collect.Core;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MotionCatalyst.Settings.Hardware;
using ReactiveUI;

namespace MelraLin.Collect.ForesightGC2.Sim;

/// <summary>
/// Launch monitor hardware system for the GC2 simulator; owns the connectivity service and disposes
/// it.
/// </summary>
public sealed class HwSystem : 
    IHardwareSystemLaunchMonitor, ISystemComponent, IDisposable
{
    private readonly ConnectivityService _connectivityService;

    /// <summary>
    /// Gets the collection of launch monitor types supported by this system.
    /// </summary>
    /// <remarks>Use this property to determine which launch monitor types are available for selection or
    /// integration. The returned array reflects the supported devices at the time of
    /// access.</remarks>
    public LaunchMonitorTypeEnum[] Types { get; } =
        [
            LaunchMonitorTypeEnum.ForeSight_GC2
        ];

    private bool _isDisposed;

    public HwSystem(LaunchMonitorSettings lmSettings, DebugSettings debugSettings)
    {
        ArgumentNullException.ThrowIfNull(lmSettings);
        ArgumentNullException.ThrowIfNull(debugSettings);

        // The initializer must exist before the connectivity service, which receives it as its
        // concrete type.
        Initializer = new Initializer();

        _connectivityService = new ConnectivityService(
            (Initializer)this.Initializer,
            lmSettings,
            debugSettings);
    }

    public IHardwareSystemConnectivityService<LaunchMonitorTypeEnum, LaunchMonitorIdentifier, LaunchMonitorAddress>
        ConnectivityService => this._connectivityService;

    public IHardwareSystemInitializer Initializer { get; }

    /// <summary>
    /// Emits the current Initialized value and then every change, so subscribers see availability
    /// flip once the library loads.
    /// </summary>
    public IObservable<bool> IsAvailable => this.Initializer.WhenAnyValue(x => x.Initialized);

    public void StartInitialization() => this.Initializer.Initialize();

    /// <summary>
    /// The same connectivity service instance also serves as the receiver factory.
    /// </summary>
    public IHardwareSystemReceiverFactory<LaunchMonitorIdentifier, ILaunchMonitorReceiver> ReceiverFactory => this._connectivityService;

    /// <summary>
    /// Releases all resources used by the current instance of the class.
    /// </summary>
    /// <remarks>This method should be called when the instance is no longer needed to ensure that system
    /// resources are properly released. After calling Dispose, further use of the instance may result in unexpected
    /// behavior.</remarks>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            this._connectivityService.Dispose();
        }
        finally
        {
            // Set in finally so a throwing Dispose is not retried on a second call.
            _isDisposed = true;
        }
    }
}
