/*
 * Converts center-of-pressure samples into left/right and heel/toe distribution ratios and
 * computes position, velocity and acceleration records from a CoP time series. Each sample's ratio
 * comes from the first source that applies, in a fixed order. That order covers a phase stance
 * when the sample has none, both-foot pressure sums, the sample's own foot centers, the phase
 * stance, and finally the force plate's area. Left-handed results mirror the left/right ratio. The
 * statistics routine sorts and deduplicates by time, then uses three-point neighborhoods, copying
 * neighbor records at both ends.
 */
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Math;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataViews;
using TelnoRen.Model.Interfaces.Analysis.FootPrints;
using TelnoRen.Model.Interfaces.Analysis.Stance;
using UnitsNet;

namespace TelnoRen.Model.Analysis.CenterOfPressure;
using MelraLin.Collect.Core.SensorPlate.Versions;

internal static class CenterOfPressureAnalysisUtils
{
    /// <summary>
    /// The average foot length of an adult male is 11 inches (27.94 cm). Use .2 m.
    /// </summary>
    private const double AverageFootLengthMeters = .2;
    /// <summary>
    /// Half of 0.2 m, so heel/toe maps a Y offset of -0.1..0.1 m from the stance center onto 0..1.
    /// </summary>
    private const double MaxHeelToeCopMeters = AverageFootLengthMeters / 2d;

    /// <summary>
    /// Live overload that applies the same phase stance to every sample. Because this is an
    /// iterator, the null check runs only when enumeration starts, not at the call.
    /// </summary>
    public static IEnumerable<CopDistributionSample> GetDistributionSamples(
        IEnumerable<CopSample> copSamples,
        IStanceSample? phaseStance,
        ISensorPlateVersion sensorPlateVersion,
        bool isLeftHanded)
    {
        ArgumentNullException.ThrowIfNull(copSamples);

        var reliablePressureData = IsReliablePressureData(sensorPlateVersion);

        foreach (var copSample in copSamples)
        foreach (var copDistributionSample in
                 GetCopDistributionSamples(
                     sensorPlateVersion,
                     isLeftHanded,
                     copSample,
                     phaseStance,
                     reliablePressureData))
        {
            yield return copDistributionSample;
        }
    }

    /// <summary>
    /// Playback overload that looks up the phase stance for each sample's own time. A null result,
    /// or no stance at that time, passes null downstream.
    /// </summary>
    public static IEnumerable<CopDistributionSample> GetDistributionSamples(
        IEnumerable<CopSample> copSamples,
        IPhaseStanceAnalysisResult? phaseStanceAnalysisResult,
        ISensorPlateVersion sensorPlateVersion,
        bool isLeftHanded)
    {
        ArgumentNullException.ThrowIfNull(copSamples);

        var reliablePressureData = IsReliablePressureData(sensorPlateVersion);

        foreach (var copSample in copSamples)
        {
            var phaseStance = phaseStanceAnalysisResult?.GetPhaseStanceForTime(copSample.Time);

            foreach (var copDistributionSample in
                     GetCopDistributionSamples(
                         sensorPlateVersion,
                         isLeftHanded,
                         copSample,
                         phaseStance?.Stance,
                         reliablePressureData))
            {
                yield return copDistributionSample;
            }
        }
    }

    /// <summary>
    /// Only a pressure pad reporting version 5 counts as reliable. A missing pad gives false.
    /// </summary>
    private static bool IsReliablePressureData(ISensorPlateVersion sensorPlateVersion)
    {
        return sensorPlateVersion.PressurePad is { Version: 5 };
    }

    /// <summary>
    /// Yields at most one sample per CoP sample. It yields none only when no source applies. A null
    /// CoP still yields a sample, with null X and Y.
    /// </summary>
    private static IEnumerable<CopDistributionSample> GetCopDistributionSamples(
        ISensorPlateVersion sensorPlateVersion,
        bool isLeftHanded,
        CopSample copSample,
        IStanceSample? phaseStance,
        bool reliablePressureData)
    {
        Ratio2? copDistribution;

        if (copSample.Cop is not { } cop)
        {
            copDistribution = default;
        }
        else
        {
            // A phase stance takes priority only when the sample carries no stance of its own.
            if (phaseStance != null && copSample.Stance == null)
            {
                copDistribution = GetCopDistribution(phaseStance, cop);
            }
            else if (copSample.Stance is StanceSamplePressure { LeftFoot.HasData: true, RightFoot.HasData: true } stancePressure
                     && (phaseStance == null || reliablePressureData))
            {
                // this is only render time, so pressure sums represent the data collected up to and including the current frame.
                copDistribution = GetCopDistribution(
                    stancePressure.LeftFoot.PressureStats?.Sum ?? 0,
                    stancePressure.RightFoot.PressureStats?.Sum ?? 0);
            }
            else if (copSample.Stance is { IsValid: true })
            {
                // A valid own stance uses its foot centers. When neither center is present, the
                // result is null.
                copDistribution = GetCopDistribution(copSample.Stance, cop);
            }
            else if (phaseStance != null)
            {
                // Throws ArgumentException if the phase stance is not valid.
                copDistribution = GetCopDistribution(phaseStance, cop);
            }
            else if (sensorPlateVersion.ForcePlate != null)
            {
                // Treats CoP coordinates as offsets from the plate center. Example: a 0.6 m wide
                // plate gives center.X 0.3, so cop.X 0 maps to 0.5 and cop.X 0.3 maps to 1.0. With
                // a 0.4 m depth, cop.Y 0.2 maps heel/toe to 0. Values are not clamped.
                var totalArea = sensorPlateVersion.ForcePlate.TotalArea;
                var center = totalArea / 2;

                var dist = Ratio.FromDecimalFractions(
                    (center.X.Meters + cop.X.Meters) / totalArea.X.Meters);
                var heelToe = Ratio.FromDecimalFractions(
                    (center.Y.Meters - cop.Y.Meters) / totalArea.Y.Meters);

                copDistribution = new Ratio2(dist, heelToe);
            }
            else
            {
                yield break;
            }
        }

        // Mirrors only the left/right part, so 0.3 becomes 0.7. Heel/toe is kept as is.
        if (isLeftHanded && copDistribution != null)
        {
            copDistribution = new Ratio2(
                Ratio.FromDecimalFractions(1) - (copDistribution.Value).X,
                copDistribution.Value.Y);
        }

        var copDistributionSample = new CopDistributionSample(
            copDistribution?.X,
            copDistribution?.Y,
            copSample.Time);

        yield return copDistributionSample;
    }

    /// <summary>
    /// Heel/toe is fixed at 0.5 because pressure sums carry no position. Example: left 30 and right
    /// 10 give 0.75. Sums below 0.001 give null.
    /// </summary>
    public static Ratio2? GetCopDistribution(
        double leftFootPressureSum,
        double rightFootPressureSum)
    {
        var heelToe = Ratio.FromDecimalFractions(.5);
        var dist = GetLeftRightDistribution(leftFootPressureSum, rightFootPressureSum);
        if (dist == null)
        {
            return default;
        }

        return new Ratio2(dist.Value, heelToe);
    }

    /// <summary>
    /// Callers must pass a valid stance, or this throws.
    /// </summary>
    public static Ratio2? GetCopDistribution(
        IStanceSample stance,
        Length2d copPosition)
    {
        if (!stance.IsValid)
        {
            throw new ArgumentException("Value should be valid.", nameof(stance));
        }

        return GetStanceDistribution(copPosition, stance.LeftFootCenter, stance.RightFootCenter);
    }

    /// <summary>
    /// Front share of vertical force, with heel/toe measured from the phase stance center, or from
    /// the origin when there is none. Forces below 0.001 kgf count as zero. A total at or below the
    /// minimum person weight gives null. Example: front 60 and back 20 give 0.75.
    /// </summary>
    public static Ratio2? GetDualForcePlateDistribution(
        IStanceSample? phaseStance,
        Length2d copPosition,
        ForceSample forcesFront,
        ForceSample forcesBack)
    {
        var center = phaseStance?.Center ?? Length2d.Zero;
        var heelToe = GetHeelToeDistribution(copPosition, center);

        const double zero = .001;
        var fzFront = forcesFront.Fz.KilogramsForce < zero ? Force.Zero : forcesFront.Fz;
        var fzBack = forcesBack.Fz.KilogramsForce < zero ? Force.Zero : forcesBack.Fz;
        var forceSum = fzFront + fzBack;

        if (forceSum.KilogramsForce < zero)
        {
            return default;
        }

        if (forceSum.KilogramsForce <= PersonWeightConstants.MinimumPersonWeight.Kilograms)
        {
            return default;
        }

        /*
            If the person is off on the far right or the far left of the plate, we should
            have a distribution of 100% left or right depending on which direction they go.
            Just so happens that Fz is 0 when they're off the plate so it does work out that
            this works and left/right is correct.
            This could solve a problem which makes report data not have any data for some
            distributions. That's because no foot prints were seen by he FootPrintAnalysis
            because each force plate individually is not registering a foot because the
            person is off the plate but it's not checking dual plates. The CoP distribution
            for that time were 0 which would not allow building a score.
         */
        var frontPercent = Ratio.FromDecimalFractions(fzFront / forceSum);

        return new Ratio2(frontPercent, heelToe);
    }

    private static Ratio2? GetCopDistributionFromFeet(
        Length2d copPosition,
        Length2d leftFootCenter,
        Length2d rightFootCenter)
    {
        // The right foot's X is the 0 end and the left foot's X is the 1 end. Example: right 0.1
        // m, left 0.3 m and CoP 0.25 m give 0.75.
        var dist = Ratio.FromDecimalFractions(
            MathUtils.Lerp(
                copPosition.X.Meters,
                rightFootCenter.X.Meters,
                leftFootCenter.X.Meters,
                0,
                1));

        // Heel/toe is measured from the midpoint between the feet.
        var stanceCenter = (leftFootCenter + rightFootCenter) / 2;
        var heelToe = GetHeelToeDistribution(copPosition, stanceCenter);

        return new Ratio2(dist, heelToe);
    }

    private static Ratio2 GetCopDistributionFromSingleFoot(
        Length2d footCenter,
        Length2d copPosition,
        Foot foot)
    {
        var heelToe = GetHeelToeDistribution(copPosition, footCenter);
        // Matches the two-foot scale, where the left foot is 1 and the right foot is 0.
        var dist = foot == Foot.Left ? Ratio.FromDecimalFractions(1) : Ratio.FromDecimalFractions(0);

        return new Ratio2(dist, heelToe);
    }

    /// <summary>
    /// Example: a CoP 0.05 m above the stance center in Y gives 0.75, and 0.1 m gives 1.
    /// </summary>
    internal static Ratio GetHeelToeDistribution(Length2d copPosition, Length2d stanceCenter)
    {
        var copToStanceCenter = copPosition - stanceCenter;
        var val = MathUtils.Lerp(
            copToStanceCenter.Y.Meters,
            -MaxHeelToeCopMeters,
            MaxHeelToeCopMeters,
            0,
            1);
        return Ratio.FromDecimalFractions(val);
    }

    private static Ratio? GetLeftRightDistribution(
        double leftFootPressureSum,
        double rightFootPressureSum)
    {
        var sum = leftFootPressureSum + rightFootPressureSum;
        const double eps = .001; // .1%
        if (sum < eps)
        {
            return default;
        }

        // Left foot's share of the combined sum.
        return Ratio.FromDecimalFractions(leftFootPressureSum / sum);
    }

    /// <summary>
    /// Prefers both feet, then the left foot alone, then the right foot alone. With neither foot
    /// center, returns null.
    /// </summary>
    private static Ratio2? GetStanceDistribution(
        Length2d copPosition,
        Length2d? leftFootCenter,
        Length2d? rightFootCenter)
    {
        if (leftFootCenter is { } leftFootPosition && rightFootCenter is { } rightFootPosition)
        {
            return GetCopDistributionFromFeet(copPosition, leftFootPosition, rightFootPosition);
        }

        if (leftFootCenter is { } leftPos)
        {
            return GetCopDistributionFromSingleFoot(leftPos, copPosition, Foot.Left);
        }

        if (rightFootCenter is { } rightPos)
        {
            return GetCopDistributionFromSingleFoot(rightPos, copPosition, Foot.Right);
        }

        return default;
    }

    /// <summary>
    /// Returns an empty array for fewer than three distinct times or on any exception. Otherwise it
    /// returns one record per distinct time, in time order.
    /// </summary>
    internal static AnalyzeInfo2D[] CalculateCopStatistics(
        IReadOnlyList<CopSample> samples)
    {
        try
        {
            if (samples.Count == 0)
            {
                return [];
            }

            // Sorts a copy, so the caller's list is left unchanged. After sorting, only the first
            // sample at each time is kept.
            var sorted = new List<CopSample>(samples);
            sorted.Sort((a, b) => a.Time.CompareTo(b.Time));
            var uniq = new List<CopSample>(sorted.Count);
            TimeSpan? lastTime = null;
            for (var i = 0; i < sorted.Count; i++)
            {
                if (lastTime == null || sorted[i].Time != lastTime)
                {
                    uniq.Add(sorted[i]);
                    lastTime = sorted[i].Time;
                }
            }

            samples = uniq;
            if (samples.Count == 0)
            {
                Log.Model.Warn("Skipping. No CoP distribution samples.");
                return [];
            }

            // Each interior record needs a neighbor on both sides. With exactly three samples,
            // only index 1 is computed directly.
            if (samples.Count < 3)
            {
                Log.Model.Trace("Skipping. Not enough CoP distribution samples (need >= 3)");
                return [];
            }

            // The message is built only when trace logging is enabled.
            if (Log.Model.IsTraceEnabled) Log.Model.Trace(new Func<string>(() =>
            {
                return $"Calculating... {Environment.NewLine}\t" +
                       $"{nameof(samples.Count)}: {samples.Count}, " +
                       $"{Environment.NewLine}\t" +
                       $"Time: {samples.First().Time}, " +
                       $"{samples.First().Cop}";
            })());

            var posVelAccArr = new AnalyzeInfo2D[samples.Count];

            for (var i = 1; i < samples.Count - 1; i++)
            {
                var m = samples[i - 1];
                var c = samples[i];
                var p = samples[i + 1];

                if (m == null || c == null || p == null)
                {
                    posVelAccArr[i] = null;
                    continue;
                }

                // c for current because m cant be less that 0
                posVelAccArr[i] = new AnalyzeInfo2D(c.Cop, m.Cop, p.Cop, c.Time, m.Time, p.Time);
            }

            var first = samples[0];
            var last = samples[^1];

            if (first == null || first.Cop == null)
            {
                posVelAccArr[0] = null;
            }
            else
            {
                // The endpoints copy the nearest interior record and replace only Position and
                // Time.
                posVelAccArr[0] = posVelAccArr[1] with { Position = first.Cop.Value, Time = first.Time };
            }

            if (last == null || last.Cop == null)
            {
                posVelAccArr[^1] = null;
            }
            else
            {
                posVelAccArr[^1] = posVelAccArr[^2] with { Position = last.Cop.Value, Time = last.Time };
            }

            return posVelAccArr;
        }
        catch (Exception e)
        {
            // Any failure is logged and yields an empty array.
            Log.Model.Error(e, "COG analysis failed. Returning null");
            return [];
        }
    }

    /// <summary>
    /// Used only to choose a left/right value of 1 or 0 for a single foot.
    /// </summary>
    private enum Foot
    {
        Left,
        Right
    }
}
