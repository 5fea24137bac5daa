using System;

namespace MelraLin.Win32.DeviceManagement.DeviceClasses;

/// <summary>
/// Device interface classes used with the Win32 device APIs.
/// </summary>
public static class DeviceInterfaceClasses
{
    /// <summary>
    /// USB devices.
    /// </summary>
    public static readonly DeviceClassInfo UsbDevice
        = new DeviceClassInfo(
            "GUID_DEVINTERFACE_USB_DEVICE",
            "USB devices",
            new Guid("{A5DCBF10-6530-11D2-901F-00C04FB951ED}"),
            DeviceClassType.Interface);
}
