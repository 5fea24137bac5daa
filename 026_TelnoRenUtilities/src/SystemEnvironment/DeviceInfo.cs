/*
 * Holds the identity and class details of one device, with a display name that falls back to the
 * description and a factory for USB entries.
 */
using System;
using System.Collections.Generic;
using static TelnoRen.Utilities.Interop.Devices.DeviceClasses;

namespace TelnoRen.Utilities.SystemEnvironment
{
    public class DeviceInfo
    {
        public string FriendlyName { get; set; }
        public string Description { get; set; }
        public string DeviceInstanceId { get; set; }
        public string Class { get; set; }
        public Guid ClassGuid { get; set; }
        public List<Guid> DeviceInterfaceGuids { get; set; }

        /// <summary>
        /// An empty or null FriendlyName yields Description, which may itself be null or empty.
        /// </summary>
        public string FriendlyNameOrDescription
        {
            get
            {
                if (String.IsNullOrEmpty(FriendlyName))
                    return Description;

                return FriendlyName;
            }
        }

        public DeviceInfo(string friendlyName, string description, string className, Guid classGuid, string deviceInstanceId, List<Guid> deviceInterfaceGuids)
        {
            FriendlyName = friendlyName;
            Description = description;
            Class = className;
            ClassGuid = classGuid;
            DeviceInstanceId = deviceInstanceId;
            DeviceInterfaceGuids = deviceInterfaceGuids;
        }

        public static DeviceInfo CreateUsbDevice(string friendlyName)
        {
            var guid = DeviceInterfaceClasses.UsbDevice.Guid;
            // Uses the USB interface class for both ClassGuid and the sole interface GUID, puts
            // the given name in both name fields, and leaves the instance id empty.
            return new DeviceInfo(friendlyName, friendlyName, DeviceInterfaceClasses.UsbDevice.Name, guid, "", new List<Guid>{guid});
        }
    }
}
