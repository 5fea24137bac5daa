using System;

namespace TelnoRen.Utilities.SystemEnvironment
{
    /// <summary>
    /// Watches the devices of this machine: raises UsbDeviceAdded and UsbDeviceRemoved when a USB
    /// device is plugged in or out, and keeps the devices it monitors grouped by setup class.
    /// </summary>
    public interface IWindowsDeviceModel
    {
        event EventHandler<DeviceChangedEventArgs> UsbDeviceAdded;
        event EventHandler<DeviceChangedEventArgs> UsbDeviceRemoved;

        /// <summary>
        /// The monitored devices grouped by device setup class (Ports, UsbControllers, ...).
        /// </summary>
        IDeviceModelSetupClasses MonitoredDevicesByType { get; }
    }
}
