/*
 * Measures how evenly frames are spaced by taking the MediaTimeStart differences between
 * neighbouring frames in the order given. It summarizes them as max, min, average, standard
 * deviation and variance. Warning flags the sequence when the largest gap exceeds the average by
 * more than 20%, and Analysis formats the figures as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelnoRen.Utilities.LinqStatistics;
using TelnoRen.Video.Interfaces;
using TelnoRen.Utilities;

namespace TelnoRen.Video.Common.Utils
{
    public class VideoFramesStats
    {
        private readonly TimeSpan _averageTimeDiff;
        private readonly TimeSpan _maxTimeForFrame;
        private readonly TimeSpan _maxTimeForFrameFluctuation;
        private readonly double _standardDeviation;
        private readonly IEnumerable<TimeSpan> _timeStamps;
        private readonly double _variance;
        private TimeSpan _minTimeForFrame;
        private readonly List<IVideoFrame> _videoFrames;

        public VideoFramesStats(IEnumerable<IVideoFrame> videoFrames)
        {
            _videoFrames = videoFrames.ToList();
            // With no frames every statistic keeps its default of zero and Warning returns null.
            if (_videoFrames.Count() <= 0)
                return;

            _timeStamps = videoFrames.Select( a => a.MediaTimeStart ).ToList();
            // Capacity is at least 0, because empty input has already returned.
            var diffs = new List<TimeSpan>( videoFrames.Count() - 1);
            for (int i = 0; i < _timeStamps.Count(); i++)
            {
                if (i != 0)
                {
                    // Unsorted frames give negative differences, which feed into every statistic.
                    var diff = _videoFrames[i].MediaTimeStart -
                               _videoFrames[i - 1].MediaTimeStart;
                    diffs.Add(diff);
                }
            }
            // A single frame gives no differences, so the statistics stay zero.
            if (diffs.Count > 0)
            {                
                _maxTimeForFrame = diffs.Max();
                _minTimeForFrame = diffs.Min();
                _averageTimeDiff = TimeSpan.FromMilliseconds( diffs.Average( a => a.TotalMilliseconds ) );
                _standardDeviation = diffs.Select( a => a.TotalMilliseconds ).StandardDeviation();
                _variance = diffs.Select( a => a.TotalMilliseconds ).VarianceP();
                // For timestamps 0, 40, 80 and 140 ms the differences are 40, 40 and 60. That
                // gives an average of 46.67 ms and a fluctuation of 13.33 ms.
                _maxTimeForFrameFluctuation = _maxTimeForFrame - AverageTimeDiff;
            }
        }

        public string Warning
        {
            get
            {
                // Using the example above, the limit is 9.33 ms, so a 13.33 ms fluctuation returns
                // the warning.
                if (_maxTimeForFrameFluctuation > TimeSpan.FromSeconds(AverageTimeDiff.TotalSeconds*0.2))
                { //allow 20% fluctuation in average time for frame based on frame TimeStamp pts
                    return
                        "Possibly bad video data! (TimePerFrame fluctuation above 20% of average TimePerFrame";
                }
                else
                    return null;
            }
        }

        public string Analysis
        {
            get
            {
                return
                    string.Format(
                        "VideoFramesStats: {0} Frames, the biggest TimePerFrame fluctuation is {1}, average of {2}, std dev of {3} and variance of {4}",
                        _videoFrames.Count(), _maxTimeForFrameFluctuation.TotalMilliseconds, AverageTimeDiff.TotalMilliseconds, _standardDeviation, _variance);
            }
        }


        public TimeSpan AverageTimeDiff
        {
            get { return _averageTimeDiff; }
        }
    }
}
