using System;

namespace TelnoRen.Utilities.SystemEnvironment
{
    /// <summary>
    /// The device that was added or removed, passed with IWindowsDeviceModel.UsbDeviceAdded and
    /// UsbDeviceRemoved.
    /// </summary>
    public class DeviceChangedEventArgs : EventArgs
    {
        public DeviceChangedEventArgs(DeviceInfo device)
        {
            Device = device;
        }

        public DeviceInfo Device { get; private set; }
    }
}
