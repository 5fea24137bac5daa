/*
 * Judges candidate intervals of CoreData for the address phase through the overrides
 * AnalyzeIntervalBase declares. An interval must last 0.5–2 s, span at least three samples, keep
 * every speed at or below 75, and keep X and Y each within a range of 25. Among such intervals,
 * RateInterval scores long, still and slow ones highest.
 */
using System;
using System.Collections.Generic;
using TelnoRen.Common;
using TelnoRen.DALRETIX.Common;

namespace TelnoRen.DALRETIX.Analysis
{
    public class AnalyzeAddress : AnalyzeIntervalBase
    {
        /// <summary>
        /// These limits are shared by IsValid, ValueIsValid and RateInterval. The same speed limit
        /// applies to each sample and to the maximum over the whole interval.
        /// </summary>
        private const int MAX_COG_VARIATION = 25;
        private const int MAX_COG_SPEED = 75;
        private const int MIN_INTERVAL_SAMPLES = 3;
        private readonly TimeSpan MIN_INTERVAL_DURATION = TimeSpan.FromMilliseconds(500);
        private static readonly TimeSpan MAX_INTERVAL_DURATION = TimeSpan.FromMilliseconds(2000);

        public AnalyzeAddress(IList<AnalyzeInfo2D> data) : base(data) { }

        protected override bool IsValid(TimeInterval ival) {
            var cogData = AnalysisHelper.GetInterval(CoreData, ival);
            var stats = IntervalStatistics.GenerateFrom(cogData);
            return stats.MaxSpeed.Value <= MAX_COG_SPEED &&
                   (stats.MaxPosX.Value - stats.MinPosX.Value) <= MAX_COG_VARIATION &&
                   (stats.MaxPosY.Value - stats.MinPosY.Value) <= MAX_COG_VARIATION;
            }
        protected override bool IntervalWideEnough(TimeInterval ival) {
            TimeSpan ivalStart = ival.Start;
            TimeSpan ivalStop = ival.End;
            // The sample count comes from the base class's index pair rather than from ival, so
            // the interval must reach both a minimum time span and a minimum number of samples.
            return ival.End - ival.Start >= MIN_INTERVAL_DURATION && (CurrentIndex - IntervalStartIndex >= MIN_INTERVAL_SAMPLES);
        }

        protected override bool IntervalTooWide(TimeInterval ival) {
            TimeSpan ivalStart = ival.Start;
            TimeSpan ivalStop = ival.End;
            return ival.End - ival.Start > MAX_INTERVAL_DURATION;
        }

        protected override bool ValueIsValid(AnalyzeInfo2D value) {
            return value.Speed <= MAX_COG_SPEED;
            }
        /// <summary>
        /// Example: a 1500 ms interval with X range 10, Y range 5 and top speed 20 scores 1500 −
        /// 50·10/25 − 50·5/25 − 20 = 1450. A range at the full limit of 25 costs 50.
        /// </summary>
        protected override double RateInterval(TimeInterval ival) {
            var data = AnalysisHelper.GetInterval(CoreData, ival);
            var stats = IntervalStatistics.GenerateFrom(data);
            var retval = 0.0d;
            retval += ival.Duration.TotalMilliseconds;
            retval -= 50 * (stats.MaxPosX.Value - stats.MinPosX.Value) / MAX_COG_VARIATION;
            retval -= 50 * (stats.MaxPosY.Value - stats.MinPosY.Value) / MAX_COG_VARIATION;
            retval -= stats.MaxSpeed.Value;
            return retval;
            }
        }
}
