/*
 * Builds a ski-jump protocol analysis from an optional vertical velocity view and an angular
 * momentum view derived from force-plate data. The 100 ms after the standstill bookmark gives an
 * averaged baseline force/torque vector and a centre of pressure, which must be stable. The
 * samples strictly between the standstill and take-off bookmarks then go to
 * AngularMomentumViewFactory with that baseline. Static helpers also find lift-off after the peak
 * vertical force, and estimate body mass from a 100 ms window starting one second before lift-off.
 */
using System;
using System.Linq;
using DynamicData.Kernel;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Utils.Extensions;
using MathNet.Numerics.Statistics;
using TelnoRen.Model.Analysis.DataViews.AngularMomentum;
using TelnoRen.Model.DataComputation;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataViews.AngularMomentum;
using TelnoRen.Model.Interfaces.Entities;
using TelnoRen.Model.Interfaces.Types;
using TelnoRen.Services.Logging;
using UnitsNet;
using UnitsNet.Extensions.NumberToTimeSpan;

namespace TelnoRen.Model.Analysis
{
    public class SkiJumpAnalysis : ProtocolAnalysis, IDisposable
    {
        public SkiJumpAnalysis(Optional<IVerticalVelocityView> verticalVelocity,
                               Optional<AngularMomentumView> angularMomentum)
        {
            VerticalVelocity  = verticalVelocity;
            AngularMomentum   = angularMomentum;
        }


        public Optional<AngularMomentumView> AngularMomentum { get; }
        public Optional<IVerticalVelocityView> VerticalVelocity { get; }

        public static SkiJumpAnalysis Create(Optional<IVerticalVelocityView> verticalVelocityView,
                                             Optional<ForceDataV2> forceData,
                                             Length3 initialCenterOfMass,
                                             Bookmarks bookmarks)
        {
            // The angular momentum view is computed only when force data is present; the bookmarks
            // must contain the standstill and take-off entries for a view to be built.
            var angular = forceData.Convert(v => GetAngularMomentumView(bookmarks, v, initialCenterOfMass));
            return new SkiJumpAnalysis(verticalVelocityView, angular);
        }

        #region Implementation of ProtocolAnalysis, IDisposable

        public void Dispose()
        {

        }

        #endregion

        #region AngularMomentumView

        /// <summary>
        /// Returns null when the standstill window is missing or empty, or when the centre of
        /// pressure there is too unsteady.
        /// </summary>
        private static AngularMomentumView GetAngularMomentumView(Bookmarks bookmarks, ForceDataV2 forceData, Length3 initialCenterOfMassHeight)
        {
            if (forceData == null)
                throw new ArgumentNullException(nameof(forceData));

            var standStillSamples = GetStandStillSamples(forceData, bookmarks);

            if (standStillSamples == null || standStillSamples.Length == 0)
                return null;
            
            // Averages each force and moment component over the standstill window into one
            // baseline sample; its CoP and time are zero.
            var standstillForceVec = new ForceSampleV2(
                Force.FromNewtons(standStillSamples.Average(x => x.Fx.Newtons)),
                Force.FromNewtons(standStillSamples.Average(x => x.Fy.Newtons)),
                Force.FromNewtons(standStillSamples.Average(x => x.Fz.Newtons)),
                
                Torque.FromNewtonMeters(standStillSamples.Average(x => x.Mx.NewtonMeters)),
                Torque.FromNewtonMeters(standStillSamples.Average(x => x.My.NewtonMeters)),
                Torque.FromNewtonMeters(standStillSamples.Average(x => x.Mz.NewtonMeters)),
                Length2d.Zero, TimeSpan.Zero);

            var standStillCop = CalculateStandstillCop(standStillSamples);
            
            if (standStillCop == null)
                return null;

            // The start centre of mass sits above the standstill CoP: X and Y come from it, and
            // only the height comes from the caller.
            var standStillCom = new Length3(standStillCop.Value.X, standStillCop.Value.Y, initialCenterOfMassHeight.Z);

            Log.Model.Info($"SkiJumpAnalysis.GetAngularMomentumView(): Standstill COP/Initial COM is {standStillCom}");

            // Only samples from the standstill to take-off are analysed; everything outside that
            // interval is dropped.
            var trimmedForceData = GetTrimmedSamplesForActivity(bookmarks, forceData);

            var view = AngularMomentumViewFactory.Create(trimmedForceData, standstillForceVec, standStillCom, InterpolationMethod.Subdivide);

            return view;
        }

        /// <summary>
        /// Averages CoP X and Y over the window and rejects the window if either has a standard
        /// deviation above 0.5 cm. Example: X values of 10.0, 10.4 and 10.8 cm give 0.4 cm and
        /// pass, while 10, 11 and 12 cm give 1 cm and return null.
        /// </summary>
        private static Length2d? CalculateStandstillCop(ForceSampleV2[] standStillSamples)
        {
            double copZ = standStillSamples.Select(x => x.CoP.Y.Meters).Average();
            double copX = standStillSamples.Select(x => x.CoP.X.Meters).Average();

            // MathNet returns NaN for fewer than two samples; NaN fails both comparisons below, so
            // a single sample is accepted.
            var stdDevX = Length.FromCentimeters(Statistics.StandardDeviation(standStillSamples.Select(v => v.CoP.X.Centimeters)));
            var stdDevY = Length.FromCentimeters(Statistics.StandardDeviation(standStillSamples.Select(v => v.CoP.Y.Centimeters)));

            if (stdDevX > Length.FromCentimeters(0.5))
            {
                Log.Model.Warn($"SkiJumpAnalysis.CalculateStandstillCop(): Unable to calculate standstill COP due to insufficent stability for CoP.X standstill period ({stdDevX})");
                return null;
            }

            if (stdDevY > Length.FromCentimeters(0.5))
            {
                Log.Model.Warn($"SkiJumpAnalysis.CalculateStandstillCop(): Unable to calculate standstill COP due to insufficent stability for CoP.Y standstill period ({stdDevY})");
                return null;
            }

            // The variable named copZ holds the averaged CoP Y.
            return new Length2d(copX, copZ);

        }

        /// <summary>
        /// Returns null when either bookmark is missing. Both bounds are exclusive, so the samples
        /// exactly at the bookmark times are excluded.
        /// </summary>
        public static ForceDataV2 GetTrimmedSamplesForActivity(Bookmarks bookmarks, ForceDataV2 forceData)
        {
            var standStillBeforeJump = bookmarks.TryGetBookmarkFromTypeID(SkiJump3PointsPreset.StandstillBeforeJumpStatic.TypeID);
            var takeOff              = bookmarks.TryGetBookmarkFromTypeID(SkiJump3PointsPreset.TakeOffStatic.TypeID);

            if (standStillBeforeJump == null || takeOff == null)
            {
                Log.Analysis.Warn("SkiJumpAnalysis.GetAngularMomentumView(): One or more of the bookmarks cannot be retrieved, can not create angular momentum analysis");
                return null;
            }

            var trimmedSamples = forceData.Where(x => x.Time > standStillBeforeJump.Time && x.Time < takeOff.Time).ToList();

            return new ForceDataV2(trimmedSamples, forceData.Zero);
        }

        /// <summary>
        /// Looks up the standstill bookmark and returns null, with a warning, when it is absent.
        /// </summary>
        public static ForceSampleV2[] GetStandStillSamples(ForceDataV2 forceData, Bookmarks bookmarks)
        {
            var standStillBeforeJump = bookmarks.TryGetBookmarkFromTypeID(SkiJump3PointsPreset.StandstillBeforeJumpStatic.TypeID);

            if (standStillBeforeJump == null)
            {
                Log.Analysis.Warn("SkiJumpAnalysis.GetStandStillSamples(): Unable to find StandstillBeforeJump bookmark, can not create angular momentum analysis");
                return null;
            }

            return GetStandStillSamples(forceData, standStillBeforeJump.Time);
        }

        /// <summary>
        /// Window is inclusive at both ends: a bookmark at 2.0 s keeps samples from 2.0 s through
        /// 2.1 s.
        /// </summary>
        private static ForceSampleV2[] GetStandStillSamples(ForceDataV2 forceData, TimeSpan standStillBeforeJumpTime)
        {
            return forceData
                .Where(x => x.Time >= standStillBeforeJumpTime && x.Time <= standStillBeforeJumpTime + 100.ms())
                .ToArray();
        }
        
        /// <summary>
        /// Expects at least one frame, since frame 0 seeds the maximum. Succeeds only when a peak
        /// Fz after frame 0 exists and Fz later drops below zero. Example: Fz of 700, 900, 1500,
        /// 300, -5 gives a max at index 2 and lift-off at index 4.
        /// </summary>
        public static bool FindLiftOff(ForceDataV2 forceFrames, out int indexLiftOff, out int indexMaxForce)
        {
            // Stays -1 unless some frame after index 0 beats frame 0, so a take whose peak is the
            // first frame reports failure.
            indexMaxForce = -1;
            
            // Look for the max force first to make sure we are not the moment someone steps on the platform (which is like a spikey force)
            var allTimeMaxForce = forceFrames[0];
            for (var i = 1; i < forceFrames.Count; i++)
            {
                var frame = forceFrames[i];
                if (frame.Fz > allTimeMaxForce.Fz)
                {
                    allTimeMaxForce = frame;
                    indexMaxForce   = i;
                }

                // The max check runs first, so the first negative frame is never the max. The
                // search for the peak ends there.
                if (frame.Fz < Force.Zero) // left force plates, we can stop looking for the max
                    break;
            }

            if (indexMaxForce == -1)
            {
                Log.Model.Info("BookmarksAnalysisSkiJump.GetImportantPositions(): Unable to find max force");
                indexLiftOff = -1;
                return false;
            }

            // Searches again from the peak onward for the first negative Fz.
            indexLiftOff = FindLiftOff(forceFrames, indexMaxForce);

            if (indexLiftOff == -1)
            {
                Log.Model.Info("BookmarksAnalysisSkiJump.GetImportantPositions(): Could not detect liftoff after max force, person never left force plate");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Places the standstill one second before lift-off, with no clamping: lift-off at 3.2 s
        /// gives 2.2 s, and at 0.4 s gives -0.6 s.
        /// </summary>
        public static TimeSpan FindStandStillBeforeJump(ForceDataV2 forceFrames, int indexLiftOff)
        {
            // Give 1second of non-movement before liftup
            var standStillBeforeJumpTime            = forceFrames[indexLiftOff].Time - 1.s();
            return standStillBeforeJumpTime;
        }

        /// <summary>
        /// Returns the first index at or after startIndex with negative Fz, or -1 if there is none.
        /// </summary>
        private static int FindLiftOff(ForceDataV2 forceFrames, int startIndex )
        {
            var indexLiftOff = -1;

            for (var i = startIndex; i < forceFrames.Count; i++)
            {
                var force = forceFrames[i];
                if (force.Fz < Force.Zero)
                {
                    indexLiftOff = i;
                    break;
                }
            }

            return indexLiftOff;
        }

        /// <summary>
        /// Returns None when no lift-off is found. Otherwise the mass comes from PersonWeightHelper
        /// applied to the 100 ms standstill window that starts one second before lift-off.
        /// </summary>
        public static Optional<Mass> FindPersonMass(ForceDataV2 forceFrames)
        {
            if (!FindLiftOff(forceFrames, out var indexLiftOff, out _))
                return Optional<Mass>.None;

            var standStillBeforeJumpTime = FindStandStillBeforeJump(forceFrames, indexLiftOff);

            var standStillSamples = GetStandStillSamples(forceFrames, standStillBeforeJumpTime);
            return PersonWeightHelper.GetAverageWeight(standStillSamples);

        }

        #endregion
    }
}
