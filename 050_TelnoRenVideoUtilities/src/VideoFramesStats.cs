/*
 * Computes timing statistics for a sequence of frame timestamps. Intervals between consecutive
 * timestamps are derived once and cached. Averages, frame rates, peak fluctuation, standard
 * deviation and variance are each computed from those intervals on first read and cached in
 * nullable fields. A null or empty timestamp list yields zero for every statistic. Because results
 * are cached, later changes to a list passed in by reference are not reflected in values already
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelnoRen.Utilities.LinqStatistics;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Video.Utilities
{
    public class VideoFramesStats
    {
        private readonly IList<TimeSpan> _timeStamps;

        private IList<TimeSpan> _timeBetweenFrames;
        private TimeSpan? _averageTimeDiff;
        private TimeSpan? _averageTimeDiffWithoutGaps;
        private TimeSpan? _maxTimeForFrameFluctuation;
        private double? _standardDeviation;
        private double? _variance;

        /// <summary>
        /// Timestamps are taken from MediaTimeStart in enumeration order. Out-of-order frames
        /// produce negative intervals.
        /// </summary>
        public VideoFramesStats(IEnumerable<IVideoFrame> videoFrames)
        {
            _timeStamps = videoFrames.Select(a => a.MediaTimeStart).ToList();
        }

        /// <summary>
        /// The list is stored as given, not copied.
        /// </summary>
        public VideoFramesStats(IList<TimeSpan> timestamps)
        {
            _timeStamps = timestamps;
        }

        public string Warning
        {
            get
            {
                // The threshold is 20% of the average interval. With a 40 ms average the threshold
                // is 8 ms, so a longest interval of 50 ms (10 ms above average) triggers the
                // warning.
                if (MaxTimeForFrameFluctuation > TimeSpan.FromSeconds( AverageTimeBetweenFrames.TotalSeconds * .2 ) )
                {
                    return "Possibly bad video data! (TimePerFrame fluctuation above 20% of average TimePerFrame";
                }
                return null;
            }
        }

        public string Analysis
        {
            get
            {
                // Reading every statistic here forces all the lazy calculations at once.
                return string.Format(
                    "VideoFramesStats: {0} Samples, AvgFPS {1:0.00}, AvgFPSNoGaps {2:0.00} AvgDeltaT {3}ms, AvgDeltaTNoGaps {4}ms, MaxTimePerFrame fluctuation {5}ms, Std dev {6:0.0000}ms, Variance {7:0.0000}ms",
                    _timeStamps.Count(),
                    AverageFrameRate,
                    AverageFrameRateWithoutGaps,
                    AverageTimeBetweenFrames.TotalMilliseconds,
                    AverageTimeBetweenFramesWithoutGaps.TotalMilliseconds,
                    MaxTimeForFrameFluctuation.TotalMilliseconds,
                    StandardDeviation,
                    Variance);
            }
        }

        public IList<TimeSpan> TimeBetweenFrames
        {
            get { return _timeBetweenFrames ?? ( _timeBetweenFrames = CalculateTimeBetween(_timeStamps) ); }
        }

        public TimeSpan AverageTimeBetweenFrames
        {
            get
            {
                if ( _timeStamps == null || !_timeStamps.Any() ) return TimeSpan.Zero;
                // The interval ticks are averaged and truncated to a whole tick. Timestamps 0, 40,
                // 80 and 130 ms give intervals 40, 40 and 50 ms and an average of about 43.33 ms.
                if ( !_averageTimeDiff.HasValue ) _averageTimeDiff = TimeSpan.FromTicks((long)TimeBetweenFrames.Select(a => a.Ticks).Average());
                return _averageTimeDiff.Value;
            }
        }

        public TimeSpan AverageTimeBetweenFramesWithoutGaps
        {
            get
            {
                if (_timeStamps == null || !_timeStamps.Any())
                {
                    return TimeSpan.Zero;
                }

                if (!_averageTimeDiffWithoutGaps.HasValue)
                {
                    // Intervals outside 0.5x to 1.5x of the overall average count as gaps and are
                    // dropped. With a 40 ms average, only intervals between 20 and 60 ms are kept.
                    // If every interval is excluded, the result is zero.
                    _averageTimeDiffWithoutGaps =
                        TimeSpan.FromTicks(
                            (long) TimeBetweenFrames.Select(a => a.Ticks).Where(b => b > 0.5*AverageTimeBetweenFrames.Ticks && b < 1.5*AverageTimeBetweenFrames.Ticks).DefaultIfEmpty().Average());
                }
                return _averageTimeDiffWithoutGaps.Value;
            }
        }

        public double AverageFrameRate
        {
            get
            {
                // The guard avoids dividing by zero when all timestamps are equal. A 40 ms average
                // gives 25 fps.
                if (AverageTimeBetweenFrames.TotalSeconds <= 0) return 0;
                return 1.0 / AverageTimeBetweenFrames.TotalSeconds;
            }
        }

        public double AverageFrameRateWithoutGaps
        {
            get
            {
                if (AverageTimeBetweenFramesWithoutGaps.TotalSeconds <= 0) return 0;
                return 1.0 / AverageTimeBetweenFramesWithoutGaps.TotalSeconds;
            }
        }

        public TimeSpan MaxTimeForFrameFluctuation
        {
            get
            {
                if (_timeStamps == null || !_timeStamps.Any()) return TimeSpan.Zero;
                // The longest interval minus the average. In the 40/40/50 ms example this is 50 −
                // 43.33 ≈ 6.67 ms.
                if (!_maxTimeForFrameFluctuation.HasValue) _maxTimeForFrameFluctuation = TimeBetweenFrames.Max() - AverageTimeBetweenFrames;
                return _maxTimeForFrameFluctuation.Value;
            }
        }

        public double StandardDeviation
        {
            get
            {
                if (_timeStamps == null || !_timeStamps.Any()) return 0;
                // Computed over the intervals in milliseconds.
                if (!_standardDeviation.HasValue) _standardDeviation = TimeBetweenFrames.Select(a => a.TotalMilliseconds).StandardDeviation();
                return _standardDeviation.Value;
            }
        }

        public double Variance
        {
            get
            {
                if ( _timeStamps == null || !_timeStamps.Any() ) return 0;
                if ( !_variance.HasValue ) _variance = TimeBetweenFrames.Select(a => a.TotalMilliseconds).VarianceP();
                return _variance.Value;
            }
        }

        private static IList<TimeSpan> CalculateTimeBetween(IList<TimeSpan> timestamps)
        {
            if (timestamps.Count() == 1)
                return timestamps;

            // From n timestamps this produces n−1 differences, and an empty list yields an empty
            // result. Math.Max keeps the capacity from going negative.
            var result = new List<TimeSpan>( Math.Max(0, timestamps.Count() - 1) );
            for ( int i = 1; i < timestamps.Count(); i++ )
            {
                var thisTime = timestamps[ i ];
                // The subtraction uses ticks, so the full TimeSpan precision is kept.
                TimeSpan diff = TimeSpan.FromTicks(thisTime.Ticks - timestamps[i - 1].Ticks);
                result.Add( diff );
            }
            return result;
        }
    }
}
