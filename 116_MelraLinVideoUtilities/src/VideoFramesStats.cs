/*
 * Derives timing statistics from a series of frame start times, taken from video frames or
 * supplied directly. The gaps between neighbouring timestamps feed the mean, the median, the
 * largest excess over the mean, and the standard deviation and variance in milliseconds. Each
 * statistic is computed on first access and then cached, so the list must not change afterwards.
 */
using MelraLin.Video.Core;
using MathNet.Numerics.Statistics;

namespace MelraLin.Video.Utilities;

public sealed class VideoFramesStats : IVideoFramesStats
{
    /// <summary>
    /// Frame start times in the order given; nothing sorts them, so gaps and duration assume
    /// ascending input.
    /// </summary>
    private readonly List<TimeSpan> _timeStamps;

    private List<TimeSpan>? _timeBetweenFrames;
    private TimeSpan? _averageTimeDiff;
    private TimeSpan? _averageTimeDiffWithoutGaps;

    private TimeSpan? _maxTimeForFrameFluctuation;

    private double? _standardDeviation;
    private double? _variance;

    private readonly Lazy<TimeSpan> _duration;

    public VideoFramesStats(IEnumerable<IVideoFrame> videoFrames)
    {
        // Only each frame's MediaTimeStart is kept, materialised once so the frames are not
        // enumerated again.
        _timeStamps = videoFrames.Select(a => a.MediaTimeStart).ToList();
        _duration = new Lazy<TimeSpan>(CalculateDuration);
    }

    private TimeSpan CalculateDuration()
    {
        // Zero or one timestamp gives no span to measure.
        if (_timeStamps.Count < 2)
        {
            return TimeSpan.Zero;
        }
        // Uses the first and last positions, not the minimum and maximum.
        return _timeStamps.Last() - _timeStamps.First();
    }

    public VideoFramesStats(List<TimeSpan> timestamps)
    {
        // Keeps the caller's list itself, so edits made to it after a statistic is cached are not
        // reflected.
        _timeStamps = timestamps;
        _duration = new Lazy<TimeSpan>(CalculateDuration);
    }

    /// <summary>
    /// Flags when the largest gap exceeds the mean by over 20% of the mean; e.g. with a 40ms mean
    /// and a 50ms gap, 10ms is above 8ms, so a warning is returned.
    /// </summary>
    public string? Warning => MaxTimeForFrameFluctuation > TimeSpan.FromTicks((long)(AverageTimeBetweenFrames.Ticks * 0.2))
        ? $"Possibly bad video data/dropped frames! Maximum TimePerFrame fluctuation above 20% of average TimePerFrame ({MaxTimeForFrameFluctuation})"
        : null;

    public string Analysis => $"VideoFramesStats: {_timeStamps.Count} Samples, AvgFPS {AverageFrameRate:0.00}, AvgFPSNoGaps {AverageFrameRateWithoutGaps:0.00} AvgDeltaT {AverageTimeBetweenFrames.TotalMilliseconds}ms, AvgDeltaTNoGaps {AverageTimeBetweenFramesWithoutGaps.TotalMilliseconds}ms, MaxTimePerFrame fluctuation {MaxTimeForFrameFluctuation.TotalMilliseconds}ms, Std dev {StandardDeviation:0.0000}ms, Variance {Variance:0.0000}ms";

    public List<TimeSpan> TimeBetweenFrames => _timeBetweenFrames ??= CalculateTimeBetween(_timeStamps);

    public TimeSpan AverageTimeBetweenFrames
    {
        get
        {
            if (_timeStamps is null || _timeStamps.Count == 0)
            {
                return TimeSpan.Zero;
            }

            // Mean of the gaps in ticks, truncated to whole ticks when converted back.
            _averageTimeDiff ??= TimeSpan.FromTicks((long)TimeBetweenFrames.Select(a => a.Ticks).Average());
            return _averageTimeDiff.Value;
        }
    }

    private long CalculateMedian(IEnumerable<long> sourceNumbers)
    {
        ArgumentNullException.ThrowIfNull(sourceNumbers, nameof(sourceNumbers));

        long[] sortedPNumbers = sourceNumbers.ToArray();
        if (sortedPNumbers.Length == 0)
        {
            throw new ArgumentException("Median of empty array not defined.", nameof(sourceNumbers));
        }

        // sort the array
        Array.Sort(sortedPNumbers);

        // get the median
        int size = sortedPNumbers.Length;
        int mid = size / 2;

        // compute median
        long median = (size % 2 != 0) ? sortedPNumbers[mid] : (sortedPNumbers[mid] + sortedPNumbers[mid - 1]) / 2;

        return median;
    }

    public TimeSpan AverageTimeBetweenFramesWithoutGaps
    {
        get
        {
            if (_timeStamps is null || _timeStamps.Count == 0)
            {
                return TimeSpan.Zero;
            }

            if (_averageTimeDiffWithoutGaps is null)
            {
                // The median gap is not pulled up by a few long gaps, e.g. gaps of 40, 40, 40 and
                // 200ms give 40ms where the mean is 80ms.
                var neo = CalculateMedian(TimeBetweenFrames.Select(a => a.Ticks));

                _averageTimeDiffWithoutGaps = TimeSpan.FromTicks(neo);
            }

            return _averageTimeDiffWithoutGaps.Value;
        }
    }

    /// <summary>
    /// Reciprocal of the mean gap in seconds, e.g. 0.04s gives 25 fps; a zero mean gives 0 instead
    /// of a division by zero.
    /// </summary>
    public double AverageFrameRate => AverageTimeBetweenFrames.TotalSeconds > 0 ? 1 / AverageTimeBetweenFrames.TotalSeconds : 0;

    public double AverageFrameRateWithoutGaps => AverageTimeBetweenFramesWithoutGaps.TotalSeconds > 0 ? 1 / AverageTimeBetweenFramesWithoutGaps.TotalSeconds : 0;

    public TimeSpan MaxTimeForFrameFluctuation
    {
        get
        {
            if (_timeStamps is null || _timeStamps.Count == 0)
            {
                return TimeSpan.Zero;
            }

            // Largest single gap minus the mean gap; never negative, since the maximum is at least
            // the mean.
            _maxTimeForFrameFluctuation ??= TimeBetweenFrames.Max() - AverageTimeBetweenFrames;
            return _maxTimeForFrameFluctuation.Value;
        }
    }

    public double StandardDeviation
    {
        get
        {
            if (_timeStamps is null || _timeStamps.Count == 0)
            {
                return 0;
            }

            // Sample standard deviation of the gaps in milliseconds, computed by Math.NET
            // Numerics.
            _standardDeviation ??= MathNet.Numerics.Statistics.Statistics.StandardDeviation(TimeBetweenFrames.Select(a => a.TotalMilliseconds));

            return _standardDeviation.Value;
        }
    }

    public double Variance
    {
        get
        {
            if (_timeStamps is null || _timeStamps.Count == 0)
            {
                return 0;
            }

            _variance ??= MathNet.Numerics.Statistics.Statistics.Variance(TimeBetweenFrames.Select(a => a.TotalMilliseconds));

            return _variance.Value;
        }
    }

    public TimeSpan Duration => _duration.Value;

    private static List<TimeSpan> CalculateTimeBetween(List<TimeSpan> timestamps)
    {
        // A single timestamp is returned as its own gap list, so the averages then equal that
        // timestamp rather than zero.
        if (timestamps.Count == 1)
        {
            return timestamps;
        }

        var retval = new List<TimeSpan>(Math.Max(0, timestamps.Count - 1));
        // Each gap is the tick difference between a timestamp and its predecessor, so N timestamps
        // give N−1 gaps.
        for (int i = 1; i < timestamps.Count; i++)
        {
            var val = TimeSpan.FromTicks(timestamps[i].Ticks - timestamps[i - 1].Ticks);
            retval.Add(val);
        }

        return retval;
    }
}
