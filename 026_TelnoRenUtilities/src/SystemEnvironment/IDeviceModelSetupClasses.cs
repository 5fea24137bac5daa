/*
 * Groups a device list by device setup class, with each group a read-only collection of
 * DeviceInfo; IWindowsDeviceModel.MonitoredDevicesByType hands out this grouping.
 */
using System.Collections.ObjectModel;

namespace TelnoRen.Utilities.SystemEnvironment
{
    /// <summary>
    /// A device list grouped by device setup class.
    /// </summary>
    public interface IDeviceModelSetupClasses
    {
        /// <summary>
        /// Ports, DiskDrives, DisplayAdapters, NetworkAdapters, Keyboards and Monitors share names
        /// with the interface-class grouping, but they are grouped by setup class here, so the two
        /// lists need not match.
        /// </summary>
        ReadOnlyCollection<DeviceInfo> Ports { get; }
        ReadOnlyCollection<DeviceInfo> DiskDrives { get; }
        ReadOnlyCollection<DeviceInfo> DisplayAdapters { get; }
        ReadOnlyCollection<DeviceInfo> NetworkAdapters { get; }
        ReadOnlyCollection<DeviceInfo> Keyboards { get; }
        ReadOnlyCollection<DeviceInfo> MiceAndPointingDevices { get; }
        ReadOnlyCollection<DeviceInfo> ImagingDevices { get; }
        ReadOnlyCollection<DeviceInfo> DvdAndCdRomDrives { get; }
        ReadOnlyCollection<DeviceInfo> SoundVideoAndGameControllers { get; }
        ReadOnlyCollection<DeviceInfo> Monitors { get; }
        ReadOnlyCollection<DeviceInfo> SystemDevices { get; }
        ReadOnlyCollection<DeviceInfo> UsbControllers { get; }
        ReadOnlyCollection<DeviceInfo> OtherDevices { get; }
    }
}
