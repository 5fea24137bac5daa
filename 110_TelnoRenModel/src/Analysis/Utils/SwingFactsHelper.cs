using System;
using System.Collections.Generic;
using System.Linq;

using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
using TimeInterval = MelraLin.Utils.Types.TimeInterval;
using Vector2 = MelraLin.Utils.Types.Vector2;

using TelnoRen.Model.DataComputation;
using TelnoRen.Model.Interfaces.Analysis;

using UnitsNet;

namespace TelnoRen.Model.Analysis.Utils;

/// <summary>
/// Helper class to calculate various swing facts for a given time interval.
/// </summary>
public static class SwingFactsHelper
{
    /// <summary>
    /// Gets the total X shift in Newtons for the specified time interval using the Fx stream data. Note
    /// that this takes the absolute value of the X component.
    /// </summary>
    /// <param name="fxStreamData">The force X stream data.</param>
    /// <param name="interval">Time interval</param>
    /// <returns>The X shift in Newtons for the specified time interval.</returns>
    public static Force GetTotalXShift(IEnumerable<TimeSample<Force>> fxStreamData, TimeInterval interval)
    {
        ArgumentNullException.ThrowIfNull(fxStreamData);

        Force totalMoveX = Force.Zero;

        foreach (var fxTimeSample in fxStreamData)
        {
            if (fxTimeSample.Time >= interval.Start && fxTimeSample.Time <= interval.End)
            {
                // Magnitudes are summed, so opposite pushes add up instead of cancelling: +3 N
                // then -3 N totals 6 N, not 0 N.
                totalMoveX += Force.FromNewtons(Math.Abs(fxTimeSample.Data.Newtons));
            }
        }

        return totalMoveX;
    }

    /// <summary>
    /// Gets the total Y shift in Newtons for the specified time interval using the Fy stream data. Note
    /// that this takes the absolute value of the Y component.
    /// </summary>
    /// <param name="fyStreamData">The force Y stream data.</param>
    /// <param name="interval">Time interval</param>
    /// <returns>The Y shift in Newtons for the specified time interval.</returns>
    public static Force GetTotalYShift(IEnumerable<TimeSample<Force>> fyStreamData, TimeInterval interval)
    {
        ArgumentNullException.ThrowIfNull(fyStreamData);

        Force totalMoveY = Force.Zero;

        foreach (var fyTimeSample in fyStreamData)
        {
            if (fyTimeSample.Time >= interval.Start && fyTimeSample.Time <= interval.End)
            {
                // As for X, magnitudes are summed, so a total of zero means every sample in the
                // interval was zero.
                totalMoveY += Force.FromNewtons(Math.Abs(fyTimeSample.Data.Newtons));
            }
        }

        return totalMoveY;
    }

    /// <summary>
    /// Gets the maximum weight distribution for the specified time interval.
    /// </summary>
    /// <param name="cogPercentData">The cog percent data.</param>
    /// <param name="interval">The time interval to evaluate.</param>
    /// <returns>The maximum weight distribution.</returns>
    public static WeightDistribution GetMaxWeightDistribution(IReadOnlyList<AnalyzeInfo2D> cogPercentData, TimeInterval interval)
    {
        // Null or empty input returns a default distribution before the null check further down is
        // reached, so that check never throws.
        if (cogPercentData.IsNullOrEmpty())
        {
            return new WeightDistribution();
        }

        ArgumentNullException.ThrowIfNull(cogPercentData);

        List<AnalyzeInfo2D> cogRelevantData = GetInterval(cogPercentData, interval);

        // The seeds sit at the opposite extremes so the first position overwrites them. If no
        // sample in the interval has a position, they survive until the clamps below turn all four
        // into zero.
        WeightDistribution ret = new()
        {
            LeftFoot = double.MaxValue,
            RightFoot = double.MinValue,
            Toe = double.MinValue,
            Heel = double.MaxValue
        };

        foreach (AnalyzeInfo2D cogPercentDatum in cogRelevantData)
        {
            if (cogPercentDatum.Position != null)
            {
                ret.LeftFoot = Math.Min(ret.LeftFoot, cogPercentDatum.Position.Value.X.Meters);
                ret.RightFoot = Math.Max(ret.RightFoot, cogPercentDatum.Position.Value.X.Meters);

                ret.Toe = Math.Max(ret.Toe, cogPercentDatum.Position.Value.Y.Meters);
                ret.Heel = Math.Min(ret.Heel, cogPercentDatum.Position.Value.Y.Meters);
            }
        }

        // Left and heel are taken from the most negative X and Y, and right and toe from the most
        // positive. For example, X running from -0.04 m to 0.02 m gives left 0.04 and right 0.02.
        // A side the centre of gravity never crosses clamps to zero.
        ret.LeftFoot = Math.Max(0.0, -ret.LeftFoot);
        ret.RightFoot = Math.Max(0.0, ret.RightFoot);
        ret.Toe = Math.Max(0.0, ret.Toe);
        ret.Heel = Math.Max(0.0, -ret.Heel);

        return ret;
    }

    /// <summary>
    /// Gets the smoothness of the swing with the calculation method #1
    /// </summary>
    /// <param name="data">The swing data:</param>
    /// <returns>The smoothness</returns>
    public static double GetSmoothness1(IReadOnlyList<AnalyzeInfo2D> data)
    {
        if (data.IsNullOrEmpty())
        {
            return double.NaN;
        }

        // The whole list is used as the interval, which assumes the samples are in time order.
        TimeInterval interval = new TimeInterval(data[0].Time, data[data.Count - 1].Time);

        return GetSmoothness1(data, interval);
    }

    /// <summary>
    /// Gets the smoothness of the swing with the calculation method #1
    /// </summary>
    /// <param name="data">The swing data</param>
    /// <param name="interval">The interval to calculate on</param>
    /// <returns>The smoothness</returns>
    public static double GetSmoothness1(IReadOnlyList<AnalyzeInfo2D> data, TimeInterval interval)
    {
        if (data.IsNullOrEmpty())
        {
            return double.NaN;
        }

        var swingPathData = GetInterval(data, interval);

        if (swingPathData.Count == 0)
        {
            return 0.0;
        }

        double averageX = 0.0;
        foreach (var accelData in swingPathData)
        {
            if (accelData.Acceleration != null)
            {
                averageX += accelData.Acceleration.Value.MetersPerSecondSquared;
            }
        }
        // The divisor counts samples without acceleration too, so missing values pull the mean
        // towards zero.
        averageX /= swingPathData.Count;

        // The score is the variance of the acceleration magnitude over the interval. Samples with
        // no acceleration add nothing to the sum but still count in the divisor.
        double sum = 0.0;
        foreach (var accelData in swingPathData)
        {
            if (accelData.Acceleration != null)
            {
                sum += Math.Pow(accelData.Acceleration.Value.MetersPerSecondSquared - averageX, 2);
            }
        }
        sum /= swingPathData.Count;

        return sum;
    }

    /// <summary>
    /// Gets the smoothness of the swing with the calculation method #2.
    /// </summary>
    /// <param name="data">The swing data</param>
    /// <returns>The smoothness</returns>
    public static double GetSmoothness2(IReadOnlyList<AnalyzeInfo2D> data)
    {
        if (data.IsNullOrEmpty())
        {
            return double.NaN;
        }

        TimeInterval interval = new TimeInterval(data[0].Time, data[data.Count - 1].Time);

        return GetSmoothness2(data, interval);
    }

    /// <summary>
    /// Gets the smoothness of the swing with the calculation method #2.
    /// </summary>
    /// <param name="data">The swing data</param>
    /// <param name="interval">The interval to calculate on</param>
    /// <returns>The smoothness</returns>
    public static double GetSmoothness2(IReadOnlyList<AnalyzeInfo2D> data, TimeInterval interval)
    {
        if (data.IsNullOrEmpty())
        {
            return double.NaN;
        }

        var swingPathData = GetInterval(data, interval);

        if (swingPathData.Count == 0)
        {
            // An interval with no samples scores 0, while null or empty input scores NaN. Callers
            // can therefore tell the two cases apart.
            return 0.0;
        }

        List<TimeSample<double>> xPosData = [];
        List<TimeSample<double>> yPosData = [];
        List<AnalyzeInfo2D> positionedData = [];
        for (int i = 0; i < swingPathData.Count; i++)
        {
            AnalyzeInfo2D swingPositionData = swingPathData[i];
            if (swingPositionData.Position != null)
            {
                xPosData.Add(new TimeSample<double>(swingPositionData.Time, swingPositionData.Position.Value.X.Meters));
                yPosData.Add(new TimeSample<double>(swingPositionData.Time, swingPositionData.Position.Value.Y.Meters));
                positionedData.Add(swingPositionData);
            }
        }


        // Both axes use the same 21-point window so the smoothed X and Y lists stay paired index
        // by index.
        var smoothedXPosData = Numerics.SmoothBySavitzkyGolay(xPosData, 21);
        var smoothedYPosData = Numerics.SmoothBySavitzkyGolay(yPosData, 21);

        List<Vector2> smoothedPath = new List<Vector2>(smoothedXPosData.Count);
        for (int i = 0; i < smoothedXPosData.Count; i++)
        {
            smoothedPath.Add(new Vector2(smoothedXPosData[i].Data, smoothedYPosData[i].Data));
        }

        double sum = 0.0;
        for (int i = 0; i < smoothedPath.Count; i++)
        {
            // The smoothed list holds only samples that had a position, so it is indexed here
            // against the list of those same samples.
            Length2d? swingPosition = positionedData[i].Position;
            if (swingPosition != null)
            {
                Vector2 smoothedPosition = smoothedPath[i];

                var diff = Math.Sqrt(
                    Math.Pow(swingPosition.Value.X.Meters - smoothedPosition.X, 2) + Math.Pow(swingPosition.Value.Y.Meters - smoothedPosition.Y, 2));

                sum += diff;
            }
        }

        // This averages the distance from the raw path to the smoothed path, dividing by the
        // interval count.
        return sum / swingPathData.Count;
    }

    /// <summary>
    /// Gets the smoothness of the swing with the calculation method #3.
    /// </summary>
    /// <param name="data">The swing data</param>
    /// <returns>The smoothness</returns>
    public static double GetSmoothness3(IReadOnlyList<AnalyzeInfo2D> data)
    {
        if (data.IsNullOrEmpty())
        {
            return double.NaN;
        }

        TimeInterval interval = new TimeInterval(data[0].Time, data[data.Count - 1].Time);

        return GetSmoothness3(data, interval);
    }

    /// <summary>
    /// Gets the smoothness of the swing with the calculation method #3.
    /// </summary>
    /// <param name="data">The swing path data</param>
    /// <param name="interval">The interval to calculate on</param>
    /// <returns>The smoothness</returns>
    public static double GetSmoothness3(IReadOnlyList<AnalyzeInfo2D> data, MelraLin.Utils.Types.TimeInterval interval)
    {
        if (data.IsNullOrEmpty())
        {
            return double.NaN;
        }

        var swingPathData = GetInterval(data, interval);

        if (swingPathData.Count == 0)
        {
            return 0.0;
        }

        double sum = 0.0;
        // Starting from the first sample means the first valid sample is compared with itself and
        // adds a zero angle.
        AnalyzeInfo2D previousValues = swingPathData[0];
        foreach (AnalyzeInfo2D swingData in swingPathData)
        {
            if (swingData.AccelerationVector == null || swingData.Acceleration == null || swingData.SpeedAbsolute == null)
            {
                continue;
            }

            // A previous sample with no acceleration vector is replaced by the current one and the
            // step is skipped, so each angle is always measured between two valid vectors.
            if (previousValues.AccelerationVector == null)
            {
                previousValues = swingData;
                continue;
            }

            var percentAngle = Vector2.AngleBetweenDegrees(new Vector2(swingData.AccelerationVector.Value.X.MetersPerSecondSquared, swingData.AccelerationVector.Value.Y.MetersPerSecondSquared),
                new Vector2(previousValues.AccelerationVector.Value.X.MetersPerSecondSquared, previousValues.AccelerationVector.Value.Y.MetersPerSecondSquared));
            // This maps the angle to 0..1, so a full reversal of 180 degrees gives 1 and the same
            // direction gives 0.
            percentAngle = Math.Abs(percentAngle / 180.0);

            // Each step is weighted by acceleration times speed, so direction changes at high
            // speed dominate the score. The final sum is divided by all samples in the interval,
            // skipped ones included.
            sum += percentAngle * swingData.Acceleration.Value.MetersPerSecondSquared * swingData.SpeedAbsolute.Value.MetersPerSecond;
            previousValues = swingData;
        }

        return sum / swingPathData.Count;
    }

    /// <summary>
    /// Gets the time slice of the swing path based on the interval provided.
    /// </summary>
    /// <param name="data">The swing data</param>
    /// <param name="interval">The interval to calculate on</param>
    /// <returns>The samples that fall within the interval.</returns>
    private static List<AnalyzeInfo2D> GetInterval(IReadOnlyList<AnalyzeInfo2D> data, TimeInterval interval)
    {
        List<AnalyzeInfo2D> swingPathDataInterval = [];

        PersonWeightHelper.FilterByTimeInterval(data, interval, static s => s.Time, swingPathDataInterval);

        return swingPathDataInterval;
    }
}
