/*
 * Turns per-sample Torbetro baseball force results into a center-of-pressure view.
 * GetTorbetroBaseballLayoutInfo derives a plate rectangle and horizontal offsets from the device
 * layout. Analyze and the public stance method pass those offsets to the private stance overload,
 * which shifts each plate's own center of pressure before judging whether the front and back
 * plates are loaded. Analyze walks the results in order, collecting one CoP sample and one
 * front/back distribution sample per result, then hands the distribution list to the statistics
 * calculation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.Collect.Core.SensorPlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Collect.Data;
using MelraLin.Collect.Utils;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Analysis.Force;
using MelraLin.MotionCatalyst.DomainModel.PlateLocalSpace;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.LinearAlgebra;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.DataViews;
using TelnoRen.Model.Interfaces.Analysis.FootPrints;
using TelnoRen.Model.ProgramSettings.Program;
using TelnoRen.Utilities.Geometry;
using UnitsNet;

namespace TelnoRen.Model.Analysis
{
    static class CenterOfPressureAnalysisTorbetro
    {
        /// <summary>
        /// Gets the layout information for a Torbetro Baseball system.
        /// </summary>
        /// <param name="baseballSensorPlateVersion">The baseball sensor plate version</param>
        /// <param name="deviceLayout">The device layout information</param>
        public static (RectWithUnits BackPlateRect, Length2d CenterFrontPlate, Length2d CenterBackPlate, Length2d CenterBackPlateViaFrontCenter)
            GetTorbetroBaseballLayoutInfo(BaseballSensorPlateVersion baseballSensorPlateVersion, DeviceLayoutSetting deviceLayout)
        {
            if (baseballSensorPlateVersion == null)
                throw new ArgumentNullException(nameof(baseballSensorPlateVersion));
            if (deviceLayout == null)
                throw new ArgumentNullException(nameof(deviceLayout));

            // First throws if no force plate in the layout carries the back plate's layout id. The
            // matched plate's local rectangle is rotated by the layout rotation, so its X size
            // follows the layout's orientation.
            var backPlateRect = deviceLayout.ForcePlates
                .First(v => v.LayoutDeviceId == baseballSensorPlateVersion.LayoutBackForcePlateId)
                .GetRectLocal(baseballSensorPlateVersion)
                .Rotate(deviceLayout.Rotation);
            var backPlateSize = backPlateRect.Size;

            // Calculate central offset between the plates
            var frontPlateOffset = Length2d.FromCentimeters(backPlateSize.X.Centimeters / 2, 0);

            // Get the front plate rect to calculate the central offset from the back plate
            var frontPlateRect = deviceLayout.GetRectGlobal(baseballSensorPlateVersion);
            var backPlateOffset = Length2d.FromMeters(backPlateRect.Size.X.Meters / 2, 0);

            // This version of the back plate offset deals with BABS problems in the layout.
            var backPlateOffsetViaCenter = Length2d.FromMeters(-frontPlateRect.Size.X.Meters / 2 + backPlateRect.Size.X.Meters / 2, 0);

            // The first tuple element is named BackPlateRect but carries the global rectangle from
            // GetRectGlobal, and Analyze passes it on to the view under that name.
            return (frontPlateRect, frontPlateOffset, backPlateOffset, backPlateOffsetViaCenter);
        }

        public static StanceInfoForce StanceFromTorbetroBaseballFrontBackForce(TorbetroForceAnalysisResult nearestResult, BaseballSensorPlateVersion sensorPlateVersion, DeviceLayoutSetting deviceLayout, bool isLeftHanded)
        {
            var layoutInfo = GetTorbetroBaseballLayoutInfo(sensorPlateVersion, deviceLayout);

            // Uses the same offset pair that Analyze passes for each sample, so a stance computed
            // here for a single result matches the stance Analyze records for it.
            var frontPlateOffset = layoutInfo.CenterBackPlate;
            var backPlateOffset = layoutInfo.CenterBackPlateViaFrontCenter;

            return StanceFromTorbetroBaseballFrontBackForce(nearestResult, frontPlateOffset, backPlateOffset, isLeftHanded);
        }

        /// <summary>
        /// Performs an analysis of the TORBETRO data and returns a CoP view.
        /// </summary>
        /// <param name="sensorPlateVersion">The sensor plate version for this plate.</param>
        /// <returns>The view of the data.</returns>
        internal static CenterOfPressureView Analyze(BaseballSensorPlateVersion sensorPlateVersion, IReadOnlyCollection<TorbetroForceAnalysisResult> forceAnalysisResults, IStanceInfo baseStance, DeviceLayoutSetting deviceLayout, bool isLeftHanded)
        {
            if (sensorPlateVersion == null)
                throw new ArgumentNullException(nameof(sensorPlateVersion));
            
            var layoutInfo = GetTorbetroBaseballLayoutInfo(sensorPlateVersion, deviceLayout);
            var backPlateRect = layoutInfo.BackPlateRect;
            var frontPlateOffset = layoutInfo.CenterFrontPlate;
            var backPlateOffset = layoutInfo.CenterBackPlate;
            var backPlateOffsetViaCenter = layoutInfo.CenterBackPlateViaFrontCenter;

            // Once any sample's aggregated vertical force exceeds the minimum person weight, this
            // stays true. With no results it remains false.
            var isBodyAboveLimit = false;
            var distributionList = new List<CopDistributionSample>(forceAnalysisResults.Count);
            var copSampleList = new List<CopSample>(forceAnalysisResults.Count);
            foreach (var result in forceAnalysisResults)
            {
                var fzAggregated = result.ForcesAggregated.Z.KilogramsForce;
                var minimumPersonWeight = PersonWeightConstants.MinimumPersonWeight;
                // Compares the kilogram-force number against the minimum weight's kilogram number,
                // treating both as the same scale.
                if (fzAggregated > minimumPersonWeight.Kilograms)
                {
                    isBodyAboveLimit = true;
                }

                // The front and back plate centers are shifted by CenterBackPlate and
                // CenterBackPlateViaFrontCenter. The total center of pressure below is shifted by
                // CenterFrontPlate, which has the same magnitude expressed in centimeters.
                var resultStance = StanceFromTorbetroBaseballFrontBackForce(result, backPlateOffset, backPlateOffsetViaCenter, isLeftHanded);
                var centerOfPressure = frontPlateOffset + result.CenterOfPressureTotal;
                copSampleList.Add(new CopSample(centerOfPressure, resultStance, result.Time));
                var plateDistribution = CenterOfPressureUtils.GetDualForcePlateDistribution(resultStance, centerOfPressure, result.ForcesFront, result.ForcesBack);
                // When no distribution can be computed for this sample, both axes fall back to an
                // even 0.5 split instead of skipping the sample. This keeps distributionList
                // aligned one-to-one with copSampleList.
                var distributionSample = new CopDistributionSample(plateDistribution?.X ?? Ratio.FromDecimalFractions(0.5), plateDistribution?.Y ?? Ratio.FromDecimalFractions(0.5), result.Time);
                distributionList.Add(distributionSample);
            }
            var copStatisticsInfo = CenterOfPressureAnalysisUtils.CalculateCopStatistics(distributionList);
            return new CenterOfPressureView(copStatisticsInfo, isBodyAboveLimit, copSampleList, distributionList, sensorPlateVersion, backPlateRect, baseStance, isLeftHanded);
        }
        
        /// <summary>
        /// Each plate's vertical force is tested together with its center of pressure moved into
        /// the shared frame by the given offset. The resulting stance is tagged with the sample
        /// time and handedness.
        /// </summary>
        private static StanceInfoForce StanceFromTorbetroBaseballFrontBackForce(TorbetroForceAnalysisResult nearestResult, Length2d frontPlateOffset, Length2d backPlateOffset, bool isLeftHanded)
        {
            var resultStance = new StanceInfoForce(
                nearestResult.Time,
                StanceAnalysisDualForce.CheckSampleAboveLimitForce(nearestResult.ForcesFront.Fz, frontPlateOffset + nearestResult.CenterOfPressureFront),
                StanceAnalysisDualForce.CheckSampleAboveLimitForce(nearestResult.ForcesBack.Fz, backPlateOffset + nearestResult.CenterOfPressureBack),
                isLeftHanded);
            return resultStance;
        }
    }
}
