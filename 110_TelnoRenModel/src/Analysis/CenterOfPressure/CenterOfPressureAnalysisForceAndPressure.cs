/*
 * Builds CoP views from a single combined force-plate stream, pairing each sample with a stance
 * and passing the result to CenterOfPressureAnalysis. The live and playback entry points differ
 * only in how the phase stance is supplied. Both return the empty view when there is no force
 * data, and both log any exception and return the empty view instead. GetCopSamplesAnalysis
 * low-pass filters the forces and computes filtered and raw CoP per sample. It also attaches the
 * nearest stance sample by time and flags whether any filtered sample exceeded the minimum person
 * weight.
 */
using MelraLin.Collect.ForcePlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataViews;
using TelnoRen.Model.Interfaces.Analysis.Stance;
using UnitsNet;

namespace TelnoRen.Model.Analysis.CenterOfPressure;

internal static class CenterOfPressureAnalysisForceAndPressure
{
    internal static ICenterOfPressureView AnalyzeLive(
        ISensorPlateVersion sensorPlateVersion, 
        IForcePlateView fpView, 
        IStanceSample? phaseStance,
        IReadOnlyList<IStanceSample> stanceSamples, 
        bool isLeftHanded)
    {
        ArgumentNullException.ThrowIfNull(sensorPlateVersion);
        try
        {
            // Null or empty data yields the shared empty view rather than an exception.
            var forceSamples = fpView.Data;
            if (forceSamples == null || forceSamples.Count == 0)
                return CenterOfPressureView.Empty;

            var data = GetCopSamplesAnalysis(stanceSamples, forceSamples);
            return CenterOfPressureAnalysis.AnalyzeLive(
                sensorPlateVersion, data, phaseStance, fpView.TotalAreaRect, isLeftHanded);
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, $"Could not create CenterOfPressureView. Returning empty view.");
            return CenterOfPressureView.Empty;
        }
    }

    internal static ICenterOfPressureView AnalyzePlayback(
        ISensorPlateVersion sensorPlateVersion, 
        IForcePlateView fpView, 
        IPhaseStanceAnalysisResult? phaseStanceAnalysisResult,
        IReadOnlyList<IStanceSample> stanceSamples, 
        bool isLeftHanded)
    {
        ArgumentNullException.ThrowIfNull(sensorPlateVersion);

        try
        {
            if (fpView.Data.Count == 0)
                return CenterOfPressureView.Empty;

            var copSampleStatistics = GetCopSamplesAnalysis(stanceSamples, fpView.Data);
            return CenterOfPressureAnalysis.AnalyzePlayback(
                sensorPlateVersion, 
                copSampleStatistics, 
                phaseStanceAnalysisResult, 
                fpView.TotalAreaRect, 
                isLeftHanded);
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, $"Could not create CenterOfPressureView. Returning empty view.");
            return CenterOfPressureView.Empty;
        }
    }

    private static CopSamplesAnalysis GetCopSamplesAnalysis(
        IReadOnlyList<IStanceSample> stanceSamples, IReadOnlyList<ForceSample> forceSamples)
    {
        // Filtered and raw lists are indexed together, so the filter must keep count and order.
        var filteredForceSamples = ForceFiltering.Lowpass(forceSamples, ForceFiltering.LowpassFilterConfig.DefaultCoPFilter);

        // The property pattern also treats a null list as having no stance.
        bool hasStance = stanceSamples is { Count: > 0 };
        // Minimum person weight is converted from kilograms to newtons via kilogram-force, so it
        // compares directly with Fz.
        double minWeightNewtons = Force.FromKilogramsForce(
            MelraLin.MotionCatalyst.DomainModel.PersonWeightConstants.MinimumPersonWeight.Kilograms).Newtons;
        bool personDetected = false;
        int count = filteredForceSamples.Count;
        var copSamples = new CopSample[count];
        var copSamplesRaw = new CopSample[count];

        // The pointer only moves forward, so with both lists in ascending time the nearest-match
        // lookup is linear overall. For example, with stance times 0, 10 and 20 and a force sample
        // at 12, the pointer advances to 10 (2 ≤ 12) and stops because 20 is farther (8 > 2). Ties
        // advance to the later sample.
        int stancePointer = 0;

        for (int i = 0; i < count; i++)
        {
            var sampleFiltered = filteredForceSamples[i];
            var sampleRaw = forceSamples[i];

            if (!personDetected && sampleFiltered.Fz.Newtons > minWeightNewtons)
                personDetected = true;

            IStanceSample? stanceSample = null;
            if (hasStance)
            {
                long ticks = sampleRaw.Time.Ticks;
                while (stancePointer + 1 < stanceSamples.Count
                    && Math.Abs(stanceSamples[stancePointer + 1].Time.Ticks - ticks) 
                        <= Math.Abs(stanceSamples[stancePointer].Time.Ticks - ticks))
                {
                    stancePointer++;
                }

                stanceSample = stanceSamples[stancePointer];
            }

            // The CoP is kept in the force sample's own coordinates, with no recentering applied
            // here.
            var globalCopFiltered = sampleFiltered.CalculateCOP(Length.Zero);
            var globalCopRaw = sampleRaw.CalculateCOP(Length.Zero);
            

            // Both CoP samples share the stance chosen from the raw sample's time.
            copSamples[i] = new CopSample(globalCopFiltered, stanceSample, sampleFiltered.Time);
            copSamplesRaw[i] = new CopSample(globalCopRaw, stanceSample, sampleRaw.Time);
        }

        return new CopSamplesAnalysis(copSamples, copSamplesRaw, personDetected);

    }


    /// <summary>
    /// Convenience overload: a default force-plate view returns null. A present current stance
    /// becomes a one-element stance list; otherwise the list stays null and stance matching is
    /// skipped.
    /// </summary>
    public static ICenterOfPressureView AnalyzeLive(
        IForcePlateView? forcePlateView, 
        IPressurePadView? pressureView,
        IStanceSample? currentStance, 
        IStanceSample? phaseStance,
        ISensorPlateVersion sensorPlateVersion, 
        bool isLeftHanded)
    {
        if (forcePlateView.IsDefault())
            return null!;

   
        IStanceSample[]? stanceSamples = null;
        
        if (currentStance.IsDefault() == false) 
            stanceSamples = [ currentStance ];

        return AnalyzeLive(
            sensorPlateVersion, forcePlateView, phaseStance, stanceSamples, isLeftHanded);
    }
}
