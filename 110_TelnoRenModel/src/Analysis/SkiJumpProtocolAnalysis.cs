/*
 * Analyzes force plate recordings of a ski jump, either to estimate the jumper's mass or to build
 * an angular momentum view. Create is the entry for the view. It reads the standstill and takeoff
 * bookmarks and averages the six force and moment channels over a 100 ms standstill window. The
 * standstill centre of pressure becomes the horizontal start of the centre of mass, and the
 * samples between the two bookmarks go to AngularMomentumViewFactory. FindPersonMass instead
 * detects liftoff as Fz dropping below zero and starts the same short window one second earlier.
 * The static methods share no state.
 */
using DynamicData.Kernel;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Entities.Bookmarks;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Analysis.DataViews.AngularMomentum;
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using TelnoRen.Model.Interfaces.Analysis.DataViews.AngularMomentum;
using TelnoRen.Model.Interfaces.Types;
using TelnoRen.Utilities.Math;
using UnitsNet;

namespace TelnoRen.Model.Analysis;

using MelraLin.Collect.ForcePlate;
using TelnoRen.Model.DataComputation;

public sealed class SkiJumpProtocolAnalysis : ProtocolAnalysis, IDisposable
{
    public static Optional<AngularMomentumView?> Create(
        IForcePlateViewBase? forceData,
        Length3 initialCenterOfMass,
        BookmarkList bookmarks)
    {
        if (forceData is null)
        {
            // A missing force plate yields an Optional that holds a null view, not Optional None.
            return (AngularMomentumView?)null;
        }

        return GetAngularMomentumView(bookmarks, forceData.Data, initialCenterOfMass);
    }

    /// <summary>
    /// Finds the liftoff (first frame with Fz below zero) after the peak Fz frame.
    /// </summary>
    public static bool FindLiftOff(IReadOnlyList<ForceSample> forceFrames, out int indexLiftOff, out int indexMaxForce)
    {
        // Stays -1 unless a frame after frame 0 has a higher Fz than every frame before it. So a
        // recording whose frame 0 is the peak before liftoff reports failure. The list needs at
        // least one frame.
        indexMaxForce = -1;
        ForceSample maxForceFrame = forceFrames[0];

        for (int i = 1; i < forceFrames.Count; i++)
        {
            ForceSample currentFrame = forceFrames[i];

            if (currentFrame.Fz > maxForceFrame.Fz)
            {
                maxForceFrame = currentFrame;
                indexMaxForce = i;
            }

            // The peak check runs before this break, so the peak is searched up to and including
            // the first frame with negative Fz. Example: Fz 700, 900, 1200, 300, -5 gives a peak
            // at index 2, and the scan stops at index 4.
            if (currentFrame.Fz < Force.Zero)
            {
                break;
            }
        }

        if (indexMaxForce == -1)
        {
            Log.Model.Info("Unable to find max force");
            indexLiftOff = -1;
            return false;
        }

        // Rescans from the peak for the first negative Fz, which in the example above is index 4
        // again.
        indexLiftOff = FindLiftOff(forceFrames, indexMaxForce);
        if (indexLiftOff == -1)
        {
            Log.Model.Info("Could not detect liftoff after max force, person never left force plate");
            return false;
        }

        return true;
    }

    public static Optional<Mass> FindPersonMass(IReadOnlyList<ForceSample> forceFrames)
    {
        if (!FindLiftOff(forceFrames, out int indexLiftOff, out int indexMaxForce))
        {
            return Optional<Mass>.None;
        }

        // The window comes from liftoff detection, not from bookmarks, so this path works on raw
        // frames alone.
        var standstillBeforeJump = FindStandStillBeforeJump(forceFrames, indexLiftOff);

        return PersonWeightHelper.GetAverageWeight(GetStandStillSamples(forceFrames, standstillBeforeJump));
    }

    /// <summary>
    /// Standing still is looked for just before the liftoff during a Bookmark time of 1 second.
    /// </summary>
    public static TimeSpan FindStandStillBeforeJump(IReadOnlyList<ForceSample> forceFrames, int indexLiftOff)
    {
        var liftOffTimestamp = forceFrames[indexLiftOff].Time;
        // Example: a liftoff frame at 4.2 s gives a standstill start of 3.2 s. The samples used
        // are then those from 3.2 s to 3.3 s, chosen by the private GetStandStillSamples.
        return liftOffTimestamp - 1.s();
    }

    public static ForceSample[]? GetStandStillSamples(IReadOnlyList<ForceSample> forceData, BookmarkList bookmarks)
    {
        var bookmarkStandstillBeforeJump =
            bookmarks.TryGetBookmarkFromTypeID(BookmarkPresets.SkiJump.SkiJump3PointsPreset.StandstillBeforeJump.TypeID);
        if (bookmarkStandstillBeforeJump is null)
        {
            Log.Analysis.Warn(
                "Unable to find StandstillBeforeJump bookmark, can not create angular momentum analysis");
            return null;
        }

        // The bookmark time is the start of the 100 ms window, not its centre.
        return GetStandStillSamples(forceData, bookmarkStandstillBeforeJump.Time);
    }

    public static IReadOnlyList<ForceSample>? GetTrimmedSamplesForActivity(BookmarkList bookmarks,
        IReadOnlyList<ForceSample> forceData)
    {
        Bookmark? standStillBeforeJump =
            bookmarks.TryGetBookmarkFromTypeID(
                BookmarkPresets.SkiJump.SkiJump3PointsPreset.StandstillBeforeJump.TypeID);
        Bookmark? takeOff =
            bookmarks.TryGetBookmarkFromTypeID(BookmarkPresets.SkiJump.SkiJump3PointsPreset.TakeOff.TypeID);

        if (standStillBeforeJump is null || takeOff is null)
        {
            Log.Analysis.Warn(
                "One or more of the bookmarks cannot be retrieved, can not create angular momentum analysis");
            return null;
        }

        // Both bounds are exclusive, so the frames exactly at the standstill and takeoff times are
        // dropped. This differs from the inclusive standstill window.
        return forceData.Where(x => (x.Time > standStillBeforeJump.Time) && (x.Time < takeOff.Time)).ToList();
    }

    public void Dispose()
    {
    }

    private static Length2d? CalculateStandstillCop(ForceSample[] standStillSamples)
    {
        /*
         * Calculates the average CoP of the provided samples,
         * using ArrayMath.SampleStdDev on the x- and y- axis values separately and compares to
         * a fixed stability threshold (0.005m). If standard deviation on either axis is too big
         * either due to too few results or wrong value samples, a null result is returned.
         */

        int numberOfValidSamples = 0;
        double totalX = 0, totalY = 0;
        // The arrays are sized for every sample but filled only up to numberOfValidSamples,
        // skipping samples without a CoP. That count is what SampleStdDev is given.
        double[] xValues = new double[standStillSamples.Length];
        double[] yValues = new double[standStillSamples.Length];

        for (int i = 0; i < standStillSamples.Length; i++)
        {
            var cop = standStillSamples[i].CalculateCOP(Length.Zero);
            if (cop is not null)
            {
                var x = cop.Value.X.Meters;
                var y = cop.Value.Y.Meters;
                xValues[numberOfValidSamples] = x;
                yValues[numberOfValidSamples] = y;

                totalX += x;
                totalY += y;

                ++numberOfValidSamples;
            }
        }

        if (numberOfValidSamples == 0)
        {
            return null;
        }

        var averageX = totalX / numberOfValidSamples;
        var averageY = totalY / numberOfValidSamples;

        // A single valid sample is accepted without any stability check.
        if (numberOfValidSamples > 1)
        {
            var stdDevX = ArrayMath.SampleStdDev(xValues, numberOfValidSamples);
            var stdDevY = ArrayMath.SampleStdDev(yValues, numberOfValidSamples);

            // The limit is 0.005 m, or 5 mm, per axis. X is tested first, so when both axes exceed
            // it only X is logged.
            if (stdDevX > 0.005)
            {
                Log.Model.Warn($"Unable to calculate standstill COP due to insufficent stability for CoP.X standstill period ({Length.FromMeters(stdDevX)})");
                return null;
            }
            else if (stdDevY > 0.005)
            {
                Log.Model.Warn($"Unable to calculate standstill COP due to insufficent stability for CoP.Y standstill period ({Length.FromMeters(stdDevY)})");
                return null;
            }
        }

        return new Length2d(averageX, averageY);
    }

    /// <summary>
    /// Finds the liftoff (first frame with Fz below zero) starting at the specified index.
    /// </summary>
    private static int FindLiftOff(IReadOnlyList<ForceSample> forceFrames, int startIndex)
    {
        // Returns -1 when no frame at or after startIndex has negative Fz.
        var indexLiftOff = -1;
        for (int i = startIndex; i < forceFrames.Count; i++)
        {
            if (forceFrames[i].Fz < Force.Zero)
            {
                indexLiftOff = i;
                break;
            }
        }

        return indexLiftOff;
    }

    /// <summary>
    /// Retrives the angular momentum view for the provided bookmarks and force data.
    /// </summary>
    private static AngularMomentumView? GetAngularMomentumView(BookmarkList bookmarks,
        IReadOnlyList<ForceSample> forceData, Length3 initialCenterOfMassHeight)
    {
        ArgumentNullException.ThrowIfNull(forceData);

        var standSampleTimes = GetStandStillSamples(forceData, bookmarks);
        if (standSampleTimes is null)
        {
            return null;
        }

        var totalFx = 0d;
        var totalFy = 0d;
        var totalFz = 0d;
        var totalMx = 0d;
        var totalMy = 0d;
        var totalMz = 0d;
        foreach (var forceSample in standSampleTimes)
        {
            totalFx += forceSample.Fx.Newtons;
            totalFy += forceSample.Fy.Newtons;
            totalFz += forceSample.Fz.Newtons;
            totalMx += forceSample.Mx.NewtonMeters;
            totalMy += forceSample.My.NewtonMeters;
            totalMz += forceSample.Mz.NewtonMeters;
        }

        // An empty window makes this factor infinite and the averages NaN. CalculateStandstillCop
        // then finds zero valid samples and returns null, so that sample is never used.
        var averageFactor = 1d / standSampleTimes.Length;
        var averageStandSampleTime = new ForceSample(
            Force.FromNewtons(totalFx * averageFactor),
            Force.FromNewtons(totalFy * averageFactor),
            Force.FromNewtons(totalFz * averageFactor),
            Torque.FromNewtonMeters(totalMx * averageFactor),
            Torque.FromNewtonMeters(totalMy * averageFactor),
            Torque.FromNewtonMeters(totalMz * averageFactor),
            TimeSpan.Zero);

        var cop = CalculateStandstillCop(standSampleTimes);
        if (cop is null)
        {
            return null;
        }

        // The horizontal position comes from the standstill CoP. Only the height is taken from the
        // caller's centre of mass, and its X and Y are ignored.
        var initialComPosition = new Length3(cop.Value.X, cop.Value.Y, initialCenterOfMassHeight.Z);
        Log.Model.Info($"Standstill COP/Initial COM is {initialComPosition}");

        // The trimmed samples start after the standstill bookmark, so the averaged window and the
        // activity samples do not overlap.
        return AngularMomentumViewFactory.Create(
            GetTrimmedSamplesForActivity(bookmarks, forceData)!,
            averageStandSampleTime,
            initialComPosition);
    }

    /// <summary>
    /// Both ends are inclusive. Example: a start of 3.2 s keeps the samples timed from 3.2 s
    /// through 3.3 s.
    /// </summary>
    private static ForceSample[] GetStandStillSamples(IReadOnlyList<ForceSample> forceData, TimeSpan standStillBeforeJumpTime) =>
        forceData.Where(x => (x.Time >= standStillBeforeJumpTime) && (x.Time <= (standStillBeforeJumpTime + 100.ms()))).ToArray();
}
