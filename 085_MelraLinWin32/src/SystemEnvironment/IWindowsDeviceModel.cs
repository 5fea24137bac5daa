using MelraLin.Win32.DeviceManagement;

using DynamicData;

namespace MelraLin.Win32.SystemEnvironment;

/// <summary>
/// The kind of change reported for a device, passed to AddDeviceCallback callbacks.
/// </summary>
public enum DeviceEventTypeEnum
{
    Added,
    Removed
}

/// <summary>
/// Watches one device class for plug and unplug events, either through callbacks or as a
/// DynamicData change set. Each AddDeviceCallback subscription stays active until its returned
/// handle is disposed. The filter is applied before a device reaches the callback or the change
/// set, and a null filter lets every device of the class through.
/// </summary>
public interface IWindowsDeviceModel : IDisposable
{
    /// <summary>
    /// Subscribes to device events (device plugged/unplugged) for specific device classes
    /// </summary>
    /// <param name="deviceClass">Device class information including class GUID and notification types</param>
    /// <param name="callback">Callback function invoked when device events occur. Receives DeviceInfo and the event type (Added or Removed)</param>
    /// <param name="filter">Optional filter function to customize which devices trigger the callback. If null, all devices matching the class are processed</param>
    /// <returns>Disposable subscription object that must be disposed to unsubscribe</returns>
    IDisposable AddDeviceCallback(
        DeviceClassInfo deviceClass, 
        Action<DeviceInfo, DeviceEventTypeEnum> callback,
        Func<DeviceInfo, bool>? filter = null);

    /// <summary>
    /// Creates a DynamicData observable that tracks device changes
    /// </summary>
    /// <param name="deviceClass">Device class information including class GUID and notification types</param>
    /// <param name="filter">Optional filter function to customize which devices are included in the change set. If null, all devices matching the class are included</param>
    /// <returns>DynamicData observable of device change sets</returns>
    IObservable<IChangeSet<DeviceInfo>> CreateDeviceChangeSet(
        DeviceClassInfo deviceClass,
        Func<DeviceInfo, bool>? filter = null);
}
