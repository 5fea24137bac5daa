namespace MelraLin.Win32.DeviceManagement;

/// <summary>
/// Whether a device class GUID names a device interface class, a device setup class, or a class of
/// USB devices that a vendor driver registers under its own GUID.
/// </summary>
public enum DeviceClassType
{
    Interface,
    Setup,
    Usb
}
