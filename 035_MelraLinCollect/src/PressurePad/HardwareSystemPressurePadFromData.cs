/*
 * Assembles a pressure pad hardware system around one fake device whose samples come from a
 * supplied data source. The constructor wires a dummy initializer, a streamer factory that builds
 * data-driven streamers replaying that source, and a fake connectivity service holding a single
 * connection record. Availability tracks the initializer's Initialized property, and
 * StartInitialization is what runs that initializer. Disposal releases the connectivity service
 * once.
 */
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using ReactiveUI;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Utilities.Time;
using Versions = MelraLin.Collect.Core.PressurePad.Versions;
using IPressurePadLayout = MelraLin.Collect.Core.PressurePad.IPressurePadLayout;

namespace MelraLin.Collect.PressurePad;

/// <summary>
///     A hardware system for pressure pads used in dependency-injection mode to support a synthetic data file/fake device
///     for the UI/
/// </summary>
public sealed class HardwareSystemPressurePadFromData : IHardwareSystemPressurePad
{
    private readonly HardwareSystemConnectivityServicePressurePadFake _connectivityService;
    private bool _isDisposed;

    public HardwareSystemPressurePadFromData(
        PressurePadIdentifier? identifier,
        Versions.PressurePadVersion pressurePadVersion,
        IPressurePadLayout pressurePadLayout,
        DataSource<RawPressureSample> data,
        IPrecisionClockFactory clockFactory,
        IPrecisionTimerFactory timerFactory)
    {
        // Only the data source and clock factory are checked here; a null identifier is allowed
        // and replaced below.
        ArgumentNullException.ThrowIfNull(data);
        ArgumentNullException.ThrowIfNull(clockFactory);

        var deviceType = pressurePadVersion.MeasurementDeviceType;

        Initializer = new HardwareSystemInitializerDummy();

        Types =
            [
                deviceType
            ];
        // Every streamer the factory creates shares the same captured data source, clocks and
        // device type, and differs only in the identifier passed in.
        StreamerFactory =
            new HardwareSystemStreamerFactoryGeneric<PressurePadIdentifier, IPressurePadStreamer>(id =>
                new PressurePadStreamerDataDriven(deviceType, data, id, clockFactory, timerFactory));
        // Without a given identifier, a mock one is built from the version and layout with index
        // 0.
        identifier = identifier ?? MockPressurePadIdentifierFactory.CreateIdentifier(pressurePadVersion, pressurePadLayout, 0);
        var connectionInfo = new PressurePadConnectionInfo(deviceType,
            identifier,
            new PressurePadAddress("Fake device address", deviceType));
        _connectivityService = new HardwareSystemConnectivityServicePressurePadFake(deviceType, connectionInfo);
    }

    /// <summary>
    /// Builds a random numeric string and tags it by hardware generation: a draw of 12345 gives
    /// "12345-6.0" for version 06, "12345-7.0" for versions 10, 11 and 12, and plain "12345" for
    /// any other version.
    /// </summary>
    private string CreateFakeIdentifier(PressurePadDeviceType deviceType,
        Versions.PressurePadVersion pressurePadVersion)
    {
        var identifier = Random.Shared.Next().ToString();

        return pressurePadVersion switch
        {
            Versions.PressurePadVersion06_SensorEdge_BalancePlate2_980By500 => $"{identifier}-6.0",

            Versions.PressurePadVersion10_SensorEdge_BalancePlate3_986By505 or
                Versions.PressurePadVersion11_SensorEdge_BalancePlate3s or
                Versions.PressurePadVersion12_SensorEdge_BalancePlate3XL => $"{identifier}-7.0",

            _ => identifier
        };
    }

    public IHardwareSystemConnectivityService<PressurePadDeviceType, PressurePadIdentifier, PressurePadAddress>
        ConnectivityService => _connectivityService;

    public IHardwareSystemInitializer Initializer { get; }
    /// <summary>
    /// WhenAnyValue emits the current Initialized value on subscription and then each change.
    /// </summary>
    public IObservable<bool> IsAvailable => Initializer.WhenAnyValue(x => x.Initialized);

    public void StartInitialization()
    {
        Initializer.Initialize();
    }

    public Core.IHardwareSystemStreamerFactory<PressurePadIdentifier, IPressurePadStreamer> StreamerFactory { get; }

    public PressurePadDeviceType[] Types { get; }

    public void Dispose()
    {
        // The flag is set in finally, so a disposal that throws is not retried on a second call.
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
