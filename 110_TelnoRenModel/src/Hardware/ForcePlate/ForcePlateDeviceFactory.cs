/*
 * Builds one force plate device per identifier, handing each the connectivity model, the hardware
 * section of the settings and the schedulers held by the factory.
 */
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.ForcePlate;
using MelraLin.Utils.Rx;
using MotionCatalyst.Settings;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Hardware.ForcePlate;

public sealed class ForcePlateDeviceFactory(
    ISettingsModel settings,
    IForceDeviceConnectivityModel deviceConnectivityModel,
    ISchedulers? schedulers
) : IHardwareDeviceFactory<ForcePlateIdentifier, IForcePlateDevice>
{
    /// <summary>
    /// Each constructor argument is checked here, so a null one throws when the factory is built
    /// rather than on the first Create call.
    /// </summary>
    private readonly ISettingsModel _settings = settings ?? throw new ArgumentNullException(nameof(settings));

    private readonly IForceDeviceConnectivityModel _deviceConnectivityModel =
        deviceConnectivityModel ?? throw new ArgumentNullException(nameof(deviceConnectivityModel));

    private readonly ISchedulers _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));

    public IForcePlateDevice Create(ForcePlateIdentifier id)
    {
        return new ForcePlateDevice(id, _deviceConnectivityModel, _settings.Hardware, _schedulers);
    }
}
