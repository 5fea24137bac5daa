/*
 * Assembles the T7 pressure pad hardware system from three parts. The initializer always succeeds.
 * The connectivity service tracks which pads are plugged in, and this class owns it. The streamer
 * factory opens data streams for a chosen pad. Only the connectivity service is disposed here
 * before base disposal.
 */
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Rx;
using MelraLin.Win32.SystemEnvironment;
using MotionCatalyst.Settings.Hardware;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Utilities.Time;

namespace MelraLin.Collect.T7;

public sealed class HardwareSystemBodiTrak : HardwareSystemBase<PressurePadDeviceType, PressurePadIdentifier, PressurePadAddress>,
    IHardwareSystemPressurePad
{
    private readonly HardwareSystemConnectivityServiceBodiTrak _connectivityService;

    private bool _isDisposed;

    public HardwareSystemBodiTrak(
        IWindowsDeviceModel windowsDeviceModel,
        IPrecisionClockFactory clockFactory,
        HardwareSettings hardwareSettings,
        ISchedulers schedulerProvider)
        : base(PressurePadDeviceType.T7)
    {
        // Only this argument is checked here. clockFactory and hardwareSettings are null-checked
        // by the PressurePadStreamerFactoryBodiTrak constructor.
        ArgumentNullException.ThrowIfNull(windowsDeviceModel);

        Initializer = new HardwareSystemInitializerBodiTrak();

        _connectivityService = new HardwareSystemConnectivityServiceBodiTrak(windowsDeviceModel, schedulerProvider);

        StreamerFactory = new PressurePadStreamerFactoryBodiTrak(clockFactory, hardwareSettings);
    }

    public override IHardwareSystemConnectivityService<PressurePadDeviceType, PressurePadIdentifier, PressurePadAddress>
        ConnectivityService => _connectivityService;

    public override IHardwareSystemInitializer Initializer { get; }

    public Core.IHardwareSystemStreamerFactory<PressurePadIdentifier, IPressurePadStreamer> StreamerFactory { get; }

    /// <summary>
    /// Calling this more than once is harmless. base.Dispose runs even if disposing the
    /// connectivity service throws. The flag is set only afterwards, so a throwing base leaves
    /// Dispose callable again.
    /// </summary>
    public override void Dispose()
    {
        if (_isDisposed) return;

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
