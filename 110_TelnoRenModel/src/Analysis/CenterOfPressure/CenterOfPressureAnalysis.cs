/*
 * Turns filtered and raw centre-of-pressure samples into a centre-of-pressure view, with one entry
 * point for live capture, which takes a single stance sample, and one for playback, which takes a
 * phase stance analysis result. Both run the same steps. They check the two required arguments and
 * build distribution samples from the filtered and the raw series with the same utility. They then
 * compute statistics from the filtered series and pass everything, with plate version, area and
 * handedness, to the view.
 */
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataViews;
using TelnoRen.Model.Interfaces.Analysis.Stance;
using TelnoRen.Utilities.Geometry;
using System;
using System.Linq;

namespace TelnoRen.Model.Analysis.CenterOfPressure;

/// <summary>
/// Entrypoint for CoP analysis, for live capture or playback.
/// </summary>
internal static class CenterOfPressureAnalysis
{
    /// <summary>
    /// Analyze CoP samples during live capture.
    /// </summary>
    internal static ICenterOfPressureView AnalyzeLive(
        ISensorPlateVersion sensorPlateVersion,
        CopSamplesAnalysis copSamplesAnalysis,
        IStanceSample phaseStance,
        RectWithUnits areaRect,
        bool isLeftHanded)
    {
        // Only the plate version and the sample analysis are checked here; the stance input and
        // areaRect are passed on without a check.
        ArgumentNullException.ThrowIfNull(sensorPlateVersion);
        ArgumentNullException.ThrowIfNull(copSamplesAnalysis);

        // ToArray stores the distribution as an array, so the view receives the samples as they
        // are at this moment.
        var distributionFiltered = CenterOfPressureAnalysisUtils.GetDistributionSamples(
            copSamplesAnalysis.CopSamplesFiltered, phaseStance, sensorPlateVersion, isLeftHanded).ToArray();

        var distributionRaw = CenterOfPressureAnalysisUtils.GetDistributionSamples(
            copSamplesAnalysis.CopSamplesRaw, phaseStance, sensorPlateVersion, isLeftHanded).ToArray();

        // Statistics are computed from the filtered samples only; the raw series reaches the view
        // just as data and as its distribution.
        return new CenterOfPressureView(
            CenterOfPressureAnalysisUtils.CalculateCopStatistics(copSamplesAnalysis.CopSamplesFiltered),
            copSamplesAnalysis.IsPersonStandingOnTop,
            copSamplesAnalysis.CopSamplesFiltered,
            copSamplesAnalysis.CopSamplesRaw,
            distributionFiltered,
            distributionRaw,
            sensorPlateVersion,
            areaRect,
            isLeftHanded);
    }

    /// <summary>
    /// Analyze CoP samples during playback.
    /// </summary>
    internal static ICenterOfPressureView AnalyzePlayback(
        ISensorPlateVersion sensorPlateVersion,
        CopSamplesAnalysis copSamplesAnalysis,
        IPhaseStanceAnalysisResult phaseStanceAnalysis,
        RectWithUnits areaRect,
        bool isLeftHanded)
    {
        ArgumentNullException.ThrowIfNull(sensorPlateVersion);
        ArgumentNullException.ThrowIfNull(copSamplesAnalysis);

        // The only difference from AnalyzeLive is this argument: the phase stance analysis result
        // replaces the single stance sample.
        var distributionFiltered = CenterOfPressureAnalysisUtils.GetDistributionSamples(
            copSamplesAnalysis.CopSamplesFiltered, phaseStanceAnalysis, sensorPlateVersion, isLeftHanded).ToArray();

        var distributionRaw = CenterOfPressureAnalysisUtils.GetDistributionSamples(
            copSamplesAnalysis.CopSamplesRaw, phaseStanceAnalysis, sensorPlateVersion, isLeftHanded).ToArray();

        // Statistics come from the filtered series here too, so live and playback views built from
        // the same samples report the same figures.
        return new CenterOfPressureView(
            CenterOfPressureAnalysisUtils.CalculateCopStatistics(copSamplesAnalysis.CopSamplesFiltered),
            copSamplesAnalysis.IsPersonStandingOnTop,
            copSamplesAnalysis.CopSamplesFiltered,
            copSamplesAnalysis.CopSamplesRaw,
            distributionFiltered,
            distributionRaw,
            sensorPlateVersion,
            areaRect,
            isLeftHanded);
    }
}
