/*
 * Bundles USB launch-monitor support into one hardware system. The constructor creates a single
 * initializer and passes it to a connectivity service, which also acts as the receiver factory.
 * Availability follows the initializer's Initialized value, StartInitialization triggers
 * initialization, and Dispose releases the service once.
 */
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using ReactiveUI;

namespace MelraLin.Collect.ForesightGC2.Usb;

public sealed class HwSystem : IHardwareSystemLaunchMonitor
{
    private readonly ConnectivityService _connectivityService;

    private bool _isDisposed;

    public LaunchMonitorTypeEnum[] Types { get; } = [LaunchMonitorTypeEnum.GCQuad];

    public HwSystem()
    {
        Initializer = new Initializer();
        // The cast holds because Initializer was assigned a concrete Initializer on the line
        // above.
        _connectivityService = new ConnectivityService((Initializer)Initializer);
    }

    public IHardwareSystemConnectivityService<
        LaunchMonitorTypeEnum,
        LaunchMonitorIdentifier,
        LaunchMonitorAddress
    > ConnectivityService => _connectivityService;

    public IHardwareSystemInitializer Initializer { get; }

    /// <summary>
    /// ReactiveUI's WhenAnyValue emits the current value first and then each change.
    /// </summary>
    public IObservable<bool> IsAvailable => Initializer.WhenAnyValue(x => x.Initialized);

    public void StartInitialization() => Initializer.Initialize();

    public IHardwareSystemReceiverFactory<
        LaunchMonitorIdentifier,
        ILaunchMonitorReceiver
    > ReceiverFactory => _connectivityService;

    public void Dispose()
    {
        if (_isDisposed)
            return;

        try
        {
            _connectivityService.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
