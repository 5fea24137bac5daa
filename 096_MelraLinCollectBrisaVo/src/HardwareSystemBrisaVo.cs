/*
 * Builds the BrisaVo pressure-pad hardware system under the BrisaVo device type. It wires an
 * initializer, a connectivity service and a streamer factory, and the factory shares that same
 * connectivity service. This class owns the connectivity service and disposes it before the base,
 * and only once.
 */
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Win32.SystemEnvironment;
using MelraLin.Utils.Rx;
using TelnoRen.Utilities.Time;

namespace MelraLin.Collect.BrisaVo;

public sealed class HardwareSystemBrisaVo :
    HardwareSystemBase<
        TelnoRen.Collect.HardwareVersions.PressurePadDeviceType,
        PressurePadIdentifier,
        PressurePadAddress>,
    IHardwareSystemPressurePad,
    IHardwareSystemStreamer<
        TelnoRen.Collect.HardwareVersions.PressurePadDeviceType,
        PressurePadIdentifier,
        PressurePadAddress,
        IPressurePadStreamer>,
    IDisposable
{
    private readonly HardwareSystemConnectivityServiceBrisaVo _connectivityService;
    private bool _isDisposed;

    public HardwareSystemBrisaVo(
        IWindowsDeviceModel windowsDeviceModel,
        IPrecisionClockFactory clockFactory,
        ISchedulers schedulerProvider,
        IBrisaVoPlatePairs platePairs = null
    ) : base(TelnoRen.Collect.HardwareVersions.PressurePadDeviceType.BrisaVo)
    {
        // Only these two are checked. The optional platePairs argument defaults to null and goes
        // straight to the connectivity service.
        ArgumentNullException.ThrowIfNull(windowsDeviceModel);
        ArgumentNullException.ThrowIfNull(clockFactory);

        Initializer = new HardwareSystemInitializerBrisaVo();
        _connectivityService = new HardwareSystemConnectivityServiceBrisaVo(
            windowsDeviceModel,
            schedulerProvider,
            null,
            platePairs
        );

        // Handing the factory the same connectivity instance means streamers are built only for
        // identifiers that this service can resolve to an address.
        StreamerFactory = new PressurePadStreamerFactoryBrisaVo(
            clockFactory,
            _connectivityService
        );
    }

    public override IHardwareSystemConnectivityService<
        TelnoRen.Collect.HardwareVersions.PressurePadDeviceType,
        PressurePadIdentifier,
        PressurePadAddress
    > ConnectivityService => _connectivityService;

    public override IHardwareSystemInitializer Initializer { get; }

    public Core.IHardwareSystemStreamerFactory<
        PressurePadIdentifier,
        IPressurePadStreamer
    > StreamerFactory { get; }

    public override void Dispose()
    {
        // A repeated call returns here and does nothing.
        if (_isDisposed)
        {
            return;
        }

        // The finally block still runs base.Dispose and sets the flag when disposing the
        // connectivity service throws. That exception still propagates, and later calls return
        // early.
        try
        {
            _connectivityService.Dispose();
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }
}
