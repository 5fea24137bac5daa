/*
 * Builds a force plate hardware system that replays samples from a data source instead of real
 * hardware. The constructor registers a single device with a random serial number in a fake
 * connectivity service and uses a dummy initializer. It also supplies a streamer factory whose
 * streamers read the same data source for whatever identifier they are created with. IsAvailable
 * mirrors the initializer's Initialized property, which StartInitialization drives by calling
 * Initialize. Disposing releases the connectivity service.
 */
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Calibration;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using ReactiveUI;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Utilities.Time;

namespace MelraLin.Collect.ForcePlate;

public sealed class HardwareSystemForcePlateFromData : IHardwareSystemForcePlate
{
    readonly HardwareSystemConnectivityServiceForcePlateFake _connectivityService;
    bool                                                     _isDisposed;

    public HardwareSystemForcePlateFromData(DataSource<RawForceSample> data,
                                            ForcePlateDeviceType       deviceType,
                                            IPrecisionClockFactory     clockFactory,
                                            IPrecisionTimerFactory     timerFactory)
    {
        ArgumentNullException.ThrowIfNull(data);
        ArgumentNullException.ThrowIfNull(clockFactory);

        // User serial number is randomly assigned in order to account for the
        // possiblity of using multiple replay devices at once
        var             userSerialNo   = Guid.NewGuid().ToString();
        Types = [deviceType];
        Initializer = new HardwareSystemInitializerDummy();
        // Every streamer built here shares the same data source and the same clock and timer
        // factories, and zeroes with ZeroLevelMethod.Minimum.
        StreamerFactory = new HardwareSystemStreamerFactoryGeneric<ForcePlateIdentifier, IForcePlateStreamer>(id
            => new ForcePlateStreamerDataDriven(id, data, clockFactory, timerFactory, ZeroLevelMethod.Minimum));

        // The address is a fixed label, so only the GUID-based serial in the identifier tells two
        // replay instances apart.
        var             connectionInfo = new ForcePlateConnectionInfo(deviceType, new ForcePlateIdentifier(userSerialNo, deviceType), new ForcePlateAddress("Fake device address", deviceType));
        var             connectivityInfos = new[]
                                            {
                                                connectionInfo,
                                            };
        _connectivityService
            = new HardwareSystemConnectivityServiceForcePlateFake(deviceType, [.. connectivityInfos]);
    }

    public IHardwareSystemConnectivityService<ForcePlateDeviceType, ForcePlateIdentifier, ForcePlateAddress> ConnectivityService
        => _connectivityService;

    public IHardwareSystemInitializer Initializer { get; }

    public IObservable<bool> IsAvailable => Initializer.WhenAnyValue(x => x.Initialized);

    public void StartInitialization() { Initializer.Initialize(); }

    public Core.IHardwareSystemStreamerFactory<ForcePlateIdentifier, IForcePlateStreamer> StreamerFactory { get; }

    public ForcePlateDeviceType[] Types { get; }

    public void Dispose()
    {
        if (_isDisposed) return;

        // Only the connectivity service is disposed here. The flag is set even if that disposal
        // throws, so later calls return immediately.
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
