/*
 * Computes center-of-pressure (CoP) views for a layout with separate front and back force plates.
 * The live and playback entry points share one pipeline: validate inputs, resolve the two plate
 * settings from the layout, low-pass filter the synchronized samples, then call
 * CalculateCopAndDistribution once per sample. That call fills four parallel arrays: filtered and
 * raw CoP, and filtered and raw front/back distribution. A ref flag threaded through those calls
 * records whether any sample carried a person's weight. CoP positions are moment-weighted sums
 * over the plates, shifted to be relative to the center of the combined device rectangle, and
 * statistics come from the filtered CoP only.
 */
using System.Runtime.CompilerServices;
using MelraLin.Collect.ForcePlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
using MathNet.Spatial.Euclidean;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Analysis.Stance;
using TelnoRen.Model.Hardware;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataViews;
using TelnoRen.Model.Interfaces.Analysis.Stance;
using TelnoRen.Utilities.Geometry;
using UnitsNet;
using UnitsNet.NumberExtensions.NumberToTorque;
using Vector3D = MathNet.Spatial.Euclidean.Vector3D;

namespace TelnoRen.Model.Analysis.CenterOfPressure;

/// <summary>
///     CoP analysis for devices with two force plates (front and back).
/// </summary>
internal static class CenterOfPressureAnalysisDualForce
{
    /// <summary>
    /// Live variant: one stance sample applies to every sample in the window. Throws for a null
    /// plate version or layout, for an empty sample list, or when either plate id is absent from
    /// the layout's force plates.
    /// </summary>
    internal static CenterOfPressureView AnalyzeLive(
        IDualForceSensorPlateVersion sensorPlateVersion,
        IReadOnlyList<SynchronizedForceSamples> forceSamples,
        IStanceSample phaseStance,
        DeviceLayoutSetting deviceLayoutSetting,
        bool isLeftHanded)
    {
        ArgumentNullException.ThrowIfNull(sensorPlateVersion);
        ArgumentNullException.ThrowIfNull(deviceLayoutSetting);
        if (forceSamples.Count == 0)
            throw new ArgumentException("Value cannot be an empty collection.", nameof(forceSamples));

        // Sticky flag: CalculateCopAndDistribution only ever sets it to true, so it ends true if
        // at least one valid sample exceeded the minimum person weight.
        bool isPersonStandingOnTop = false;
        
        // Looks up both plate settings by the ids the plate version declares; the check below
        // reports which side was found.
        TelnoRen.Model.Hardware.DeviceLayoutExtensions.FindDualForcePlates(deviceLayoutSetting.ForcePlates, sensorPlateVersion.LayoutFrontForcePlateId, 
            sensorPlateVersion.LayoutBackForcePlateId, 
            out var frontPlate, 
            out var backPlate);

        if (frontPlate is null || backPlate is null)
            throw new InvalidOperationException(
                $"Force plate settings not found (front={frontPlate is not null}, back={backPlate is not null})");

        // Rectangle spanning all devices; its center becomes the origin of every CoP stored in the
        // view.
        RectWithUnits globalRect = deviceLayoutSetting.GetRectGlobalAllDevices(sensorPlateVersion);

        // Index i of the filtered list is paired with index i of forceSamples, so the filter must
        // keep count and order.
        var filteredSamples = ForceFiltering.Lowpass(forceSamples, ForceFiltering.LowpassFilterConfig.DefaultCoPFilter);
        
        var totalDistributionFilteredSamples = new CopDistributionSample[filteredSamples.Count];
        var totalDistributionRawSamples = new CopDistributionSample[filteredSamples.Count];
        var copSamplesFiltered = new CopSample[filteredSamples.Count];
        var copSamplesRaw = new CopSample[filteredSamples.Count];
        for (int i = 0; i < filteredSamples.Count; ++i)
        {
            var sampleFiltered = filteredSamples[i];
            var sampleRaw = forceSamples[i];
            
            CalculateCopAndDistribution(
                sensorPlateVersion,
                isLeftHanded,
                sampleFiltered,
                sampleRaw,
                frontPlate,
                backPlate,
                globalRect,
                phaseStance,
                ref isPersonStandingOnTop,
                out var copSampleFiltered,
                out var copSampleRaw,
                out var distributionSampleFiltered,
                out var distributionSampleRaw);

            copSamplesFiltered[i] = copSampleFiltered;
            copSamplesRaw[i] = copSampleRaw;
            totalDistributionFilteredSamples[i] = distributionSampleFiltered;
            totalDistributionRawSamples[i] = distributionSampleRaw;
        }
        
        // Summary statistics use the filtered CoP samples only; the raw samples are just carried
        // into the view.
        var copStatisticsSummaryMetrics = CenterOfPressureAnalysisUtils.CalculateCopStatistics(copSamplesFiltered);
        return new CenterOfPressureView(
            copStatisticsSummaryMetrics,
            isPersonStandingOnTop,
            copSamplesFiltered,
            copSamplesRaw,
            totalDistributionFilteredSamples,
            totalDistributionRawSamples,
            sensorPlateVersion,
            globalRect,
            isLeftHanded);
    }

    /// <summary>
    /// Same pipeline as AnalyzeLive, except the stance is looked up per sample from its filtered
    /// time. A null phaseStanceAnalysis gives a null stance for every sample.
    /// </summary>
    internal static ICenterOfPressureView AnalyzePlayback(
        IDualForceSensorPlateVersion sensorPlateVersion,
        IReadOnlyList<SynchronizedForceSamples> forceSamples,
        IPhaseStanceAnalysisResult? phaseStanceAnalysis,
        DeviceLayoutSetting deviceLayoutSetting,
        bool isLeftHanded)
    {
        ArgumentNullException.ThrowIfNull(sensorPlateVersion);
        ArgumentNullException.ThrowIfNull(deviceLayoutSetting);
        if (forceSamples.Count == 0)
            throw new ArgumentException("Value cannot be an empty collection.", nameof(forceSamples));

        bool isPersonStandingOnTop = false;

        TelnoRen.Model.Hardware.DeviceLayoutExtensions.FindDualForcePlates(deviceLayoutSetting.ForcePlates, sensorPlateVersion.LayoutFrontForcePlateId, 
            sensorPlateVersion.LayoutBackForcePlateId, 
            out var frontPlate, 
            out var backPlate);

        if (frontPlate is null || backPlate is null)
            throw new InvalidOperationException(
                $"Force plate settings not found (front={frontPlate is not null}, back={backPlate is not null})");

        RectWithUnits globalRect = deviceLayoutSetting.GetRectGlobalAllDevices(sensorPlateVersion);

        var filteredSamples = ForceFiltering.Lowpass(forceSamples, ForceFiltering.LowpassFilterConfig.DefaultCoPFilter);
        
        var totalDistributionFilteredSamples = new CopDistributionSample[filteredSamples.Count];
        var totalDistributionRawSamples = new CopDistributionSample[filteredSamples.Count];
        var copSamplesFiltered = new CopSample[filteredSamples.Count];
        var copSamplesRaw = new CopSample[filteredSamples.Count];
        for (int i = 0; i < filteredSamples.Count; ++i)
        {
            var sampleFiltered = filteredSamples[i];
            var sampleRaw = forceSamples[i];

            // A time with no matching phase yields null, and the distribution is then computed
            // without a stance.
            PhaseStance? phaseStance = phaseStanceAnalysis?.GetPhaseStanceForTime(sampleFiltered.Time);
            
            CalculateCopAndDistribution(
                sensorPlateVersion,
                isLeftHanded,
                sampleFiltered,
                sampleRaw,
                frontPlate,
                backPlate,
                globalRect,
                phaseStance?.Stance,
                ref isPersonStandingOnTop,
                out var copSampleFiltered,
                out var copSampleRaw,
                out var distributionSampleFiltered,
                out var distributionSampleRaw);

            copSamplesFiltered[i] = copSampleFiltered;
            copSamplesRaw[i] = copSampleRaw;
            totalDistributionFilteredSamples[i] = distributionSampleFiltered;
            totalDistributionRawSamples[i] = distributionSampleRaw;
        }
        
        var copStatisticsSummaryMetrics = CenterOfPressureAnalysisUtils.CalculateCopStatistics(copSamplesFiltered);
        return new CenterOfPressureView(
            copStatisticsSummaryMetrics,
            isPersonStandingOnTop,
            copSamplesFiltered,
            copSamplesRaw,
            totalDistributionFilteredSamples,
            totalDistributionRawSamples,
            sensorPlateVersion,
            globalRect,
            isLeftHanded);
    }

    /// <summary>
    /// Produces the four per-sample results for one time step. An invalid sample still yields
    /// entries, with null values but its time kept, so the output arrays stay aligned with the
    /// input and contain no gaps.
    /// </summary>
    private static void CalculateCopAndDistribution(
        IDualForceSensorPlateVersion sensorPlateVersion,
        bool isLeftHanded,
        SynchronizedForceSamples sampleFiltered,
        SynchronizedForceSamples sampleRaw,
        ForcePlateSettings frontPlate,
        ForcePlateSettings backPlate,
        RectWithUnits globalRect,
        IStanceSample?  phaseStance,
        ref bool isPersonStandingOnTop,
        out CopSample copSampleFiltered,
        out CopSample copSampleRaw,
        out CopDistributionSample distributionSampleFiltered,
        out CopDistributionSample distributionSampleRaw)
    {
        // Validity is judged on the filtered sample alone. When it fails, the raw results are
        // emptied too and the weight flag is left unchanged.
        if (!ForcePlateHelper.IsSampleValidForCoPAllPlatesSum(sampleFiltered))
        {
            copSampleFiltered = new CopSample(null, null, sampleFiltered.Time);
            copSampleRaw = new CopSample(null, null, sampleFiltered.Time);
            distributionSampleFiltered = new CopDistributionSample(null, null, sampleFiltered.Time);
            distributionSampleRaw = new CopDistributionSample(null, null, sampleFiltered.Time);
            return;
        }
        
        // Vertical force summed across all plates, used here only for the person-on-top weight
        // check.
        Force totalFz = Force.Zero;
        for (int i = 0; i < sampleFiltered.Count; ++i)
        {
            totalFz += sampleFiltered[i].Force.Fz;
        }
        
        // Converts the total vertical force to a mass so it can be compared with the minimum
        // person weight.
        if (Mass.FromGravitationalForce(totalFz) > PersonWeightConstants.MinimumPersonWeight)
            isPersonStandingOnTop = true;

        var stanceFiltered = StanceAnalysisDualForce.StanceFromDualSample(sampleRaw, frontPlate, backPlate, globalRect, isLeftHanded);
        var stanceRaw = StanceAnalysisDualForce.StanceFromDualSample(sampleFiltered, frontPlate, backPlate, globalRect, isLeftHanded);

        var totalCopFiltered = TotalCopFromSynchronizedSamples(sampleFiltered);
        var totalCopRaw = TotalCopFromSynchronizedSamples(sampleRaw);

        // Shifts the CoP from layout coordinates to the global rectangle's center. For example, a
        // center at (0.5 m, 0.3 m) and a total CoP at (0.6 m, 0.2 m) give (0.1 m, -0.1 m).
        Length2d? localCopFiltered = totalCopFiltered is null ? null : -globalRect.Center + totalCopFiltered.Value;
        Length2d? localCopRaw = totalCopRaw is null ? null :  -globalRect.Center + totalCopRaw.Value;
        
        copSampleFiltered = new CopSample(localCopFiltered, stanceRaw, sampleFiltered.Time);
        copSampleRaw = new CopSample(localCopRaw, stanceFiltered, sampleFiltered.Time);

        // The front/back split is taken from the filtered sample and reused for the raw
        // distribution, so the two distributions differ only in the CoP position passed in.
        var distributionPair = SynchronizedDualForceSample.FromSynchronizedSample(sampleFiltered, sensorPlateVersion);
        
        // No distribution without a CoP; the null then flows into a distribution sample with null
        // X and Y.
        var fpDistributionFiltered = localCopFiltered is null ? 
            null : 
            CenterOfPressureAnalysisUtils.GetDualForcePlateDistribution(
            phaseStance, localCopFiltered.Value, distributionPair.Front, distributionPair.Back);
        
        var fpDistributionRaw = localCopRaw is null 
            ? null 
            : CenterOfPressureAnalysisUtils.GetDualForcePlateDistribution(
            phaseStance, localCopRaw.Value, distributionPair.Front, distributionPair.Back);
        
        distributionSampleFiltered = new CopDistributionSample(
            fpDistributionFiltered?.X, fpDistributionFiltered?.Y, sampleFiltered.Time);
        distributionSampleRaw =  new CopDistributionSample(
            fpDistributionRaw?.X, fpDistributionRaw?.Y, sampleRaw.Time);
    }

    /// <summary>
    /// Combines all plates into one force sample. Forces add directly, and Mx and My are rebuilt
    /// from each plate's CoP placed at its layout anchor. Mz is the per-plate moments summed about
    /// the layout origin and then moved to the total CoP.
    /// </summary>
    public static ForceSample TotalForceSampleFromSynchronizedSamples(SynchronizedForceSamples samples)
    {
        Force totalFx = Force.Zero;
        Force totalFy = Force.Zero;
        Force totalFz = Force.Zero;
        Torque totalMx = Torque.Zero;
        Torque totalMy = Torque.Zero;
        Torque totalFzAbsolute = Torque.Zero;

        foreach (var sample in samples)
        {
            totalFx += sample.Force.Fx;
            totalFy += sample.Force.Fy;
            totalFz += sample.Force.Fz;

            // Plate-local CoP. When it is null, the plate still adds its forces to the totals but
            // contributes no Mx, My or Mz.
            var localCop = sample.Force.CalculateCopRaw(Length.Zero);

            bool isSampleReliable = ForcePlateHelper.IsForceReliable(sample.Force.Fz);
            
            if (localCop is not null)
            {
                // The moment arm is the plate's anchor center plus its local CoP, so Mx = Σ y·Fz
                // and My = -Σ x·Fz in layout coordinates.
                totalMx += (sample.LayoutAnchor.Center.Y + localCop.Value.Y) * sample.Force.Fz;
                totalMy += -(sample.LayoutAnchor.Center.X + localCop.Value.X) * sample.Force.Fz;
            }

            if (localCop is not null)
            {
                // Own moment of each plate that has a CoP; the cross-product correction below is
                // applied only when the plate's Fz is reliable.
                totalFzAbsolute += sample.Force.Mz;
                if (isSampleReliable)
                {
                    Length2d globalCop = sample.LayoutAnchor.Center + localCop.Value;
                    var copPosition = new Vector3D(globalCop.X.Meters, globalCop.Y.Meters, 0);
                    var forceVector = new Vector3D(
                        sample.Force.Fx.Newtons, sample.Force.Fy.Newtons, sample.Force.Fz.Newtons);
                    // Subtracting the z of F × r equals adding r × F, the moment of the plate
                    // force about the layout origin.
                    var torqueFromCop = forceVector.CrossProduct(copPosition);
                    totalFzAbsolute -= Torque.FromNewtonMeters(torqueFromCop.Z);
                }
            }
        }

        Length2d localTotalCop;
        // An unreliable total Fz puts the total CoP at the origin rather than dividing by it; a
        // non-finite quotient also falls back to the origin.
        if (!ForcePlateHelper.IsForceReliable(totalFz))
        {
            localTotalCop = Length2d.Zero;
        }
        else
        {
            double totalCopX = -totalMy.NewtonMeters / totalFz.Newtons;
            double totalCopY = totalMx.NewtonMeters / totalFz.Newtons;
            localTotalCop = double.IsFinite(totalCopX) && double.IsFinite(totalCopY)
                ? new Length2d(Length.FromMeters(totalCopX), Length.FromMeters(totalCopY))
                : Length2d.Zero;
        }

        Vector3D orientedPosition = localTotalCop == Length2d.Zero
            ? new Vector3D(0, 0, 0)
            : new Vector3D(localTotalCop.X.Meters, localTotalCop.Y.Meters, 0);

        var totalForces = new Vector3D(totalFx.Newtons, totalFy.Newtons, totalFz.Newtons);
        // F × r at the total CoP cancels the moment the combined force produces about the origin,
        // leaving Mz about the total CoP. At a zero CoP this term is zero.
        var totalTorque = totalForces.CrossProduct(orientedPosition);
        Torque mzForceSum = totalFzAbsolute + (totalTorque.Z).NewtonMeters();
        
        
        return new ForceSample(totalFx, totalFy, totalFz, totalMx, totalMy, mzForceSum, samples.Time);
    }

    /// <summary>
    /// Force-weighted mean of the plates' layout CoPs. For example, Fz 300 N at x = 0.1 m and 600 N
    /// at x = -0.2 m give My = 90 N·m, so x = -90 / 900 = -0.1 m. Returns null when the summed Fz
    /// is unreliable or the division is not finite.
    /// </summary>
    private static Length2d? TotalCopFromSynchronizedSamples(SynchronizedForceSamples samples)
    {
        Force totalFz = Force.Zero;
        Torque totalMx = Torque.Zero;
        Torque totalMy = Torque.Zero;

        foreach (var item in samples)
        {
            // Fz from plates without a local CoP still enters the divisor, which pulls the result
            // toward the origin.
            totalFz += item.Force.Fz;

            var localCop = item.Force.CalculateCopRaw(Length.Zero);
            if (localCop is not null)
            {
                totalMx += (item.LayoutAnchor.Center.Y + localCop.Value.Y) * item.Force.Fz;
                totalMy += -(item.LayoutAnchor.Center.X + localCop.Value.X) * item.Force.Fz;
            }
        }

        if (!ForcePlateHelper.IsForceReliable(totalFz))
            return null;

        double copX = -totalMy.NewtonMeters / totalFz.Newtons;
        double copY = totalMx.NewtonMeters / totalFz.Newtons;
        return double.IsFinite(copX) && double.IsFinite(copY) 
            ? new Length2d(Length.FromMeters(copX), Length.FromMeters(copY)) 
            : null;
    }
}
