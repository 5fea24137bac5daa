/*
 * Assembles the NI force-plate hardware system. The constructor checks its three dependencies,
 * then builds one connectivity service that is both exposed as ConnectivityService and handed to
 * the streamer factory, so discovery and streaming share the same device list. Dispose tears down
 * that service before the base class.
 */
using System;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Time;
using MelraLin.Win32.SystemEnvironment;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Model;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Model.ProgramSettings.Hardware;

namespace MelraLin.Collect.NI;

public sealed class HardwareSystemNI
    : HardwareSystemBase<ForcePlateDeviceType, ForcePlateIdentifier, ForcePlateAddress>,
        IHardwareSystemForcePlate
{
    private bool _isDisposed;
    private readonly IForcePlateConnectivityService _connectivityService;

    public HardwareSystemNI(
        IWindowsDeviceModel windowsDeviceModel,
        HardwareSettings hardwareSettings,
        IPrecisionClockFactory clockFactory
    )
        : base(ForcePlateDeviceType.NI9237)
    {
        // All three arguments are checked before anything is built, so no null reaches the
        // connectivity service or the factory.
        if (windowsDeviceModel == null)
            throw new ArgumentNullException(nameof(windowsDeviceModel));
        if (hardwareSettings == null)
            throw new ArgumentNullException(nameof(hardwareSettings));
        if (clockFactory == null)
            throw new ArgumentNullException(nameof(clockFactory));

        // The connectivity service begins watching Windows devices as soon as it is constructed.
        _connectivityService = new HardwareSystemConnectivityServiceNI(windowsDeviceModel);
        Initializer = new HardwareSystemInitializerNI();
        StreamerFactory = new ForcePlateStreamerFactoryNI(
            hardwareSettings,
            clockFactory,
            _connectivityService
        );
    }

    public override IHardwareSystemConnectivityService<ForcePlateDeviceType, ForcePlateIdentifier, ForcePlateAddress>
        ConnectivityService => _connectivityService;

    public override IHardwareSystemInitializer Initializer { get; }
    public Core.IHardwareSystemStreamerFactory<ForcePlateIdentifier, IForcePlateStreamer> StreamerFactory { get; }

    public override void Dispose()
    {
        if (_isDisposed)
            return;
        // The finally block runs base disposal and sets the flag even if disposing the
        // connectivity service throws; later calls return early.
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
