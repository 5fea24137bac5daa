namespace TelroDex
{
    /// <summary>
    /// Status codes the device layer raises through <see cref="TorbetroDevice.OnStatus"/>.
    /// NO_DEVICES_CONNECTED and UNEXPECTED_DATA_PACKET_SIZE end a device enumeration.
    /// </summary>
    public enum StatusErrors
    {
        NO_ERROR = 0,
        NO_DEVICES_CONNECTED,
        UNEXPECTED_DATA_PACKET_SIZE,
        UNPLUGGED_ADAPTER,
        UNPLUGGED_PLATFORM,
        CHANNEL_FAILURE,
    }
}
