/*
 * Exposes a pressure-pad hardware system by bundling an injected connectivity service and streamer
 * factory with the device types it handles. Availability follows the initializer's Initialized
 * flag, which StartInitialization drives through Initialize.
 */
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel;
using ReactiveUI;
using System;
using System.Reactive.Linq;
using TelnoRen.Collect.HardwareVersions;

namespace MelraLin.Collect.Core.PressurePad;

public sealed class HardwareSystemPressurePad : IHardwareSystemPressurePad
{
    private readonly IPressurePadConnectivityService _connectivityService;

    public HardwareSystemPressurePad(
        IPressurePadConnectivityService connectivityService,
        IPressurePadStreamerFactory streamerFactory,
        params PressurePadDeviceType[] types)
    {
        _connectivityService = connectivityService ?? throw new ArgumentNullException(nameof(connectivityService));
        StreamerFactory = streamerFactory ?? throw new ArgumentNullException(nameof(streamerFactory));
        // With params, leaving out the types gives an empty array; only an explicit null array
        // throws here.
        Types = types ?? throw new ArgumentNullException(nameof(types));
    }

    /// <summary>
    /// Returns the stored service typed as the generic connectivity interface.
    /// </summary>
    public IHardwareSystemConnectivityService<PressurePadDeviceType, PressurePadIdentifier, PressurePadAddress> ConnectivityService => _connectivityService;

    public IHardwareSystemInitializer Initializer { get; } = new HardwareSystemInitializerDummy();

    /// <summary>
    /// WhenAnyValue emits the current Initialized value on subscription, then each later change.
    /// </summary>
    public IObservable<bool> IsAvailable => Initializer.WhenAnyValue(x => x.Initialized);

    public void StartInitialization() => Initializer.Initialize();

    public IHardwareSystemStreamerFactory<PressurePadIdentifier, IPressurePadStreamer> StreamerFactory { get; }

    public PressurePadDeviceType[] Types { get; }

    public void Dispose()
    {
    }
}
