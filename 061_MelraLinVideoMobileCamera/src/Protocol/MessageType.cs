namespace MelraLin.Video.MobileCamera.Protocol;

/// <summary>
/// Message type identifiers for stream framing.
/// </summary>
public static class MessageType
{
    /// <summary>Control stream (bidirectional).</summary>
    public const byte Control = 0x01;

    /// <summary>Video stream (Mobile → Dev Station).</summary>
    public const byte Preview = 0x02;

    /// <summary>File transfer (Mobile → Dev Station).</summary>
    public const byte FileTransfer = 0x04;
}
