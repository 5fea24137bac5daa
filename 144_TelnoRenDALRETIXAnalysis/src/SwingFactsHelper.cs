/*
 * Reduces swing samples within a time interval to single numbers. These are summed absolute X and
 * Y shift, the extreme extents of the center-of-gravity position, and three smoothness scores.
 * Each smoothness measure has a parameterless-interval overload that builds an interval from the
 * first and last sample times and delegates to the interval overload. Samples are narrowed with
 * the private GetInterval filter. Empty input gives NaN for smoothness, while an interval that
 * holds no samples gives 0. IntervalFactType names these same facts, splitting weight distribution
 * into four sides.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MelraLin.Utils.Extensions;
using System.Windows;
using SC = TelnoRen.Common;

using TelnoRen.Common;
using TelnoRen.Common.Interfaces;
using TelnoRen.Common.Units;
using TelnoRen.DALRETIX.Common;
using TelnoRen.Utilities.Extensions;

namespace TelnoRen.DALRETIX.Analysis
{
    public static class SwingFactsHelper
    {
        /// <summary>
        /// Adds the absolute value of every sample in the interval, so opposite shifts add up
        /// instead of cancelling; for samples 2 and -3 the result is 5.
        /// </summary>
        public static double GetTotalXShift(SC.DataVector fxStreamData, SC.TimeInterval interval)
        {
            if (fxStreamData == null)
                throw new ArgumentNullException("fxStreamData");
            
            var intervalFxData = fxStreamData.GetInterval(interval);
            double totalXShift = 0;
            foreach (var item in intervalFxData)
                totalXShift += Math.Abs(item.Value);
            
            return totalXShift;
        }

        /// <summary>
        /// Y counterpart of GetTotalXShift; for samples 1, -1 and 0.5 it returns 2.5, not 0.5.
        /// </summary>
        public static double GetTotalYShift(SC.DataVector fyStreamData, SC.TimeInterval interval)
        {
            if (fyStreamData == null)
                throw new ArgumentNullException("fyStreamData");

            var intervalYData = fyStreamData.GetInterval(interval);
            double totalYShift = 0;
            foreach (var item in intervalYData)
                totalYShift += Math.Abs(item.Value);

            return totalYShift;
        }

        /// <summary>
        /// Reports how far the center of gravity travelled to each side. Left and right come from
        /// the most negative and most positive X, and heel and toe from the most negative and most
        /// positive Y. Empty input returns a default WeightDistribution.
        /// </summary>
        public static WeightDistribution GetMaxWeightDistribution(
            ReadOnlyCollection<AnalyzeInfo2D> cogPercentData, SC.TimeInterval interval)
        {
            if (cogPercentData.IsNullOrEmpty())
                return new WeightDistribution();
            if (cogPercentData == null)
                throw new ArgumentNullException("cogPercentData");

            var intervalData = GetInterval(cogPercentData, interval);

            // the position.x positive side is right
            var weightDistribution = new WeightDistribution
            {
                LeftFoot = Double.MaxValue, RightFoot = Double.MinValue, Toe = Double.MinValue, Heel = Double.MaxValue
            };
            // If no sample falls in the interval, the seeds survive the loop, and the clamping
            // below turns every side to 0.
            foreach (var item in intervalData)
            {
                weightDistribution.LeftFoot = Math.Min(weightDistribution.LeftFoot, item.Position.X);
                weightDistribution.RightFoot = Math.Max(weightDistribution.RightFoot, item.Position.X);

                weightDistribution.Toe = Math.Max(weightDistribution.Toe, item.Position.Y);
                weightDistribution.Heel = Math.Min(weightDistribution.Heel, item.Position.Y);
            }

            // Left and heel lie on the negative side, so they are negated into magnitudes, and
            // clamping reports 0 for a side never reached. For X values -0.2 and 0.5 and Y values
            // 0.3 and -0.1, the result is left 0.2, right 0.5, toe 0.3 and heel 0.1.
            weightDistribution.LeftFoot = Math.Max(0, -weightDistribution.LeftFoot);
            weightDistribution.RightFoot = Math.Max(0, weightDistribution.RightFoot);
            weightDistribution.Toe = Math.Max(0, weightDistribution.Toe);
            weightDistribution.Heel = Math.Max(0, -weightDistribution.Heel);
            return weightDistribution;
        }

        public static double GetSmoothness1(IList<AnalyzeInfo2D> data)
        {
            if (data.IsNullOrEmpty())
                return Double.NaN;
            else
            {
                // Covers every sample only when data is ordered by time, because just the first
                // and last elements set the bounds.
                TimeInterval interval = new TimeInterval(data[0].Time, data[data.Count - 1].Time);
                return GetSmoothness1(data, interval);
            }
        }
        /// <summary>
        /// Returns the population variance of acceleration over the interval's samples. For
        /// accelerations 1, 2 and 3 the mean is 2, and the result is (1 + 0 + 1) / 3 ≈ 0.667.
        /// </summary>
        public static double GetSmoothness1(IList<AnalyzeInfo2D> data, SC.TimeInterval interval)
        {
            if (data.IsNullOrEmpty())
                return Double.NaN;
            var intervalData = GetInterval(data, interval);
            if (intervalData.Count == 0) return 0;

            double averageAcceleration = 0;
            foreach (var item in intervalData)
                averageAcceleration += item.Acceleration;
            averageAcceleration /= intervalData.Count;

            double smothness = 0;
            foreach (var item in intervalData)
                smothness += Math.Pow(item.Acceleration - averageAcceleration, 2);
            smothness /= intervalData.Count;

            return smothness;
        }

        /// <summary>
        /// Calculates an average path stability of the club head COG from key impact per radius
        /// </summary>
        /// <param name="data">Swing analyze data used for calculation</param>
        /// <returns>An average path stability of the club head COG from key impact per radius</returns>
        public static double GetSmoothness2(IList<AnalyzeInfo2D> data)
        {
            if (data.IsNullOrEmpty())
                return Double.NaN;

            var interval = new TimeInterval(data[0].Time, data[data.Count - 1].Time);
            return GetSmoothness2(data, interval);
        }

        /// <summary>
        /// Calculates an average path stability of the club head COG from key impact per radius
        /// </summary>
        /// <param name="data">Swing analyze data used for calculation</param>
        /// <param name="interval">Time interval used for calculation</param>
        /// <returns>An average path stability of the club head COG from key impact per radius</returns>
        public static double GetSmoothness2(IList<AnalyzeInfo2D> data, SC.TimeInterval interval)
        {
            if (data.IsNullOrEmpty())
                return Double.NaN;
            var intervalData = GetInterval(data, interval);
            if (intervalData.Count == 0) return 0;

            // X and Y positions go into separate vectors that keep each sample's time, so each
            // axis can be turned into points and smoothed on its own.
            var dataX = new DataVector();
            var dataY = new DataVector();

            foreach (var item in intervalData)
            {
                dataX.Add(new DataInfo(SIUnits.GetAbbreviation(SIUnitTypes.Count), item.Position.X, item.Time));
                dataY.Add(new DataInfo(SIUnits.GetAbbreviation(SIUnitTypes.Count), item.Position.Y, item.Time));
            }

            IList<System.Windows.Point> rawPointsX = DataVectorHelper.ToPoints(dataX);
            IList<System.Windows.Point> rawPointsY = DataVectorHelper.ToPoints(dataY);
            IList<System.Windows.Point> smoothedPointsX = Numerics.SmoothBySavitzkyGolay(rawPointsX, 21);
            IList<System.Windows.Point> smoothedPointsY = Numerics.SmoothBySavitzkyGolay(rawPointsY, 21);
            // The raw and smoothed sequences are paired by index below, so any length mismatch
            // throws rather than misaligning samples.
            if (dataX.Count != dataY.Count ||
                dataX.Count != smoothedPointsX.Count ||
                dataX.Count != smoothedPointsY.Count)
                throw new Exception("HardwareData vectors are of inqeual lengths");

            double summOfDistances = 0;

            // Averages the Euclidean distance between each raw position and its smoothed position;
            // for raw (1, 1) and smoothed (1.3, 1.4) that sample adds 0.5.
            for (var i = 0; i < dataX.Count; i++)
            {
                var pr = new SC.PointD(dataX[i].Value, dataY[i].Value);
                // The smoothed value is read from each point's Y, and the position coordinates are
                // rebuilt from it.
                var ps = new SC.PointD(smoothedPointsX[i].Y, smoothedPointsY[i].Y);
                var distance = Math.Sqrt(Math.Pow(pr.X - ps.X, 2) + Math.Pow(pr.Y - ps.Y, 2));
                summOfDistances += distance;
            }
            return summOfDistances / intervalData.Count;
        }

        public static double GetSmoothness3(IList<AnalyzeInfo2D> data)
        {
            if (data.IsNullOrEmpty())
                return Double.NaN;

            TimeInterval interval = new TimeInterval(data[0].Time, data[data.Count - 1].Time);
            return GetSmoothness3(data, interval);
        }

        /// <summary>
        /// For each sample, the turn of the acceleration vector since the previous sample, scaled
        /// from degrees to [0, 1], is weighted by acceleration and speed, and the total is averaged
        /// over the sample count. A 90° turn gives 0.5, so with acceleration 4 and speed 2 that
        /// sample adds 4.
        /// </summary>
        public static double GetSmoothness3(IList<AnalyzeInfo2D> data, SC.TimeInterval interval)
        {
            if (data.IsNullOrEmpty())
                return Double.NaN;
            var intervalData = GetInterval(data, interval);
            if (intervalData.Count == 0) return 0;

            double smothness = 0;
            // The first sample is compared with itself, so its angle is 0 and it adds nothing.
            var prevPoint = intervalData[0];
            foreach (var point in intervalData)
            {
                var angle = Vector.AngleBetween(point.AccelerationVector, prevPoint.AccelerationVector);
                angle = Math.Abs(angle/180); // [0; 1]
                smothness += angle*point.Acceleration*point.Speed;
                prevPoint = point;
            }
            return smothness/intervalData.Count;
        }

        /// <summary>
        /// Builds a new list of the samples whose time the interval spans, keeping their original
        /// order, and returns an empty list for empty input.
        /// </summary>
        private static IList<AnalyzeInfo2D> GetInterval(IEnumerable<AnalyzeInfo2D> data, SC.TimeInterval interval)
        {
            if (data.IsNullOrEmpty())
                return new List<AnalyzeInfo2D>();

            var intervalData = new List<AnalyzeInfo2D>();
            foreach (var item in data)
            {
                if (interval.Spans(item.Time))
                    intervalData.Add(item);
            }
            return intervalData;
        }
    }

    /// <summary>
    /// Identifies each scalar fact the helper computes, with weight distribution split into its
    /// four sides.
    /// </summary>
    public enum IntervalFactType
    {
        MaxWeightDistributionLeft = 0,
        MaxWeightDistributionRight,
        MaxWeightDistributionHeel,
        MaxWeightDistributionToe,

        TotalXShift,
        TotalYShift,

        Smoothness1,
        Smoothness2,
        Smoothness3,
    }
}
