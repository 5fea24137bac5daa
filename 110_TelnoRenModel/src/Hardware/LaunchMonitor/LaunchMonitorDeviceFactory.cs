/*
 * Creates a launch monitor device for a given identifier, passing it the connectivity model, the
 * hardware settings and the service that decides whether to search for launch monitors. All three
 * dependencies are checked once at construction, so a null one throws there.
 */
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.Collect.LaunchMonitor;
using MotionCatalyst.Settings;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Hardware.LaunchMonitor;

public class LaunchMonitorDeviceFactory(
    ISettingsModel settings,
    ILaunchMonitorDeviceConnectivityModel deviceConnectivityModel,
    ShouldSearchForLaunchMonitorDevicesService shouldSearchForLaunchMonitorDevicesService
) : IHardwareDeviceFactory<LaunchMonitorIdentifier, ILaunchMonitorDevice>
{
    private readonly ISettingsModel _settings = settings ?? throw new ArgumentNullException(nameof(settings));

    private readonly ILaunchMonitorDeviceConnectivityModel _deviceConnectivityModel =
        deviceConnectivityModel ?? throw new ArgumentNullException(nameof(deviceConnectivityModel));

    private readonly ShouldSearchForLaunchMonitorDevicesService _shouldSearchForLaunchMonitorDevicesService =
        shouldSearchForLaunchMonitorDevicesService ?? throw new ArgumentNullException(nameof(shouldSearchForLaunchMonitorDevicesService));

    public ILaunchMonitorDevice Create(LaunchMonitorIdentifier id)
    {
        // _settings.Hardware is read on each call, so each device gets the hardware settings
        // object current at its creation.
        return new LaunchMonitorDevice(id, _deviceConnectivityModel, _settings.Hardware, _shouldSearchForLaunchMonitorDevicesService);
    }
}
