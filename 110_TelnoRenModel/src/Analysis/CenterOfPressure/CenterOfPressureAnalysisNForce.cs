/*
 * Computes center-of-pressure (CoP) tracks for layouts with any number of force plates, for both
 * live and playback data. Both entry points low-pass filter the synchronized samples. They then
 * walk filtered and raw samples side by side through CalculateNPlateCopAndDistribution, which sums
 * all plates into one force sample and derives its CoP. That CoP is made relative to the center of
 * the layout rectangle, and left/right and heel/toe distributions are added. The live path applies
 * one stance to every sample, while playback looks up a stance for each sample's time. A flag
 * shared across the loop records whether any sample exceeded the minimum person weight, and
 * statistics come from the filtered CoP list only.
 */
using MelraLin.Collect;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.Utils;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataViews;
using TelnoRen.Model.Interfaces.Analysis.Stance;
using TelnoRen.Utilities.Geometry;
using UnitsNet;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Collect.ForcePlate;

namespace TelnoRen.Model.Analysis.CenterOfPressure;

/// <summary>
/// N-plate CoP analysis. Uses Fz-weighted averaging over all active plates.
/// </summary>
internal static class CenterOfPressureAnalysisNForce
{
    internal static CenterOfPressureView AnalyzeLive(
        IMultiForceSensorPlateVersion sensorPlateVersion,
        IReadOnlyList<SynchronizedForceSamples> forceSamples,
        IStanceSample? phaseStance,
        DeviceLayoutSetting deviceLayoutSetting,
        bool isLeftHanded)
    {
        ArgumentNullException.ThrowIfNull(sensorPlateVersion);
        ArgumentNullException.ThrowIfNull(deviceLayoutSetting);

        // Empty input is rejected up front, before any layout lookup or filtering work is done.
        if (forceSamples.Count == 0)
        {
            throw new ArgumentException("Value cannot be an empty collection.", nameof(forceSamples));
        }

        var globalRect = deviceLayoutSetting.GetRectGlobalAllDevices(sensorPlateVersion);
        // The loop below pairs filteredSamples[i] with forceSamples[i] by index and runs to the
        // filtered count, so the filter must not return more samples than it was given.
        var filteredSamples = ForceFiltering.Lowpass(forceSamples, ForceFiltering.LowpassFilterConfig.DefaultCoPFilter);
        var plateCount = sensorPlateVersion.ForcePlates.Count;
        // Starts false and can only be set to true inside the per-sample call, so one heavy enough
        // sample anywhere in the input marks the whole view as having a person on top.
        var isPersonStandingOnTop = false;

        var distributionSampleFilteredList = new CopDistributionSample[filteredSamples.Count];
        var distributionSampleRawList = new CopDistributionSample[filteredSamples.Count];
        var copFilteredList = new CopSample[filteredSamples.Count];
        var copRawList = new CopSample[filteredSamples.Count];

        for (var i = 0; i < filteredSamples.Count; i++)
        {
            var sampleFiltered = filteredSamples[i];
            var sampleRaw = forceSamples[i];
            CalculateNPlateCopAndDistribution(
                sampleFiltered, sampleRaw, globalRect, plateCount, phaseStance, isLeftHanded,
                ref isPersonStandingOnTop,
                out copFilteredList[i],
                out copRawList[i],
                out distributionSampleFilteredList[i],
                out distributionSampleRawList[i]);
        }

        // Statistics use only the filtered CoP samples; the raw samples are just carried into the
        // view.
        var analyzeInfos = CenterOfPressureAnalysisUtils.CalculateCopStatistics(copFilteredList);

        return new CenterOfPressureView(
            analyzeInfos,
            isPersonStandingOnTop,
            copFilteredList,
            copRawList,
            distributionSampleFilteredList,
            distributionSampleRawList,
            sensorPlateVersion,
            globalRect,
            isLeftHanded);
    }

    internal static ICenterOfPressureView AnalyzePlayback(
        IMultiForceSensorPlateVersion sensorPlateVersion,
        IReadOnlyList<SynchronizedForceSamples> forceSamples,
        IPhaseStanceAnalysisResult? phaseStanceAnalysis,
        DeviceLayoutSetting deviceLayoutSetting,
        bool isLeftHanded)
    {
        ArgumentNullException.ThrowIfNull(sensorPlateVersion);
        ArgumentNullException.ThrowIfNull(deviceLayoutSetting);

        if (forceSamples.Count == 0)
        {
            throw new ArgumentException("Value cannot be an empty collection.", nameof(forceSamples));
        }

        var globalRect = deviceLayoutSetting.GetRectGlobalAllDevices(sensorPlateVersion);
        var filteredSamples = ForceFiltering.Lowpass(forceSamples, ForceFiltering.LowpassFilterConfig.DefaultCoPFilter);
        var plateCount = sensorPlateVersion.ForcePlates.Count;
        var isPersonStandingOnTop = false;

        var distributionSampleFilteredList = new CopDistributionSample[filteredSamples.Count];
        var distributionSampleRawList = new CopDistributionSample[filteredSamples.Count];
        var copFilteredList = new CopSample[filteredSamples.Count];
        var copRawList = new CopSample[filteredSamples.Count];

        for (var i = 0; i < filteredSamples.Count; i++)
        {
            var sampleFiltered = filteredSamples[i];
            var sampleRaw = forceSamples[i];
            // Stance is looked up per sample time; a null analysis or a null lookup leaves that
            // sample without a stance, which also leaves its heel/toe distribution null.
            var phaseStance = phaseStanceAnalysis?.GetPhaseStanceForTime(sampleFiltered.Time);
            CalculateNPlateCopAndDistribution(
                sampleFiltered, sampleRaw, globalRect, plateCount, phaseStance?.Stance, isLeftHanded,
                ref isPersonStandingOnTop,
                out copFilteredList[i],
                out copRawList[i],
                out distributionSampleFilteredList[i],
                out distributionSampleRawList[i]);
        }

        var analyzeInfos = CenterOfPressureAnalysisUtils.CalculateCopStatistics(copFilteredList);

        return new CenterOfPressureView(
            analyzeInfos,
            isPersonStandingOnTop,
            copFilteredList,
            copRawList,
            distributionSampleFilteredList,
            distributionSampleRawList,
            sensorPlateVersion,
            globalRect,
            isLeftHanded);
    }

    /// <summary>
    /// Fills all four outputs for one time point. On an invalid sample, every output still carries
    /// the sample's time with null values, so the output arrays stay aligned with the input.
    /// </summary>
    private static void CalculateNPlateCopAndDistribution(
        SynchronizedForceSamples sampleFiltered,
        SynchronizedForceSamples sampleRaw,
        RectWithUnits globalRect,
        int plateCount,
        IStanceSample? phaseStance,
        bool isLeftHanded,
        ref bool isPersonStandingOnTop,
        out CopSample copSampleFiltered,
        out CopSample copSampleRaw,
        out CopDistributionSample distributionSampleFiltered,
        out CopDistributionSample distributionSampleRaw)
    {
        // Validity is judged on the filtered sample alone; the raw outputs are nulled as well even
        // if the raw sample on its own could be used.
        if (!ForcePlateHelper.IsSampleValidForCoPAllPlatesSum(sampleFiltered))
        {
            copSampleFiltered = new CopSample(null, null, sampleFiltered.Time);
            copSampleRaw = new CopSample(null, null, sampleRaw.Time);
            distributionSampleFiltered = new CopDistributionSample(null, null, sampleFiltered.Time);
            distributionSampleRaw = new CopDistributionSample(null, null, sampleRaw.Time);
            return;
        }

        var totalFzFiltered = Force.Zero;
        for (var i = 0; i < sampleFiltered.Count; i++)
        {
            totalFzFiltered += sampleFiltered[i].Force.Fz;
        }

        // Turns the summed vertical force into an equivalent mass by dividing by standard gravity,
        // e.g. 686 N gives about 70 kg; only a value above MinimumPersonWeight sets the flag, and
        // nothing here clears it.
        var fullyUnloadWeight = Mass.FromGravitationalForce(totalFzFiltered);
        if (fullyUnloadWeight > PersonWeightConstants.MinimumPersonWeight)
        {
            isPersonStandingOnTop = true;
        }

        // Combine the synchronized plate samples into a single sample; CalculateCopRaw on
        // that single sample gives the Fz-weighted average across all plates.
        var combinedFiltered = CenterOfPressureAnalysisDualForce.TotalForceSampleFromSynchronizedSamples(sampleFiltered);
        var combinedRaw = CenterOfPressureAnalysisDualForce.TotalForceSampleFromSynchronizedSamples(sampleRaw);
        // CalculateCopRaw may return null, and a null result leaves that sample's CoP and
        // left/right distribution null below.
        var copFilteredLocal = combinedFiltered.CalculateCopRaw(Length.Zero);
        var copRawLocal = combinedRaw.CalculateCopRaw(Length.Zero);

        // Shifts the CoP into coordinates centered on the layout: with a layout center of (10, 0)
        // cm and a combined CoP of (12, 3) cm, the stored value is (2, 3) cm.
        var copFiltered = copFilteredLocal == null ? null : (Length2d?)(-globalRect.Center + copFilteredLocal.Value);
        var copRaw = copRawLocal == null ? null : (Length2d?)(-globalRect.Center + copRawLocal.Value);

        var stance = phaseStance;

        copSampleFiltered = new CopSample(copFiltered, stance, sampleFiltered.Time);
        copSampleRaw = new CopSample(copRaw, stance, sampleRaw.Time);

        // Left/right is computed only when a CoP exists, and it uses each plate's own force and
        // anchor rather than the combined CoP.
        var distributionFiltered = copFiltered == null ? (Ratio?)null : GetNPlateLeftRightDistribution(sampleFiltered);
        var distributionRaw = copRaw == null ? (Ratio?)null : GetNPlateLeftRightDistribution(sampleRaw);

        Ratio? heelToeDistributionFiltered = null;
        Ratio? heelToeDistributionRaw = null;
        // Heel/toe split is measured against the stance center, so it needs both a stance and a
        // CoP for that sample.
        if (stance != null)
        {
            if (copFiltered != null)
            {
                heelToeDistributionFiltered = CenterOfPressureAnalysisUtils.GetHeelToeDistribution(copFiltered.Value, stance.Center);
            }
            if (copRaw != null)
            {
                heelToeDistributionRaw = CenterOfPressureAnalysisUtils.GetHeelToeDistribution(copRaw.Value, stance.Center);
            }
        }

        distributionSampleFiltered = new CopDistributionSample(distributionFiltered, heelToeDistributionFiltered, sampleFiltered.Time);
        distributionSampleRaw = new CopDistributionSample(distributionRaw, heelToeDistributionRaw, sampleRaw.Time);
    }

    /// <summary>
    /// Fz-weighted share of the total force that appears on plates on the +X side of the layout.
    /// Plates centered on X = 0 count half to each side.
    /// </summary>
    internal static Ratio GetNPlateLeftRightDistribution(SynchronizedForceSamples sample)
    {
        // Only plates carrying at least 0.001 kgf count toward the total, so tiny or negative
        // readings neither add to nor subtract from the denominator.
        var totalFz = Force.Zero;
        for (var i = 0; i < sample.Count; i++)
        {
            var fz = sample[i].Force.Fz;
            if (fz.KilogramsForce >= 0.001) totalFz += fz;
        }

        // With no meaningful load anywhere, the split is reported as an even 0.5.
        if (totalFz.KilogramsForce < 0.001)
        {
            return Ratio.FromDecimalFractions(0.5);
        }

        var rightFz = Force.Zero;
        var leftFz = Force.Zero;
        for (var i = 0; i < sample.Count; i++)
        {
            var fz = sample[i].Force.Fz;
            if (fz.KilogramsForce < 0.001) continue;

            // The side is chosen by the X of the plate's layout anchor center, with a ±0.001 cm
            // band treated as centered.
            var centerX = sample[i].LayoutAnchor.Center.X.Centimeters;
            if (centerX > 0.001)
            {
                rightFz += fz;
            }
            else if (centerX < -0.001)
            {
                leftFz += fz;
            }
            else
            {
                // Example: plates at X = -20 cm with 300 N, X = 0 with 100 N and X = +20 cm with
                // 200 N give right = 200 + 50 = 250 N out of 600 N, a ratio of about 0.417.
                rightFz += fz / 2;
                leftFz += fz / 2;
            }
        }

        return Ratio.FromDecimalFractions(rightFz / totalFz);
    }

    /// <summary>
    /// Per-plate Fz distribution across all active plates at one time point, in plate order. Sums to <c>1.0</c>
    /// across the returned list.
    /// </summary>
    public static IReadOnlyList<Ratio> GetPerPlateDistribution(SynchronizedForceSamples sample)
    {
        // An empty sample returns an empty list, which also keeps the equal-share fallback below
        // from dividing by zero.
        if (sample.Count == 0)
        {
            return [];
        }

        var totalFz = Force.Zero;
        for (var i = 0; i < sample.Count; i++)
        {
            var fz = sample[i].Force.Fz;
            if (fz.KilogramsForce >= 0.001) totalFz += fz;
        }

        var result = new Ratio[sample.Count];
        // When no plate has meaningful load, every plate gets an equal share, e.g. 0.25 each for
        // four plates.
        if (totalFz.KilogramsForce < 0.001)
        {
            var fallback = 1.0 / sample.Count;
            for (var i = 0; i < sample.Count; i++)
            {
                result[i] = Ratio.FromDecimalFractions(fallback);
            }
            return result;
        }

        for (var i = 0; i < sample.Count; i++)
        {
            var fz = sample[i].Force.Fz;
            // Plates below the threshold get 0, matching how the total was formed, so the shares
            // still sum to 1: readings of 300, 100 and -5 N give 0.75, 0.25 and 0.
            result[i] = fz.KilogramsForce < 0.001
                ? Ratio.FromDecimalFractions(0)
                : Ratio.FromDecimalFractions(fz / totalFz);
        }

        return result;
    }
}
