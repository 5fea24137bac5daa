namespace MelraLin.Video.Core;

/// <summary>
/// Outcome of handing one frame to a buffer.
/// </summary>
public enum FrameHandlingResultEnum
{
    Enqueued,
    DroppedFromBadTimestamp,

    // The names the buffer pools and frame queues use: success is the zero value (a queue's
    // Enqueued is the pools' None and their Processed); a frame not taken is Dropped (a queue
    // rejects a frame not newer than its last one as a Duplicate).
    None = Enqueued,
    Processed = Enqueued,
    Dropped = DroppedFromBadTimestamp,
    Duplicate = DroppedFromBadTimestamp
}
