namespace MelraLin.Video.MobileCamera.Protocol;

/// <summary>
/// Bits of <see cref="EncodedVideoFrame.Flags"/>. Bit 0 is the HFR bit the frame type documents;
/// IsHevc takes the next free bit (bit 1).
/// </summary>
public static class VideoFrameFlags
{
    /// <summary>Bit 1: the frame data is HEVC (H.265) rather than H.264.</summary>
    public const byte IsHevc = 0x02;
}
