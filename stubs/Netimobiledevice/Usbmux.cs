// Stand-in for Netimobiledevice: Usbmux, the device list and attach/detach events of the usbmuxd service. Like any device
// SDK stand-in it finds no device: the list is empty and no event is raised.
namespace Netimobiledevice.Usbmuxd;

public static class Usbmux
{
    private static Action<UsbmuxdDevice, UsbmuxdConnectionEventType>? _callback;

    /// <summary>The devices attached now: none.</summary>
    public static List<UsbmuxdDevice> GetDeviceList() => new();

    /// <summary>Registers the callback for attach and detach events (none are raised).</summary>
    public static void Subscribe(Action<UsbmuxdDevice, UsbmuxdConnectionEventType> callback)
    {
        _callback = callback ?? throw new ArgumentNullException(nameof(callback));
    }

    /// <summary>Drops the registered callback.</summary>
    public static void Unsubscribe()
    {
        _callback = null;
    }
}
