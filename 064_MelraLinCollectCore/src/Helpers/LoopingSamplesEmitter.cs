namespace MelraLin.Collect.Core.Helpers;

using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
using TelnoRen.Utilities.Time;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Plays a fixed sample buffer over and over against a precision clock.
/// </summary>
public sealed class LoopingSamplesEmitter<TSample>
    where TSample : ITimeSample<TSample>
{
    /// <summary>
    /// Shared empty result for reads that return no samples.
    /// </summary>
    private static readonly TSample[] Empty = Array.Empty<TSample>();

    private readonly IReadOnlyList<TSample> _buffer;
    private readonly IPrecisionClock _clock;
    private readonly TimeSpan? _sharedReferenceTime;
    private TimeSpan? _firstSampleSystemTime;
    private TimeSpan _loopDuration;
    /// <summary>
    /// MinValue marks that no read has happened yet.
    /// </summary>
    private TimeSpan _prevReadSystemTime = TimeSpan.MinValue;
    private int _readCount;

    public LoopingSamplesEmitter(
        IReadOnlyList<TSample> buffer,
        IPrecisionClock clock,
        TimeSpan loopWrapDuration,
        TimeSpan? sharedReferenceTime = null)
    {
        _buffer = buffer ?? throw new ArgumentNullException(
            nameof(buffer));
        _clock = clock ?? throw new ArgumentNullException(
            nameof(clock));

        // Optional common time base, so several emitters can loop in step.
        _sharedReferenceTime = sharedReferenceTime;

        // An empty buffer has no duration to loop over and is rejected.
        if (buffer.Count == 0)
        {
            throw new ArgumentException(
                "Value cannot be an empty collection.",
                nameof(buffer));
        }

        IEnumerable<TimeSpan> ts = buffer.Select(
            patternSample => patternSample.SystemTime);

        // Equal or decreasing timestamps are rejected, so every sample has a distinct, ordered
        // time within a loop.
        if (!ts.IsStrictlyIncreasing())
        {
            throw new ArgumentException(
                "Timestamps of samples in collection must be strictly increasing.",
                nameof(buffer));
        }

        LoopWrapDuration = loopWrapDuration;
    }

    private TimeSpan LoopWrapDuration { get; }
}
