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
            patternSample => patternSample.Time);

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

    /// <summary>
    /// Returns the samples whose place in the endless loop lies after the previous read and up to
    /// the clock's current time, each given that place as its time. The loop starts at the shared
    /// reference time when one was given, else at the first read; one pass lasts from the first to
    /// the last sample plus the wrap duration back to the first.
    /// </summary>
    public IReadOnlyList<TSample> Read()
    {
        TimeSpan now = _clock.GetTimeSpan();

        if (_firstSampleSystemTime is null)
        {
            _firstSampleSystemTime = _sharedReferenceTime ?? now;
            _loopDuration = _buffer[_buffer.Count - 1].Time - _buffer[0].Time + LoopWrapDuration;
        }

        _readCount++;

        TimeSpan start = _firstSampleSystemTime.Value;
        // Nothing is due before the loop starts.
        if (now < start)
            return Empty;

        // The first read also takes the sample at the start of the loop itself.
        long fromOffset = _prevReadSystemTime == TimeSpan.MinValue
            ? -1
            : (_prevReadSystemTime - start).Ticks;
        long toOffset = (now - start).Ticks;
        _prevReadSystemTime = now;

        long loopTicks = _loopDuration.Ticks;
        TimeSpan origin = _buffer[0].Time;
        var result = new List<TSample>();
        for (long loop = Math.Max(0, fromOffset / loopTicks); loop <= toOffset / loopTicks; loop++)
        {
            foreach (TSample sample in _buffer)
            {
                long offset = loop * loopTicks + (sample.Time - origin).Ticks;
                if (offset <= fromOffset)
                    continue;
                if (offset > toOffset)
                    break;

                result.Add(sample.WithTime(start + TimeSpan.FromTicks(offset)));
            }
        }

        return result.Count == 0 ? Empty : result;
    }
}
