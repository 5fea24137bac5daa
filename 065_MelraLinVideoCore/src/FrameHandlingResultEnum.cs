namespace MelraLin.Video.Core;

/// <summary>
/// Outcome of handing one frame to a buffer.
/// </summary>
public enum FrameHandlingResultEnum
{
    Enqueued,
    DroppedFromBadTimestamp
}
