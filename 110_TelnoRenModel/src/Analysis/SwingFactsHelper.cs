/*
 * Computes swing figures from time-stamped force and centre-of-gravity samples, each limited to a
 * time interval that includes both ends. The force shifts add up absolute X or Y force. Weight
 * distribution comes from the extremes of position on each axis. The three smoothness measures
 * use, in turn, the variance of acceleration, the distance from a Savitzky-Golay smoothed path,
 * and changes in acceleration direction weighted by acceleration and speed. Each smoothness
 * measure has an overload that covers the list from its first to its last sample time, and the
 * AnalyzeInfo2D methods share one private interval filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using TelnoRen.Model.Interfaces.Analysis;
using UnitsNet;

namespace TelnoRen.Model.Analysis
{
    public static class SwingFactsHelper
    {
        public static Force GetTotalXShift(IEnumerable<TimeSample<Force>> fxStreamData, TimeInterval interval)
        {
            if (fxStreamData == null) throw new ArgumentNullException(nameof(fxStreamData));

            // Magnitudes are summed, so opposite pushes add rather than cancel: samples of +3 N
            // and -2 N give 5 N.
            return fxStreamData.Where(s => s.Time >= interval.Start && s.Time <= interval.End)
                               .Aggregate(Force.Zero, (current, xForce) => current + Force.FromNewtons(Math.Abs(xForce.Data.Newtons)));
        }

        public static Force GetTotalYShift(IEnumerable<TimeSample<Force>> fyStreamData, TimeInterval interval)
        {
            if (fyStreamData == null) throw new ArgumentNullException(nameof(fyStreamData));

            return fyStreamData.Where(s => s.Time >= interval.Start && s.Time <= interval.End)
                               .Aggregate(Force.Zero, (current, yForce) => current + Force.FromNewtons(Math.Abs(yForce.Data.Newtons)));
        }
        
        public static WeightDistribution GetMaxWeightDistribution(IReadOnlyList<AnalyzeInfo2D> cogPercentData, TimeInterval interval)
        {
            if (cogPercentData.IsNullOrEmpty()) return new WeightDistribution();
            if (cogPercentData == null) throw new ArgumentNullException(nameof(cogPercentData));

            IList<AnalyzeInfo2D> intervalData = GetInterval(cogPercentData, interval);
            
            // The seeds let the first sample replace every field. LeftFoot and Heel track the
            // minimum X and Y, while RightFoot and Toe track the maximum. If no sample falls in
            // the interval, the clamping below turns every seed into 0.
            var result = new WeightDistribution
            {
                LeftFoot = double.MaxValue,
                RightFoot = double.MinValue,
                Toe = double.MinValue,
                Heel = double.MaxValue
            };
            foreach (var analyzeInfo2D in intervalData)
            {
                result.LeftFoot = Math.Min(result.LeftFoot, analyzeInfo2D.Position.X);
                result.RightFoot = Math.Max(result.RightFoot, analyzeInfo2D.Position.X);
                result.Toe = Math.Max(result.Toe, analyzeInfo2D.Position.Y);
                result.Heel = Math.Min(result.Heel, analyzeInfo2D.Position.Y);
            }

            // Negative minima become positive extents. For example, X ranging from -0.2 to 0.3
            // gives LeftFoot 0.2 and RightFoot 0.3, while an all-positive X range gives LeftFoot
            // 0.
            result.LeftFoot = Math.Max(0, -result.LeftFoot);
            result.RightFoot = Math.Max(0, result.RightFoot);
            result.Toe = Math.Max(0, result.Toe);
            result.Heel = Math.Max(0, -result.Heel);

            return result;
        }

        public static double GetSmoothness1(IReadOnlyList<AnalyzeInfo2D> data)
        {
            if(data.IsNullOrEmpty()) return double.NaN;
            // The interval is bounded by the times of the first and last elements. In a list that
            // is not ordered by time, samples outside that span are dropped.
            var interval = new TimeInterval(data[0].Time, data[data.Count - 1].Time);
            
            return GetSmoothness1(data, interval);
        }

        public static double GetSmoothness1(IReadOnlyList<AnalyzeInfo2D> data, TimeInterval interval)
        {
            if (data.IsNullOrEmpty()) return double.NaN;

            var intervalData = GetInterval(data, interval);
            // An interval with no samples yields 0, whereas empty input yields NaN.
            if (intervalData.Count == 0) return 0;

            double mean = 0;
            foreach (AnalyzeInfo2D analyzeInfo2D in intervalData)
            {
                mean += analyzeInfo2D.Acceleration;
            }
            // The variance divides by N, not N-1. For accelerations 1 and 3, the mean is 2 and the
            // result is 1.
            mean /= intervalData.Count;

            double sum = 0;
            foreach (AnalyzeInfo2D analyzeInfo2D in intervalData)
            {
                sum += Math.Pow(analyzeInfo2D.Acceleration - mean, 2);
            }

            sum /= intervalData.Count;

            return sum;
        }

        public static double GetSmoothness2(IReadOnlyList<AnalyzeInfo2D> data)
        {
            if(data.IsNullOrEmpty()) return double.NaN;
            var interval = new TimeInterval(data[0].Time, data[data.Count - 1].Time);
            
            return GetSmoothness2(data, interval);
        }

        /// <summary>
        /// Smoothness = sum(i = 0, N - 1) ( Sqrt( (rx_i - x_i)^2 + (ry_i - y_i)^2 ) ) ) / N
        /// Where rx and ry are the smoothed data values for some arbitrary smoothing function, and x and y are the raw data values.
        /// </summary>
        public static double GetSmoothness2(IReadOnlyList<AnalyzeInfo2D> data, TimeInterval interval)
        {
            if (data.IsNullOrEmpty()) return double.NaN;

            var intervalData = GetInterval(data, interval);
            if (intervalData.Count == 0) return 0;

            var xData = intervalData.Select(x => new TimeSample<double>(x.Time, x.Position.X)).ToList();
            var yData = intervalData.Select(x => new TimeSample<double>(x.Time, x.Position.Y)).ToList();
            // Each axis is smoothed on its own with a 21-sample window, and the two results are
            // then zipped back into points.
            var sxData = Numerics.SmoothBySavitzkyGolay(xData, 21);
            var syData = Numerics.SmoothBySavitzkyGolay(yData, 21);
            var sData = sxData.Zip(syData, (x, y) => new Vector2(x.Data, y.Data)).ToList();

            double total = 0;
            // Each smoothed point is paired with the raw sample at the same index, and the
            // Euclidean gap between them is summed.
            for (int i = 0; i < sData.Count; i++)
            {
                var origPos = intervalData[i].Position;
                var smoothed = sData[i];
                double dist = Math.Sqrt(Math.Pow(origPos.X - smoothed.X, 2) + Math.Pow(origPos.Y - smoothed.Y, 2));
                total += dist;
            }

            return total / intervalData.Count;
        }

        public static double GetSmoothness3(IReadOnlyList<AnalyzeInfo2D> data)
        {
            if(data.IsNullOrEmpty()) return double.NaN;
            var interval = new TimeInterval(data[0].Time, data[data.Count - 1].Time);
            
            return GetSmoothness3(data, interval);
        }

        /// <summary>
        /// Smoothness = sum(i = 0, n - 1) ( (jerkDir_i - jerkDir_i-1)/180 * accel_i * speed_i / n )
        /// </summary>
        public static double GetSmoothness3(IReadOnlyList<AnalyzeInfo2D> data, TimeInterval interval)
        {
            if (data.IsNullOrEmpty()) return double.NaN;

            var intervalData = GetInterval(data, interval);
            if (intervalData.Count == 0) return 0;

            double eS3 = 0;
            // Seeding previous with the first sample lets the loop compare each sample with its
            // predecessor, and the first sample with itself.
            var previous = intervalData[0];
            foreach (var current in intervalData)
            {
                double angle = Vector2.AngleBetweenDegrees(current.AccelerationVector, previous.AccelerationVector);
                // Dividing by 180 scales a reversal of direction to 1. For example, a 90-degree
                // turn with acceleration 2 and speed 3 adds 0.5 × 2 × 3 = 3.
                angle = Math.Abs(angle / 180.0);

                eS3 += angle * current.Acceleration * current.Speed;
                previous = current;
            }

            // The total is averaged over every sample, including the first.
            return eS3 / intervalData.Count;
        }

        private static IList<AnalyzeInfo2D> GetInterval(IEnumerable<AnalyzeInfo2D> data, TimeInterval interval)
        {
            // The filter materialises the samples into a list so that callers can count and index
            // them.
            return data.Where(sample => sample.Time >= interval.Start && sample.Time <= interval.End).ToList();
        }
    }
}
