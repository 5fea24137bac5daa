/*
 * Sorts a supplied device sequence into categories by matching each device's ClassGuid against a
 * known setup class GUID. The sequence is kept as given and filtered again on every property read,
 * and each read builds a new read-only list. A device whose ClassGuid matches none of the listed
 * classes shows up in no property.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using static TelnoRen.Utilities.Interop.Devices.DeviceClasses;

namespace TelnoRen.Utilities.SystemEnvironment
{
    public class DeviceModelSetupClasses : IDeviceModelSetupClasses
    {
        /// <summary>
        /// Not copied, so a deferred query passed in runs again on each property read. Later
        /// changes to its source are reflected, and every read costs a pass over all devices.
        /// </summary>
        private readonly IEnumerable<DeviceInfo> _devices;

        public DeviceModelSetupClasses(IEnumerable<DeviceInfo> devices)
        {
            _devices = devices;
        }

        public ReadOnlyCollection<DeviceInfo> Ports
        {
            // Exact GUID equality decides membership, and no match gives an empty collection
            // rather than null. The list is built per call, so holding on to it gives a snapshot.
            get { return _devices.Where(d => d.ClassGuid == DeviceSetupClasses.Ports.Guid).ToList().AsReadOnly(); }
        }
        public ReadOnlyCollection<DeviceInfo> DiskDrives
        {
            get { return _devices.Where(d => d.ClassGuid == DeviceSetupClasses.DiskDrive.Guid).ToList().AsReadOnly(); }
        }
        public ReadOnlyCollection<DeviceInfo> DisplayAdapters
        {
            get { return _devices.Where(d => d.ClassGuid == DeviceSetupClasses.Display.Guid).ToList().AsReadOnly(); }
        }
        public ReadOnlyCollection<DeviceInfo> NetworkAdapters
        {
            get { return _devices.Where(d => d.ClassGuid == DeviceSetupClasses.Net.Guid).ToList().AsReadOnly(); }
        }
        public ReadOnlyCollection<DeviceInfo> Keyboards
        {
            get { return _devices.Where(d => d.ClassGuid == DeviceSetupClasses.Keyboard.Guid).ToList().AsReadOnly(); }
        }
        public ReadOnlyCollection<DeviceInfo> MiceAndPointingDevices
        {
            get { return _devices.Where(d => d.ClassGuid == DeviceSetupClasses.Mouse.Guid).ToList().AsReadOnly(); }
        }
        public ReadOnlyCollection<DeviceInfo> ImagingDevices
        {
            get { return _devices.Where(d => d.ClassGuid == DeviceSetupClasses.Image.Guid).ToList().AsReadOnly(); }
        }
        public ReadOnlyCollection<DeviceInfo> DvdAndCdRomDrives
        {
            get { return _devices.Where(d => d.ClassGuid == DeviceSetupClasses.CDROM.Guid).ToList().AsReadOnly(); }
        }
        public ReadOnlyCollection<DeviceInfo> SoundVideoAndGameControllers
        {
            get { return _devices.Where(d => d.ClassGuid == DeviceSetupClasses.Media.Guid).ToList().AsReadOnly(); }
        }
        public ReadOnlyCollection<DeviceInfo> Monitors
        {
            get { return _devices.Where(d => d.ClassGuid == DeviceSetupClasses.Monitor.Guid).ToList().AsReadOnly(); }
        }
        public ReadOnlyCollection<DeviceInfo> SystemDevices
        {
            get { return _devices.Where(d => d.ClassGuid == DeviceSetupClasses.System.Guid).ToList().AsReadOnly(); }
        }
        public ReadOnlyCollection<DeviceInfo> UsbControllers
        {
            get { return _devices.Where(d => d.ClassGuid == DeviceSetupClasses.UsbControllers.Guid).ToList().AsReadOnly(); }
        }
        /// <summary>
        /// Matches only devices filed under the OtherDevices setup class, not devices left over
        /// from the categories above.
        /// </summary>
        public ReadOnlyCollection<DeviceInfo> OtherDevices
        {
            get { return _devices.Where(d => d.ClassGuid == DeviceSetupClasses.OtherDevices.Guid).ToList().AsReadOnly(); }
        }
    }
}
