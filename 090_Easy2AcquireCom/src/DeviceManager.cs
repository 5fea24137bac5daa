namespace Easy2AcquireCom {
    using System.Runtime.InteropServices;

    /// <summary>
    /// Coclass interface of DeviceManagerClass, so that <c>new DeviceManager()</c> creates the component.
    /// </summary>
    [Guid("F7BA326A-037A-4385-B0E1-286BF47A5C63")]
    [CoClass(typeof(DeviceManagerClass))]
    [ComImport]
    public interface DeviceManager : IDeviceManager {
    }
}
