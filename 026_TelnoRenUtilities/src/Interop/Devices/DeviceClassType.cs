namespace TelnoRen.Utilities.Interop.Devices
{
    /// <summary>
    /// Whether a device class GUID names a device interface class or a device setup class.
    /// </summary>
    public enum DeviceClassType
    {
        Interface,
        Setup
    }
}
