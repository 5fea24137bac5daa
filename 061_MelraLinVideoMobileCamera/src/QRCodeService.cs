namespace MelraLin.Video.MobileCamera;

/// <summary>
/// The content of the pairing QR code.
/// </summary>
public static class QRCodeService
{
    /// <summary>
    /// The connection info for the QR code; the mDNS host name is the fallback when the address is not reachable.
    /// </summary>
    public static MobileCameraConnectionInfo CreateConnectionInfo(string ipAddress, int port, string serviceName, string mdnsHostname)
    {
        ArgumentException.ThrowIfNullOrEmpty(ipAddress);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(port);
        return new MobileCameraConnectionInfo(ipAddress, port, serviceName, mdnsHostname);
    }
}
