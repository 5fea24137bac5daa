namespace MelraLin.Video.MobileCamera.Models;

/// <summary>
/// How a mobile device is connected.
/// </summary>
public enum ConnectionType
{
    /// <summary>
    /// Connection type is unknown.
    /// </summary>
    Unknown,

    /// <summary>
    /// Connected over Wi-Fi.
    /// </summary>
    WiFi,

    /// <summary>
    /// Connected over USB.
    /// </summary>
    USB
}
