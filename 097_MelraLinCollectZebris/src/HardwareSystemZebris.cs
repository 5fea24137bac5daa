/*
 * Assembles the Zebris pressure-pad hardware system from three parts built in the constructor: an
 * initializer that reports success at once, a connectivity service that lists matching Windows
 * devices, and a factory that makes streamers for identifiers. The system owns the connectivity
 * service and disposes it before its base.
 */
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Utils.Rx;
using MelraLin.Win32.SystemEnvironment;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities.Time;

namespace MelraLin.Collect.Zebris;

public sealed class HardwareSystemZebris :
    HardwareSystemBase<
        PressurePadDeviceType,
        PressurePadIdentifier,
        PressurePadAddress>,
    IHardwareSystemPressurePad
{
    #region Fields

    private readonly HardwareSystemConnectivityServiceZebris _connectivityService;
    private bool _isDisposed;

    #endregion Fields

    #region Constructors

    public HardwareSystemZebris(
        IWindowsDeviceModel windowsDeviceModel,
        IPrecisionClockFactory clockFactory,
        IApplicationModel applicationModel,
        ISchedulers schedulerProvider)
        : base(PressurePadDeviceType.Zebris)
    {
        Initializer = new HardwareSystemInitializerZebris();

        // Kept in a concrete-typed field so Dispose can release it; the ConnectivityService
        // property hands out the same instance through the generic interface.
        _connectivityService = new HardwareSystemConnectivityServiceZebris(
            windowsDeviceModel,
            schedulerProvider);

        // The clock factory and application model are passed on to the streamers this factory
        // creates.
        StreamerFactory = new PressurePadStreamerFactoryZebris(
            clockFactory, applicationModel);
    }

    #endregion Constructors

    #region Destructor

    public override void Dispose()
    {
        // Makes Dispose idempotent; _isDisposed is set in finally, so even a throwing service
        // dispose still counts as done.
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
            // Dispose the base last.
            base.Dispose();

            _isDisposed = true;
        }
    }

    #endregion Destructor

    #region Properties

    public override IHardwareSystemConnectivityService<
        PressurePadDeviceType,
        PressurePadIdentifier,
        PressurePadAddress>
        ConnectivityService => _connectivityService;

    public override IHardwareSystemInitializer Initializer { get; }

    public
        Core.IHardwareSystemStreamerFactory<
            PressurePadIdentifier,
            IPressurePadStreamer>
        StreamerFactory
    {
        get;
    }

    #endregion Properties
}
