namespace MelraLin.Video.MobileCamera.Security;

/// <summary>
/// Defines device pairing behavior for unknown devices.
/// </summary>
public enum PairingMode
{
    /// <summary>
    /// Auto-accept new devices.
    /// </summary>
    Auto,

    /// <summary>
    /// Require pairing code for each new device.
    /// </summary>
    RequireCode
}
