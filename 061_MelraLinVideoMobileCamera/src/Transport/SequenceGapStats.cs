namespace MelraLin.Video.MobileCamera.Transport;

/// <summary>
/// Counters kept for the sequence numbers of a frame stream: frames seen,
/// sequence numbers skipped, and reorder, duplicate, wrap and restart events.
/// </summary>
public readonly record struct SequenceGapStats(long TotalFrames, long GapFrames, long ReorderEvents, long DuplicateEvents, long WrapEvents, long RestartEvents);
