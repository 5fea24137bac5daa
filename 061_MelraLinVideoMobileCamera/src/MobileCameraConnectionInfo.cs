namespace MelraLin.Video.MobileCamera;

/// <summary>
/// Where a phone reaches this computer's mobile camera server: the host (IPv4 address, or the mDNS name when
/// there is none), the server port, the advertised service name and the mDNS host name to fall back to.
/// The settings screen puts these into the pairing QR code.
/// </summary>
public sealed record MobileCameraConnectionInfo(string Host, int WebSocketPort, string ServiceName, string FallbackHost);
