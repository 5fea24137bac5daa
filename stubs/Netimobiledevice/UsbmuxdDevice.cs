// Stand-in for Netimobiledevice: a device attached through usbmuxd. The stand-in lists none, and a connect is refused.
using System.Net.Sockets;

namespace Netimobiledevice.Usbmuxd;

public sealed class UsbmuxdDevice
{
    public UsbmuxdDevice(int deviceId, string serial)
    {
        DeviceId = deviceId;
        Serial = serial;
    }

    public int DeviceId { get; }

    public string Serial { get; }

    /// <summary>Opens a TCP tunnel to the port on the device; without usbmuxd here it is refused.</summary>
    public Socket Connect(ushort port, string usbmuxAddress = "", object? logger = null)
    {
        throw new SocketException((int)SocketError.ConnectionRefused);
    }
}
