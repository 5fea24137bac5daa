/*
 * Builds center-of-pressure samples from stance data and hands them to the shared
 * center-of-pressure analysis, once for live capture and once for playback. Each stance sample
 * becomes one CopSample, in input order. A pressure stance sample supplies the CoP from its
 * pressure statistics, and any other stance sample supplies its own center. A standing check over
 * those samples is wrapped together with the array into a CopSamplesAnalysis. The two entry points
 * differ only in the phase-stance input they forward.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataViews;
using TelnoRen.Model.Interfaces.Analysis.FootPrints;
using TelnoRen.Model.Interfaces.Analysis.Stance;
using TelnoRen.Utilities.Geometry;
using MelraLin.Collect.Core.SensorPlate.Versions;

namespace TelnoRen.Model.Analysis.CenterOfPressure
{
    internal static class CenterOfPressureAnalysisPressure
    {
        /// <summary>
        /// Uses the single phase stance passed in, unlike the playback path, which receives a
        /// phase-stance analysis result instead.
        /// </summary>
        internal static ICenterOfPressureView AnalyzeLive(
            ISensorPlateVersion sensorPlateVersion,
            IStanceSample phaseStance,
            IReadOnlyList<IStanceSample>? stanceData,
            RectWithUnits sensitiveAreaRect,
            bool isLeftHanded)
        {
            // The version is checked before the data, so even a call with null stance data throws
            // when the version is null.
            ArgumentNullException.ThrowIfNull(sensorPlateVersion);

            // Only null returns the empty view. An empty list still runs through, giving zero
            // samples and a false standing flag.
            if (stanceData == null)
            {
                return CenterOfPressureView.Empty;
            }

            var copSamples = new CopSample[stanceData.Count];

            for (var i = 0; i < stanceData.Count; i++)
            {
                var sample = stanceData[i];

                Length2d center = sample is StanceSamplePressure stanceSamplePressure
                    ? stanceSamplePressure.PressureStats.CenterOfPressure
                    : sample.Center;

                copSamples[i] = new CopSample(center, sample, sample.Time);
            }

            var hasPersonStanding = HasPersonStanding(copSamples);
            // The same array is passed for both sample arguments.
            var copSamplesAnalysis = new CopSamplesAnalysis(copSamples, copSamples, hasPersonStanding);

            return CenterOfPressureAnalysis.AnalyzeLive(
                sensorPlateVersion,
                copSamplesAnalysis,
                phaseStance,
                sensitiveAreaRect,
                isLeftHanded);
        }

        /// <summary>
        /// Same sample building as the live path, but forwards the phase-stance analysis result
        /// rather than one phase stance.
        /// </summary>
        internal static ICenterOfPressureView AnalyzePlayback(
            ISensorPlateVersion sensorPlateVersion,
            IPhaseStanceAnalysisResult phaseStanceAnalysisResult,
            IReadOnlyList<IStanceSample>? stanceData,
            RectWithUnits sensitiveAreaRect,
            bool isLeftHanded)
        {
            ArgumentNullException.ThrowIfNull(sensorPlateVersion);

            if (stanceData == null)
            {
                return CenterOfPressureView.Empty;
            }

            var copSamples = new CopSample[stanceData.Count];

            for (var i = 0; i < stanceData.Count; i++)
            {
                var sample = stanceData[i];

                Length2d center = sample is StanceSamplePressure stanceSamplePressure
                    ? stanceSamplePressure.PressureStats.CenterOfPressure
                    : sample.Center;

                copSamples[i] = new CopSample(center, sample, sample.Time);
            }

            var hasPersonStanding = HasPersonStanding(copSamples);
            var copSamplesAnalysis = new CopSamplesAnalysis(copSamples, copSamples, hasPersonStanding);

            return CenterOfPressureAnalysis.AnalyzePlayback(
                sensorPlateVersion,
                copSamplesAnalysis,
                phaseStanceAnalysisResult,
                sensitiveAreaRect,
                isLeftHanded);
        }

        /// <summary>
        /// Scans in order and returns at the first sample that shows someone standing. Null or
        /// invalid stances are skipped. A pressure stance counts only when its maximum is above
        /// zero, so a null maximum fails the pattern. Any other valid stance counts at once. An
        /// empty array returns false.
        /// </summary>
        private static bool HasPersonStanding(CopSample[] copSamples)
        {
            for (var i = 0; i < copSamples.Length; i++)
            {
                var copSample = copSamples[i];
                if (copSample.Stance == null || !copSample.Stance.IsValid)
                {
                    continue;
                }

                if (copSample.Stance is StanceSamplePressure pressure)
                {
                    if (pressure.PressureStats.Max is > 0)
                    {
                        return true;
                    }
                    continue;
                }

                return true;
            }

            return false;
        }
    }
}
