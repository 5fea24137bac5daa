/*
 * Turns force-plate, pressure-pad or Torbetro force-analysis data into a centre-of-pressure view:
 * a series of CoP samples paired with stances, plus left/right and heel/toe distribution samples
 * and neighbour-based statistics over them. The public Create picks one source, and the From*
 * builders turn that source into CopSample lists. The private Create, or the Torbetro builder
 * itself, then derives distribution samples and statistics and builds the view. Torbetro CoPs are
 * moved into one combined frame using the offsets from GetTorbetroBaseballLayoutInfo. Exceptions
 * inside the motion-plate builder and the statistics step are logged and become an empty view or
 * null statistics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DynamicData.Kernel;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.Force;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using MelraLin.Collect.Torbetro;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.Collect.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using TelnoRen.Common;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataViews;
using TelnoRen.Model.Interfaces.Analysis.FootPrints;
using TelnoRen.Model.ProgramSettings.Program;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Geometry;
using UnitsNet;

namespace TelnoRen.Model.Analysis
{
    /// <summary>
    /// Holds no fields: every member is static and works only on its arguments, so calls can come
    /// in any order.
    /// </summary>
    static class CenterOfPressureViewFactory
    {
        /// <summary>
        /// Picks one source for the view: Torbetro analysis results first, then motion plate with
        /// pressure-pad stances, then pressure pad alone, then motion plate alone. Returns None
        /// when none of these apply.
        /// </summary>
        public static Optional<ICenterOfPressureView> Create(Optional<IStanceInfo> baseStanceOpt, ISensorPlateVersion rotatedSensorPlateVersion, Optional<IPressurePadView> ppViewOpt, Optional<IForcePlateView> fpViewOpt, Optional<List<TorbetroForceAnalysisResult>> forceAnalysisResult, DeviceLayoutSetting deviceLayout)
        {
            // Starts as None so that, when no Torbetro view is built, the check below falls
            // through to the pad and plate sources.
            Optional<ICenterOfPressureView> copView = Optional<ICenterOfPressureView>.None;

            if (forceAnalysisResult.HasValue)
            {
                // Only the two baseball plate versions use the Torbetro results. For any other
                // version copView stays None and the code falls through to the pad and plate
                // sources.
                if (rotatedSensorPlateVersion.Version == SensorPlateVersion.SensorBaseballbackVersion2 || rotatedSensorPlateVersion.Version == SensorPlateVersion.SensorBaseballVersion1)
                {
                    // The layout is required only on this path. A null layout is accepted when no
                    // Torbetro results are given or the plate is not a baseball version.
                    if (deviceLayout == null)
                        throw new ArgumentNullException("deviceLayout", "Torbetro CoP requires a device layout");
                    copView = FromTorbetroForcePlateAnalysis(rotatedSensorPlateVersion, forceAnalysisResult.Value, baseStanceOpt, deviceLayout);
                }
            }

            // An empty Torbetro view is treated like no view, so the pad and plate sources still get
            // a chance.
            if (copView != null && copView != CenterOfPressureView.Empty)
            {
                Log.Analysis.Debug("Using Torbetro Force Analysis data for CoP");
                return copView;
            }
            // With both sources, the plate supplies the CoP positions and the pad supplies only
            // its non-null stances. Each plate sample is later matched to the stance nearest to it
            // in time.
            if (ppViewOpt.HasValue && fpViewOpt.HasValue)
            {
                return FromMotionPlate(rotatedSensorPlateVersion,
                    fpViewOpt.Value,
                    baseStanceOpt.ValueOrDefault(),
                    ppViewOpt.Value.Samples.Where(v => v.Stance != null).Select(v => v.Stance).ToList());
            }
            else if (ppViewOpt.HasValue)
            {
                // Pad only: each CoP comes from the pressure statistics of a pad stance.
                return FromPressurePad(rotatedSensorPlateVersion, baseStanceOpt.ValueOrDefault(), ppViewOpt.Value.Samples);
            }
            else if (fpViewOpt.HasValue)
            {
                // Plate only: no stance samples are passed, so distributions fall back to the base
                // stance or to the plate geometry.
                return FromMotionPlate(rotatedSensorPlateVersion, fpViewOpt.Value, baseStanceOpt.ValueOrDefault());
            }
            // Reached only when neither a pad nor a plate view is present and no usable Torbetro
            // view was built.
            return Optional<ICenterOfPressureView>.None;
        }

        /// <summary>
        /// Builds the view from a front and a back Torbetro plate. Each result yields a CoP sample, a
        /// stance made of the two per-plate CoPs, and a left/right and heel/toe distribution
        /// sample.
        /// </summary>
        internal static CenterOfPressureView FromTorbetroForcePlateAnalysis(
            ISensorPlateVersion sensorPlateVersion, IReadOnlyCollection<TorbetroForceAnalysisResult> forceAnalysisResults,
            Optional<IStanceInfo> baseStanceOpt, DeviceLayoutSetting deviceLayout)
        {
            if (sensorPlateVersion == null)
                throw new ArgumentNullException("sensorPlateVersion");

            // Throws ArgumentException for non-baseball plate versions before any result is read.
            var layoutInfo = GetTorbetroBaseballLayoutInfo(sensorPlateVersion, deviceLayout);
            var totalRect = layoutInfo.totalRect;
            var frontPlateOffset = layoutInfo.frontPlateOffset;
            var frontPlateOffsetMeters = layoutInfo.frontPlateOffsetMeters;
            var backPlateOffset = layoutInfo.backPlateOffsetMeters;
            var foundPersonOnSensorPlate = false;

            var samples = new List<CopDistributionSample>(forceAnalysisResults.Count);
            var copSamples = new List<CopSample>(forceAnalysisResults.Count);

            foreach (var nearestResult in forceAnalysisResults)
            {
                // The flag is set when any single result exceeds the minimum person weight and is
                // never reset, so one heavy frame is enough.
                var totalForce = nearestResult.ForcesAggregated.Z.KilogramsForce;
                if (totalForce > MelraLin.MotionCatalyst.DomainModel.PersonWeightConstants.MinimumPersonWeight.Kilograms)
                {
                    foundPersonOnSensorPlate = true;
                }

                // The stance holds the front and back plate CoPs, each shifted into the combined
                // frame by its own offset.
                var stance = StanceFromTorbetroBaseballFrontBackForce(nearestResult, frontPlateOffsetMeters, backPlateOffset);

                // The total CoP is shifted by the front-plate offset, and this shifted value is
                // both stored and used for the distribution.
                Length2d copSampleMeters = nearestResult.CenterOfPressureTotal + frontPlateOffset;

                copSamples.Add(new CopSample(copSampleMeters, (IStanceInfo)stance, nearestResult.Time));

                var copDist = CenterOfPressureUtils.GetBaseballCopDistribution((IStanceInfo)stance,
                    copSampleMeters,
                    nearestResult.ForcesFront,
                    nearestResult.ForcesBack);

                // A null distribution is stored as 0.5 on both axes rather than dropped, so there
                // is always one distribution sample per result.
                var sample = new CopDistributionSample(
                    copDist?.X ?? new Ratio(0.5),
                    copDist?.Y ?? new Ratio(0.5),
                    nearestResult.Time);
                samples.Add(sample);

            }

            // Statistics come straight from these distribution samples; this path bypasses the
            // private Create and GetDistributionSamples.
            var stats = CalculateCopStatistics(samples);

            return new CenterOfPressureView(stats, foundPersonOnSensorPlate, copSamples, samples,
                sensorPlateVersion, totalRect,
                baseStanceOpt.ValueOrDefault());
        }

        public static (RectWithUnits totalRect, Length2d frontPlateOffset, Length2d frontPlateOffsetMeters, Length2d backPlateOffsetMeters) GetTorbetroBaseballLayoutInfo(
            ISensorPlateVersion sensorPlateVersion, DeviceLayoutSetting deviceLayout)
        {
            if (sensorPlateVersion == null)
                throw new ArgumentNullException("sensorPlateVersion");
            if (deviceLayout == null)
                throw new ArgumentNullException("deviceLayout");

            switch (sensorPlateVersion.Version)
            {
                case SensorPlateVersion.SensorBaseballVersion1:
                case SensorPlateVersion.SensorBaseballbackVersion2:
                    {
                        // First throws InvalidOperationException if the layout has no force plate
                        // with this id.
                        var baseballFrontForcePlateSettings = deviceLayout.ForcePlates.First(v => v.LayoutDeviceId == DeviceLayoutSettingFactory.BaseballFrontForcePlateId);
                        var baseballFrontForceRect = baseballFrontForcePlateSettings.GetRect(sensorPlateVersion);
                        var baseballBackForcePlateSettings = deviceLayout.ForcePlates.First(v => v.LayoutDeviceId == DeviceLayoutSettingFactory.BaseballBackForcePlateId);
                        var baseballBackForceRect = baseballBackForcePlateSettings.GetRect(sensorPlateVersion);

                        // Example: with a 0.6 by 0.5 m front plate and a 0.4 by 0.3 m back plate,
                        // this offset is (0, 0.15 m). The total rect below is 0.6 by 0.8 m, and
                        // the back offset is -0.4 + 0.15 = -0.25 m.
                        var frontPlateOffset = Length2d.FromCentimeters(0, baseballBackForceRect.Size.Y.Centimeters / 2);
                        // The combined rect's position is the front plate's anchor moved by half
                        // the back plate's height in -Y.
                        var combinedXY = baseballFrontForcePlateSettings.Anchor - new Length2d(Length.Zero, baseballBackForceRect.Size.Y) / 2;

                        // The width is the wider of the two plates, and the height is the sum of
                        // both plate heights.
                        var totalRect = new RectWithUnits(
                            combinedXY,
                            new Length2d(Math.Max(baseballFrontForceRect.Size.X.Meters, baseballBackForceRect.Size.X.Meters), 
                                        (baseballFrontForceRect.Size.Y.Meters + baseballBackForceRect.Size.Y.Meters)));

                        var frontPlateOffsetMeters = Length2d.FromMeters(0, baseballBackForceRect.Size.Y.Meters / 2);
                        // This works out to minus half the front plate's height, because the total
                        // height is the front height plus the back height.
                        var backPlateOffsetMeters = Length2d.FromMeters(0, -totalRect.Size.Y.Meters / 2 + baseballBackForceRect.Size.Y.Meters / 2);

                        return (totalRect, frontPlateOffset, frontPlateOffsetMeters, backPlateOffsetMeters);
                    }
                default:
                    throw new ArgumentException("Torbetro CoP only supported for baseball sensorplate version", "sensorPlateVersion")
                        .AddVar(() => sensorPlateVersion);
            }
        }

        internal static CenterOfPressureView FromMotionPlate(ISensorPlateVersion sensorPlateVersion,
            IForcePlateView fpView, IStanceInfo baseStance,
            IReadOnlyList<IStanceInfo> stanceSamples = null)
        {
            if (sensorPlateVersion == null)
                throw new ArgumentNullException("sensorPlateVersion");

            try
            {
                // A null view and an empty data list both yield the empty view.
                var data = fpView?.Data;
                if (data == null || data.Count == 0)
                {
                    return CenterOfPressureView.Empty;
                }
                stanceSamples = stanceSamples ?? new List<IStanceInfo>();
                // Each sample's vertical force is compared with the minimum person weight
                // converted to kilograms-force; any one sample above it sets the flag.
                bool foundPersonOnPlate = data.Any(v => v.Fz > Force.FromKilogramsForce(MelraLin.MotionCatalyst.DomainModel.PersonWeightConstants.MinimumPersonWeight.Kilograms));
                var copSampleList = new List<CopSample>(data.Count);

                foreach (var forceSample in data)
                {
                    // The nearest-by-ticks binary search relies on the stance list being in time
                    // order. With no stances, every CoP sample gets a null stance.
                    var stanceV = stanceSamples.Any() 
                        ? BinarySearchUtils.BinarySearchNearestBy(stanceSamples, v => v.Time.Ticks, forceSample.Time.Ticks) 
                        : null;
                    copSampleList.Add(new CopSample(forceSample.CoP, stanceV, forceSample.Time));
                }

                // The physical rect comes from the plate view itself, whereas the pad path builds
                // its rect from the pad's sensitive bounds.
                return Create(sensorPlateVersion, copSampleList, baseStance, foundPersonOnPlate, fpView.PhysicalLayoutRect);
            }
            catch (Exception e)
            {
                // Any exception raised inside the try is logged, and the caller gets the empty
                // view instead of the exception.
                Log.Model.Error(e, "Could not create CenterOfPressureView. Returning empty view.");
                return CenterOfPressureView.Empty;
            }

        }

        internal static CenterOfPressureView FromPressurePad(ISensorPlateVersion sensorPlateVersion, 
            IStanceInfo baseStance, IEnumerable<PressureSampleWithStanceInfo> stanceData)
        {
            // A null sequence gives the empty view, while an empty sequence goes on to build a
            // view with no samples.
            if (stanceData == null)
                return CenterOfPressureView.Empty;

            var copSampleList = new List<CopSample>();
            foreach (var sample in stanceData)
            {
                // Samples equal to a default-constructed instance and stances without data are
                // skipped. Both the CoP and the time are taken from the stance, not from the outer
                // sample.
                if (!sample.Equals(new PressureSampleWithStanceInfo()) &&
                    sample.Stance.HasData)
                {
                    var copSample = new CopSample(sample.Stance.PressureStats.CenterOfPressure, sample.Stance, sample.Stance.Time);
                    copSampleList.Add(copSample);
                }
            }

            // A valid stance counts as a person on the pad. Pressure stances must also have a
            // maximum pressure above zero, while other stance types need only be valid.
            var foundPersonOnPressurePad = copSampleList.Any(s => s.Stance != null &&
                                                                  s.Stance.IsValid &&
                                                                  (!(s.Stance is StanceInfoPressure stancePressure) || stancePressure.PressureStats.Max > 0));
            // The rect is built from the pad's sensitive bounds, with their centre passed as the
            // first argument.
            var rectWithUnits = new RectWithUnits(sensorPlateVersion.PressurePad.SensitiveBounds.Center,
                sensorPlateVersion.PressurePad.SensitiveBounds.Dimensions);
            return Create(sensorPlateVersion, copSampleList, baseStance, foundPersonOnPressurePad, rectWithUnits);
        }

        /// <summary>
        /// Builds one statistics entry per distinct sample time, each pairing a sample with its
        /// previous and next neighbour. Positions are the left/right percent and 100 minus the
        /// heel/toe percent.
        /// </summary>
        private static List<AnalyzeInfo2D> CalculateCopStatistics(IList<CopDistributionSample> samples)
        {
            try
            {
                if (samples == null || samples.Count == 0)
                {
                    return new List<AnalyzeInfo2D>();
                }

                // Sorting, then keeping only the first sample at each time, makes the neighbours
                // strictly increasing in time.
                samples = samples.OrderBy(s => s.Time).DistinctBy(s => s.Time).ToList();
                if (samples.Count == 0)
                {
                    Log.Model.Warn( "Skipping. No CoP distribution samples.");
                    return new List<AnalyzeInfo2D>();
                }

                var stats = new List<AnalyzeInfo2D>(samples.Count);
                // Only interior samples get entries here, so fewer than three distinct samples
                // give an empty list. Example: five samples give three entries here, and the two
                // added below make five.
                for (var i = 1; i < samples.Count - 1; i++)
                {
                    var prevSample = samples[i - 1];
                    var curSample = samples[i];
                    var nextSample = samples[i + 1];

                    var prev = new Vector2(prevSample.LeftRightDistribution.Percent, 100 - prevSample.HeelToeDistribution.Percent);
                    var cur = new Vector2(curSample.LeftRightDistribution.Percent, 100 - curSample.HeelToeDistribution.Percent);
                    var next = new Vector2(nextSample.LeftRightDistribution.Percent, 100 - nextSample.HeelToeDistribution.Percent);

                    var sample = new AnalyzeInfo2D(cur, prev, next, curSample.Time, prevSample.Time, nextSample.Time);
                    stats.Add(sample);
                }

                if (stats.Count == 0)
                {
                    return stats;
                }

                var firstSample = samples.First();
                var lastSample = samples.Last();
                // The end entries are clones of the nearest interior entries with their position
                // and time overwritten. They therefore keep that interior entry's previous and
                // next values.
                var start = stats[0].Clone();
                var end = stats[stats.Count - 1].Clone();
                start.Position = new Vector2(firstSample.LeftRightDistribution.Percent, 100 - firstSample.HeelToeDistribution.Percent);
                end.Position = new Vector2(lastSample.LeftRightDistribution.Percent, 100 - lastSample.HeelToeDistribution.Percent);
                start.Time = firstSample.Time;
                end.Time = lastSample.Time;
                stats.Insert(0, start);
                stats.Add(end);
                return stats;
            }
            catch (Exception ex)
            {
                // On any exception the result is null rather than an empty list, and the view is
                // then built with null statistics.
                Log.Model.Error(ex, "COG analysis failed. Returning null");
                return null;
            }
        }

        /// <summary>
        /// Shared by the pad and plate paths: derives distributions from the CoP samples, computes
        /// statistics and builds the view.
        /// </summary>
        private static CenterOfPressureView Create(ISensorPlateVersion sensorPlateVersion,
            IReadOnlyList<CopSample> inputSamples, 
            IStanceInfo baseStance, bool isPersonStandingOnTop, RectWithUnits physicalLayoutRect)
        {
            if (sensorPlateVersion == null)
                throw new ArgumentNullException("sensorPlateVersion");

            if (inputSamples == null)
                throw new ArgumentNullException("inputSamples");

            // ToArray runs the lazy iterator once, so the same array feeds both the statistics and
            // the view.
            var distributionSamples = GetDistributionSamples(inputSamples, baseStance, sensorPlateVersion).ToArray();
            var stats = CalculateCopStatistics(distributionSamples);
            return new CenterOfPressureView(stats, isPersonStandingOnTop, inputSamples, distributionSamples, sensorPlateVersion, physicalLayoutRect, baseStance);
        }

        /// <summary>
        /// Applies one distribution rule per sample in a fixed priority order. Samples that no rule
        /// can handle are skipped, so the output may be shorter than the input.
        /// </summary>
        private static IEnumerable<CopDistributionSample> GetDistributionSamples(
            IEnumerable<CopSample> copSamples,
            IStanceInfo baseStance,
            ISensorPlateVersion sensorPlateVersion)
        {
            if (copSamples == null)
                throw new ArgumentNullException("copSamples");

            // True only when the plate's pressure pad is the SensorV5 version; pad pressure sums
            // are then used even when a base stance is given.
            var hasPressurePad = sensorPlateVersion.PressurePad?.Version == SensorPlateVersion.SensorV5;
            foreach (var ppSample in copSamples)
            {
                Ratio2? copDist;

                // A sample with no stance of its own is measured against the base stance's foot
                // centres.
                if (baseStance != null && ppSample.Stance == null)
                {
                    copDist = CenterOfPressureUtils.GetCopDistributionFromCopVsStance(
                        ppSample.Cop,
                        baseStance.LeftFootCenter,
                        baseStance.RightFootCenter);
                }
                else if (ppSample.Stance is StanceInfoPressure pressSample &&
                    (baseStance == null || hasPressurePad) && pressSample.LeftFoot.HasData && pressSample.RightFoot.HasData)
                {
                    // Reached for pressure stances with data on both feet when there is no base
                    // stance or the pad is SensorV5. The split uses the two feet's pressure sums,
                    // and a missing sum counts as zero.
                    copDist = CenterOfPressureUtils.GetCopDistribution(pressSample.LeftFoot.PressureStats?.Sum ?? 0,
                        pressSample.RightFoot.PressureStats?.Sum ?? 0);
                }
                else if (ppSample.Stance != null && ppSample.Stance.IsValid)
                {
                    // Any other valid stance is used together with the sample's own CoP.
                    copDist = CenterOfPressureUtils.GetCopDistribution(ppSample.Stance, ppSample.Cop);
                }
                else if(baseStance != null)
                {
                    // Reached when the sample has a stance that is not valid; the base stance is
                    // used instead.
                    copDist = CenterOfPressureUtils.GetCopDistribution(baseStance, ppSample.Cop);
                }
                else if (sensorPlateVersion.ForcePlate != null)
                {
                    // Gives the offset from the plate centre as a fraction of the plate size.
                    // Example: a 0.6 m wide plate and a CoP X of 0.15 m give (0.3 - 0.15) / 0.6 =
                    // 0.25, and a CoP X of 0 gives 0.5.
                    copDist = new Ratio2(
                        new Ratio((sensorPlateVersion.ForcePlate.Dimensions.X.Meters / 2 - ppSample.Cop.X.Meters) / sensorPlateVersion.ForcePlate.Dimensions.X.Meters),
                        new Ratio((sensorPlateVersion.ForcePlate.Dimensions.Y.Meters / 2 - ppSample.Cop.Y.Meters) / sensorPlateVersion.ForcePlate.Dimensions.Y.Meters)
                        );
                }
                else
                {
                    // With no base stance, no usable sample stance and no force plate, the sample
                    // is left out.
                    continue;
                }

                // A null distribution from any rule becomes 0.5 on both axes.
                var sample = new CopDistributionSample(copDist?.X ?? new Ratio(0.5), copDist?.Y ?? new Ratio(0.5), ppSample.Time);
                yield return sample;
            }
        }

        /// <summary>
        /// Works on a single result and recomputes the layout offsets on each call. It throws the
        /// same exceptions as GetTorbetroBaseballLayoutInfo.
        /// </summary>
        public static StanceInfoForce StanceFromTorbetroBaseballFrontBackForce(TorbetroForceAnalysisResult nearestResult, ISensorPlateVersion sensorPlateVersion, DeviceLayoutSetting deviceLayout)
        {
            var layoutInfo = GetTorbetroBaseballLayoutInfo(sensorPlateVersion, deviceLayout);
            var frontPlateOffsetMeters = layoutInfo.frontPlateOffsetMeters;
            var backPlateOffset = layoutInfo.backPlateOffsetMeters;
            return StanceFromTorbetroBaseballFrontBackForce(nearestResult, frontPlateOffsetMeters, backPlateOffset);
        }

        /// <summary>
        /// The front and back CoPs become the stance's two positions after their plate offsets are
        /// added, and the result's time is kept.
        /// </summary>
        private static StanceInfoForce StanceFromTorbetroBaseballFrontBackForce(TorbetroForceAnalysisResult nearestResult, Length2d frontPlateOffset, Length2d backPlateOffset)
        {
            return new StanceInfoForce(nearestResult.Time, nearestResult.CenterOfPressureFront + frontPlateOffset,
                nearestResult.CenterOfPressureBack + backPlateOffset);
        }
    }
}
