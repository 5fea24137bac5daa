/*
 * Read-only value grouping two counts with oldest and newest media times and ages.
 */
namespace MelraLin.Video.Common;

public readonly record struct SkippedFramesSummary(
    int Count,
    int QueuedCount,
    TimeSpan OldestMediaTime,
    TimeSpan NewestMediaTime,
    TimeSpan OldestAge,
    TimeSpan NewestAge);
