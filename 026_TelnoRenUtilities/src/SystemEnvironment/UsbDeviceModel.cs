using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management;

namespace TelnoRen.Utilities.SystemEnvironment
{
    /// <summary>
    /// The USB devices plugged into this machine. The list is read by Refresh and kept until the
    /// next Refresh, so callers refresh before they look for a device.
    /// </summary>
    public class UsbDeviceModel
    {
        private readonly object _lock = new object();
        private ReadOnlyCollection<USBDeviceDescription> _connectedDevices =
            new List<USBDeviceDescription>().AsReadOnly();

        /// <summary>
        /// Reads the plug and play devices that sit on a USB bus.
        /// </summary>
        public void Refresh()
        {
            var devices = new List<USBDeviceDescription>();
            using (var searcher = new ManagementObjectSearcher("SELECT Name FROM Win32_PnPEntity WHERE PNPDeviceID LIKE 'USB%'"))
            using (var results = searcher.Get())
            {
                foreach (ManagementBaseObject device in results)
                {
                    using (device)
                    {
                        var name = device["Name"] as string;
                        if (!string.IsNullOrEmpty(name))
                            devices.Add(new USBDeviceDescription(name));
                    }
                }
            }

            lock (_lock)
            {
                _connectedDevices = devices.AsReadOnly();
            }
        }

        /// <summary>
        /// The devices found by the last Refresh; empty before the first one.
        /// </summary>
        public ReadOnlyCollection<USBDeviceDescription> GetConnectedUSBDevices()
        {
            lock (_lock)
            {
                return _connectedDevices;
            }
        }
    }
}
