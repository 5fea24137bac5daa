/*
 * Turns time-synchronized samples from the front and back force plates of a dual-force sensor
 * plate into a combined center-of-pressure track, a per-sample weight distribution and stance
 * information. The public Analyze overload first aligns the per-plate views, then passes the
 * samples to the internal Analyze. That method walks the samples once, computing the combined
 * point with TotalCopFromDualForceSamples and shifting every point by the negated center of the
 * sensor plate's global rectangle. TotalForceSampleFromDualForceSamples separately merges both
 * plates into a single force-and-moment sample.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DynamicData.Kernel;
using MelraLin.Collect;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Collect.ForcePlate;
using MelraLin.Collect.Utils;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataViews;
using TelnoRen.Model.Interfaces.Analysis.FootPrints;
using TelnoRen.Model.ProgramSettings.Program;
using MathNet.Spatial.Euclidean;
using UnitsNet;
using UnitsNet.NumberExtensions.NumberToTorque;

namespace TelnoRen.Model.Analysis
{
    internal static class CenterOfPressureAnalysisDualForce
    {
        internal static CenterOfPressureView Analyze(
            DualForceSensorPlateVersion sensorPlateVersion,
            IReadOnlyList<SynchronizedForceSamples> forceSamples,
            IStanceInfo baseStance,
            DeviceLayoutSetting deviceLayoutSetting,
            bool isLeftHanded)
        {
            if (sensorPlateVersion == null) throw new ArgumentNullException("sensorPlateVersion");
            if (deviceLayoutSetting == null) throw new ArgumentNullException("deviceLayoutSetting");
            // An empty list is rejected here, so the public overload also throws when
            // synchronization yields no samples.
            if (forceSamples.Count == 0) throw new ArgumentException("Value cannot be an empty collection.", "forceSamples");

            // Set as soon as any sample's total vertical force, read as a weight, exceeds the
            // minimum person weight; it becomes the view's isPresent flag.
            bool hasSignificantPressureData = false;

            var copDistribution = new List<CopDistributionSample>(forceSamples.Count);

            var copForceSampleList = new List<CopSample>(forceSamples.Count);

            // Single throws unless exactly one configured plate matches each layout id.
            var frontForce = deviceLayoutSetting.ForcePlates.Single(v => v.LayoutDeviceId == sensorPlateVersion.LayoutFrontForcePlateId);
            var backForce = deviceLayoutSetting.ForcePlates.Single(v => v.LayoutDeviceId == sensorPlateVersion.LayoutBackForcePlateId);

            // Every reported point is made relative to this rectangle's center, hence the
            // -rectGlobal.Center offsets in the loop.
            var rectGlobal = deviceLayoutSetting.GetRectGlobal(sensorPlateVersion);

            foreach (var sample in forceSamples)
            {
                if (Mass.FromGravitationalForce(sample.Sum(v => v.Force.Fz)) > PersonWeightConstants.MinimumPersonWeight)
                    hasSignificantPressureData = true;

                // Calculate the stance from the sample
                var stanceInfo = StanceAnalysisDualForce.StanceFromDualSample(
                    sample,
                    frontForce,
                    backForce,
                    -rectGlobal.Center,
                    isLeftHanded);
                
                var copDual = -rectGlobal.Center + TotalCopFromDualForceSamples(sample);

                copForceSampleList.Add(new CopSample(copDual, stanceInfo, sample.Time));

                var dualSample = SynchronizedDualForceSample.FromSynchronizedSample(sample, sensorPlateVersion);

                var dist_ratios = CenterOfPressureUtils.GetDualForcePlateDistribution(stanceInfo, copDual, dualSample.Front, dualSample.Back);

                // When no distribution can be computed, both axes fall back to an even 0.5 split,
                // so every sample still gets an entry.
                var copDistributionSample = new CopDistributionSample(dist_ratios?.X ?? Ratio.FromDecimalFractions(0.5), dist_ratios?.Y ?? Ratio.FromDecimalFractions(0.5), sample.Time);
                copDistribution.Add(copDistributionSample);
            }

            return new CenterOfPressureView(CenterOfPressureAnalysisUtils
                .CalculateCopStatistics(copDistribution), isPresent: hasSignificantPressureData, samples: copForceSampleList, copDistribution, sensorPlateVersion, rectGlobal, baseStance, isLeftHanded);
        }

        public static Optional<ICenterOfPressureView> Analyze(
            DualForceSensorPlateVersion dualForceSensorPlateVersion,
            IReadOnlyList<IForcePlateView> fpViewList,
            IStanceInfo baseStanceOpt,
            DeviceLayoutSetting deviceLayoutSetting,
            bool isLeftHanded)
        {
            // Aligns the separate plate views into samples that share one timestamp, which the
            // internal Analyze requires.
            var syncedForceSample = SynchronizedForcePlatesView.SynchronizeForceViews(fpViewList, dualForceSensorPlateVersion, deviceLayoutSetting);

            return Optional<ICenterOfPressureView>.Create(
                Analyze(
                    dualForceSensorPlateVersion,
                    syncedForceSample.Samples,
                    baseStanceOpt,
                    deviceLayoutSetting,
                    isLeftHanded));
        }

        public static IStanceInfo StanceFromDualForceSample(
            SynchronizedForceSamples synchronizedForceSamples,
            DualForceSensorPlateVersion sensorPlateVersion,
            DeviceLayoutSetting deviceLayoutSetting,
            bool isLeftHanded)
        {
            if (sensorPlateVersion == null) throw new ArgumentNullException("sensorPlateVersion");
            if (deviceLayoutSetting == null) throw new ArgumentNullException("deviceLayoutSetting");


            var frontForce = deviceLayoutSetting.ForcePlates.Single(v => v.LayoutDeviceId == sensorPlateVersion.LayoutFrontForcePlateId);
            var backForce = deviceLayoutSetting.ForcePlates.Single(v => v.LayoutDeviceId == sensorPlateVersion.LayoutBackForcePlateId);

            // Synchronized Dual Force Sample
            var sample = SynchronizedDualForceSample.FromSynchronizedSample(synchronizedForceSamples, sensorPlateVersion);

            var rectGlobal = deviceLayoutSetting.GetRectGlobal(sensorPlateVersion);

        // Each plate's local COP becomes global by adding that plate's anchor, rotated by the
        // layout rotation, and is then shifted by the rectangle center, the same frame Analyze
        // uses.
        var copFont = -rectGlobal.Center + frontForce.Anchor.Rotate(deviceLayoutSetting.Rotation) + sample.Front.CalculateCOP();
        var copBack = -rectGlobal.Center + backForce.Anchor.Rotate(deviceLayoutSetting.Rotation) + sample.Back.CalculateCOP();

            // The stance takes its time from the front plate's sample.
            return new StanceInfoForce(sample.Front.Time, copFont, copBack, isLeftHanded);
        }

        /// <summary>
        /// Combine the two component samples into a total force sample.
        /// </summary>
        public static ForceSample TotalForceSampleFromDualForceSamples(SynchronizedForceSamples samples)
        {
            Force forceFx = samples.Select(v => v.Force.Fx).Sum();
            Force forceFy = samples.Select(v => v.Force.Fy).Sum();
            Force forceFz = samples.Select(v => v.Force.Fz).Sum();

            // Each plate's vertical force acts at its anchor center plus its local COP;
            // Fz-weighted Y positions give mx, and negated Fz-weighted X positions give my.
            var mx = samples.Sum(v => (v.LayoutAnchor.Center.Y + v.Force.CalculateCOP().Y) * v.Force.Fz);

            var my = samples.Sum(v => -(v.LayoutAnchor.Center.X + v.Force.CalculateCOP().X) * v.Force.Fz);

            var mz = samples.Sum(v =>
            {
                // The per-plate term is the plate's own Mz minus the z component of force crossed
                // with that plate's COP in layout coordinates.
                var copInLayout = v.LayoutAnchor.Center + v.Force.CalculateCOP(v.LayoutCopInLocal());

                var cop3 = new Vector3D(copInLayout.X.Meters, copInLayout.Y.Meters, 0);

                Vector3D force3 = new Vector3D(v.Force.Fx.Newtons, v.Force.Fy.Newtons, v.Force.Fz.Newtons);

                var vector3D = force3.CrossProduct(cop3);

                return v.Force.Mz - Torque.FromNewtonMeters(vector3D.Z);
            });


            var copDual = TotalCopFromDualForceSamples(samples);

            var copDual3 = new Vector3D(copDual.X.Meters, copDual.Y.Meters, 0);

            var forces3 = new Vector3D(forceFx.Newtons, forceFy.Newtons, forceFz.Newtons);

            var copDualVecNm = forces3.CrossProduct(copDual3);

            // Adds the z component of the total force crossed with the combined COP to the summed
            // per-plate terms.
            var newMz = mz + copDualVecNm.Z.NewtonMeters();


            return new ForceSample(forceFx, forceFy, forceFz, mx, my, newMz, time: samples.Time);
        }

        public static Length2d TotalCopFromDualForceSamples(SynchronizedForceSamples samples)
        {
            var forceFz = samples.Sum(v => v.Force.Fz);

            // With no vertical load the COP has no meaning, so zero is returned instead of
            // dividing by zero.
            if (forceFz == Force.Zero)
                return Length2d.Zero;

            var mx = samples.Sum(v => (v.LayoutAnchor.Center.Y + v.Force.CalculateCOP().Y) * v.Force.Fz);

            var my = samples.Sum(v => -(v.LayoutAnchor.Center.X + v.Force.CalculateCOP().X) * v.Force.Fz);

            var mz = mx + samples.Sum(v => v.LayoutCopInGlobal() * v.Force.Fy);

            // Despite the names, fz holds the X coordinate and fy the Y coordinate. Because
            // LayoutCopInGlobal returns zero, X reduces to the Fz-weighted mean of the plates' X
            // positions and Y to the Fz-weighted mean of their Y positions. Example: 600 N at X
            // 0.1 m and 200 N at X 0.5 m gives (60 + 100) / 800 = 0.2 m.
            var fz = -(my - samples.Sum(v => v.LayoutCopInGlobal() * v.Force.Fx)) / forceFz;

            var fy = mz / forceFz;
            var copDual = new Length2d(fz, fy);

            // Any NaN coordinate collapses the result to zero rather than passing NaN to callers.
            if (double.IsNaN(copDual.X.Meters) || double.IsNaN(copDual.Y.Meters))
                return Length2d.Zero;

            return copDual;
        }

        /// <summary>
        /// Returns zero, so CalculateCOP receives a zero length in the mz sum of
        /// TotalForceSampleFromDualForceSamples.
        /// </summary>
        internal static Length LayoutCopInLocal(this ForceSampleWithLayout a)
        {
            return Length.Zero;
        }

        /// <summary>
        /// Returns zero, so the Fx and Fy terms in TotalCopFromDualForceSamples add nothing to its
        /// moments.
        /// </summary>
        internal static Length LayoutCopInGlobal(this ForceSampleWithLayout a)
        {
            return Length.Zero;
        }


    }
}
