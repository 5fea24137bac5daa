namespace MelraLin.Video.MobileCamera.Protocol;

/// <summary>
/// Protocol version for the mobile camera protocol.
/// </summary>
public static class ProtocolVersion
{
    /// <summary>
    /// Current protocol version.
    /// </summary>
    public const int Current = 3;
}
