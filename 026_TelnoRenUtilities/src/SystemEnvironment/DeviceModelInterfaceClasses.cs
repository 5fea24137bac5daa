/*
 * Sorts one injected sequence of DeviceInfo records into read-only lists by device interface
 * class, one property per class (USB device, serial port, disk, monitor, display adapter, network,
 * mouse, keyboard). Each getter keeps the devices whose DeviceInterfaceGuids contains that class's
 * GUID, and runs the filter again over _devices on every access. A device listing several
 * interface GUIDs therefore appears in several collections.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using static TelnoRen.Utilities.Interop.Devices.DeviceClasses;

namespace TelnoRen.Utilities.SystemEnvironment
{
    public class DeviceModelInterfaceClasses : IDeviceModelInterfaceClasses
    {
        /// <summary>
        /// Stored as passed in and enumerated again by every getter, so a lazy query behind it is
        /// re-evaluated on each property read.
        /// </summary>
        private readonly IEnumerable<DeviceInfo> _devices;

        public DeviceModelInterfaceClasses(IEnumerable<DeviceInfo> devices)
        {
            _devices = devices;
        }

        public ReadOnlyCollection<DeviceInfo> UsbDevices
        {
            get
            {
                // ToList fixes the matches at the time of the call, so a returned collection does
                // not change if _devices yields different items later; for example, a device with
                // both the UsbDevice and Disk GUIDs is returned here and by DiskDrives.
                return _devices.Where(d => d.DeviceInterfaceGuids.Contains(DeviceInterfaceClasses.UsbDevice.Guid))
                    .ToList().AsReadOnly();
            }
        }

        /// <summary>
        /// Matches only the SerialPort interface GUID.
        /// </summary>
        public ReadOnlyCollection<DeviceInfo> Ports
        {
            get
            {
                return
                    _devices.Where(d => d.DeviceInterfaceGuids.Contains(DeviceInterfaceClasses.SerialPort.Guid))
                        .ToList()
                        .AsReadOnly();
            }
        }

        public ReadOnlyCollection<DeviceInfo> DiskDrives
        {
            get
            {
                return _devices.Where(d => d.DeviceInterfaceGuids.Contains(DeviceInterfaceClasses.Disk.Guid)).ToList()
                    .AsReadOnly();
            }
        }

        public ReadOnlyCollection<DeviceInfo> Monitors
        {
            get
            {
                return
                    _devices.Where(d => d.DeviceInterfaceGuids.Contains(DeviceInterfaceClasses.Monitor.Guid))
                        .ToList()
                        .AsReadOnly();
            }
        }


        public ReadOnlyCollection<DeviceInfo> DisplayAdapters
        {
            get
            {
                return
                    _devices.Where(d => d.DeviceInterfaceGuids.Contains(DeviceInterfaceClasses.DisplayAdapter.Guid))
                        .ToList()
                        .AsReadOnly();
            }
        }

        public ReadOnlyCollection<DeviceInfo> NetworkAdapters
        {
            get
            {
                return
                    _devices.Where(d => d.DeviceInterfaceGuids.Contains(DeviceInterfaceClasses.Net.Guid)).ToList()
                        .AsReadOnly();
            }
        }

        public ReadOnlyCollection<DeviceInfo> Mice
        {
            get
            {
                return _devices.Where(d => d.DeviceInterfaceGuids.Contains(DeviceInterfaceClasses.Mouse.Guid)).ToList()
                    .AsReadOnly();
            }
        }

        public ReadOnlyCollection<DeviceInfo> Keyboards
        {
            get
            {
                return
                    _devices.Where(d => d.DeviceInterfaceGuids.Contains(DeviceInterfaceClasses.Keyboard.Guid)).ToList()
                        .AsReadOnly();
            }
        }
    }
}
