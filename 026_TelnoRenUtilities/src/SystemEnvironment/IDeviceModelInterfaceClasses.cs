/*
 * Groups a device list by device interface class, from USB devices to keyboards, with each group a
 * read-only collection of DeviceInfo that callers can read but not change.
 */
using System.Collections.ObjectModel;

namespace TelnoRen.Utilities.SystemEnvironment
{
    /// <summary>
    /// A device list grouped by device interface class.
    /// </summary>
    public interface IDeviceModelInterfaceClasses
    {
        ReadOnlyCollection<DeviceInfo> UsbDevices { get; }
        ReadOnlyCollection<DeviceInfo> Ports { get; }
        ReadOnlyCollection<DeviceInfo> DiskDrives { get; }
        ReadOnlyCollection<DeviceInfo> Monitors { get; }
        ReadOnlyCollection<DeviceInfo> DisplayAdapters { get; }
        ReadOnlyCollection<DeviceInfo> NetworkAdapters { get; }
        ReadOnlyCollection<DeviceInfo> Mice { get; }
        ReadOnlyCollection<DeviceInfo> Keyboards { get; }
    }
}
