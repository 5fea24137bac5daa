/*
 * Estimates a person's mass from force-plate samples. It averages the vertical force Fz, read in
 * kilograms-force, and returns the result as kilograms. GetPersonWeight finds the first second of
 * samples with GetIntervalOfPersonStandingStill, collects them with FilterByTimeInterval and
 * averages them with ArrayMath.Mean. The GetAverageWeight overloads average every sample they are
 * given.
 */
using DynamicData.Kernel;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.Utils.Types;
using TelnoRen.Utilities.Math;
using System.Collections.Generic;
using System.Linq;
using UnitsNet;

namespace TelnoRen.Model.DataComputation;

public static class PersonWeightHelper
{
    private static readonly System.TimeSpan IdealStandingStillDuration = System.TimeSpan.FromSeconds(1);

    /// <summary>
    /// Returns 0 kg for an empty list, where Average would otherwise throw.
    /// </summary>
    public static Mass GetAverageWeight(IReadOnlyList<ForceSample> frames)
    {
        if (frames.Count == 0)
        {
            return Mass.FromKilograms(0.0);
        }

        return Mass.FromKilograms(frames.Average(f => f.Fz.KilogramsForce));
    }

    /// <summary>
    /// Unlike the list overload, an empty array gives Optional.None rather than 0 kg, so callers
    /// can tell that there were no samples.
    /// </summary>
    public static Optional<Mass> GetAverageWeight(ForceSample[] standStillSamples)
    {
        if (standStillSamples.Length == 0)
        {
            return Optional<Mass>.None;
        }

        return Mass.FromKilograms(standStillSamples.Average(f => f.Fz.KilogramsForce));
    }

    /// <summary>
    /// Requires at least one frame, because frames[0] throws on an empty list. The scan always
    /// stops by index 0 at the latest, since the first sample's time equals start. For samples at
    /// 0, 0.4, 0.8 and 1.2 s, the interval is 0–0.8 s.
    /// </summary>
    public static TimeInterval GetIntervalOfPersonStandingStill(IReadOnlyList<ForceSample> frames)
    {
        System.TimeSpan start = frames[0].Time;
        System.TimeSpan desiredEnd = start + IdealStandingStillDuration;

        // Scan backward from the last sample to find the last one within the ideal duration.
        System.TimeSpan actualEnd = start;
        for (int i = frames.Count - 1; i >= 0; i--)
        {
            if (frames[i].Time <= desiredEnd)
            {
                actualEnd = frames[i].Time;
                break;
            }
        }

        return new TimeInterval(start, actualEnd);
    }

    public static Mass GetPersonWeight(IReadOnlyList<ForceSample> data)
    {
        // Empty data throws here, before the zero guard below is reached.
        TimeInterval interval = GetIntervalOfPersonStandingStill(data);

        var forces = new List<ForceSample>();
        FilterByTimeInterval(
            data,
            interval,
            f => f.Time,
            forces);

        if (forces.Count == 0)
        {
            return Mass.FromKilograms(0.0);
        }

        double[] forceSamples = new double[forces.Count];
        for (int i = 0; i < forces.Count; i++)
        {
            forceSamples[i] = forces[i].Fz.KilogramsForce;
        }

        // Averages the first forces.Count entries, which here is the whole array.
        double meanForce = ArrayMath.Mean(forceSamples, forces.Count);
        return Mass.FromKilograms(meanForce);
    }

    /// <summary>
    /// Both bounds are inclusive. Matches are appended to result without clearing it, so any
    /// entries the caller already holds are kept.
    /// </summary>
    public static void FilterByTimeInterval<T>(
        IReadOnlyList<T> source,
        TimeInterval interval,
        System.Func<T, System.TimeSpan> getTime,
        List<T> result)
    {
        for (int i = 0; i < source.Count; i++)
        {
            T item = source[i];
            System.TimeSpan time = getTime(item);
            if (time >= interval.Start && time <= interval.End)
            {
                result.Add(item);
            }
        }
    }
}
