// Stand-in for Netimobiledevice: the kinds of usbmuxd device events.
namespace Netimobiledevice.Usbmuxd;

public enum UsbmuxdConnectionEventType
{
    Connected,
    Disconnected
}
