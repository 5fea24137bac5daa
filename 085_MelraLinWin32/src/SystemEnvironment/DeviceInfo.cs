/*
 * Holds the names, instance id, setup class and interface class GUIDs of one device, and
 * FriendlyNameOrDescription chooses which name to display. CreateUsbDevice builds an entry from a
 * name alone.
 */
using System;
using System.Collections.Generic;
using MelraLin.Win32.DeviceManagement.DeviceClasses;

namespace MelraLin.Win32.SystemEnvironment;

/// <summary>
/// Information about a single device provided from SetupApi.
/// </summary>
public class DeviceInfo
{
    public string FriendlyName { get; set; }
    public string Description { get; set; }
    public string DeviceInstanceId { get; set; }
    public string Class { get; set; }
    public Guid ClassGuid { get; set; }
    public List<Guid> DeviceInterfaceGuids { get; set; }

    /// <summary>
    /// Description is used when FriendlyName is null or empty.
    /// </summary>
    public string FriendlyNameOrDescription => string.IsNullOrEmpty(FriendlyName) ? Description : FriendlyName;

    public DeviceInfo(string friendlyName, string description, string className, Guid classGuid, string deviceInstanceId, List<Guid> deviceInterfaceGuids)
    {
        FriendlyName = friendlyName;
        Description = description;
        Class = className;
        ClassGuid = classGuid;
        DeviceInstanceId = deviceInstanceId;
        DeviceInterfaceGuids = deviceInterfaceGuids;
    }

    /// <summary>
    /// The name fills both FriendlyName and Description and the instance id is empty. The USB
    /// device interface class GUID serves as ClassGuid and as the only entry of
    /// DeviceInterfaceGuids.
    /// </summary>
    public static DeviceInfo CreateUsbDevice(string friendlyName)
    {
        var guid = DeviceInterfaceClasses.UsbDevice.Guid;
        return new DeviceInfo(friendlyName, friendlyName, DeviceInterfaceClasses.UsbDevice.Name, guid, "", new List<Guid> { guid });
    }
}
