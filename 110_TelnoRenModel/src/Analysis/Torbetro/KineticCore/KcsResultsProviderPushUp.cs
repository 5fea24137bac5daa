/*
 * Turns the kinetic core's push-up analysis into result statistics. ExtractAnalysisResults resets
 * the push-up model, stores its result code, and stops early when that code is nonzero; otherwise
 * it fetches the algorithms object and adds single-plate results. Back and total forces and
 * torques from the dual data are added only in dual mode. Impulse, peak force and RFD statistics
 * are averaged, maxed and minned over the reps that the peak-force ranking selects. Weight, peak
 * force and RFD follow the configured unit system, while impulse is always reported in
 * kilonewton-seconds.
 */
using MelraLin.MotionCatalyst.DomainModel;
using KineticCore.DataTypes;
using KineticCore.Models;
using KineticCore.Models.Algorithms;
using KineticCore.Models.Detections;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MoreLinq;
using TelnoRen.Model.Analysis.Data;
using TelnoRen.Model.Interfaces.Analysis.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using UnitsNet;

namespace TelnoRen.Model.Analysis.Torbetro.KineticCore;

public sealed class KcsResultsProviderPushUp : KcsResultsProvider
{
    /// <summary>
    /// Count passed to the peak-force ranking; changing it alters both the reported
    /// BestPerformingReps list and the reps behind every avg, max and min statistic.
    /// </summary>
    private const int NumOfPushUpsToUse = 5;

    public override SportMode SportMode => SportMode.PUSH_UPS;

    public override AnalysisResults ExtractAnalysisResults(AnalysisResults analysisResults, IAnalysisModelFactory analysisModelFactory, List<TimeSpan> timestamps, ISettingsModel settingsModel)
    {
        // The result code is written onto the results before it is checked, so even a failed run
        // tells callers why no other statistics were added.
        analysisModelFactory.ResetPushUpsCMAnalysisModel();
        PushUpsCMAnalysisResultCodes resultCode = analysisModelFactory.GetPushUpsAnalysisResults();
        analysisResults.ResultCode = resultCode.ToString();
        // Any nonzero code counts as failure, and the results go back holding only what they
        // already had plus the code string.
        if (resultCode != 0)
        {
            Log.Analysis.Warn($"KCS push ups analysis failed with code {resultCode}");
            return analysisResults;
        }

        PushUpsCMAlgorithms pushUpsCMAlgorithms = analysisModelFactory.GetPushUpsCMAlgorithms();

        AddSinglePlateResults(analysisResults, pushUpsCMAlgorithms, timestamps, settingsModel);
        // Dual-plate results are added only after the single-plate ones, and only when the
        // algorithms report dual mode.
        if (pushUpsCMAlgorithms.DualMode)
        {
            AddDualPlateResults(analysisResults, pushUpsCMAlgorithms, timestamps);
        }

        return analysisResults;
    }

    private static void AddDualPlateResults(AnalysisResults analysisResults, PushUpsCMAlgorithms algorithms, List<TimeSpan> timestamps)
    {
        analysisResults
            .AddResult(ExtractForcesBack(algorithms.DualData, timestamps))
            .AddResult(ExtractForcesTotal(algorithms.DualData, timestamps))
            .AddResult(ExtractTorqueBack(algorithms.DualData, timestamps))
            .AddResult(ExtractTorqueTotal(algorithms.DualData, timestamps));
    }

    private static void AddSinglePlateResults(AnalysisResults analysisResults, PushUpsCMAlgorithms algorithms, List<TimeSpan> timestamps, ISettingsModel settingsModel)
    {
        // Reps are ranked by peak force in descending order, and the same index list is reused for
        // the impulse, peak-force and RFD selections below.
        IList<int> bestPerformingReps = GetXBestPerformingReps(algorithms.PeakForce, NumOfPushUpsToUse, OrderByDirection.Descending, false);
        // Indices are zero-based, so one is added for display; for example, indices 0, 3, 4 are
        // reported as "1,4,5".
        analysisResults.AddResult(new BaseStatistic(string.Join(",", bestPerformingReps.Select(i => i + 1)), AnalysisResultTypeEnum.BestPerformingReps));
        // Read once here and shared by the weight, peak-force and RFD conversions so that they all
        // use one unit system.
        UnitSystemType unitSystemType = settingsModel.General.Units;
        analysisResults
            .AddResult(ExtractForcesFront(algorithms, timestamps))
            .AddResult(ExtractTorqueFront(algorithms, timestamps))
            .AddResult(ExtractWeight(algorithms, unitSystemType))
            .AddResult(ExtractNumberOfPushUps(algorithms))
            .AddResults(ExtractImpulses(algorithms, bestPerformingReps))
            .AddResults(ExtractPeakForces(algorithms, bestPerformingReps, unitSystemType))
            .AddResults(ExtractRfds(algorithms, bestPerformingReps, unitSystemType));
    }

    private static QuantityStatistic ExtractNumberOfPushUps(PushUpsCMAlgorithms algorithms)
    {
        return algorithms.GetNumPushUpsResults.FromAmount(AnalysisResultTypeEnum.NumberOfPushUps);
    }

    private static QuantityStatistic ExtractWeight(PushUpsCMAlgorithms algorithms, UnitSystemType unitSystemType)
    {
        return algorithms.GetWeight().FromGravitationalForce(AnalysisResultTypeEnum.Weight, unitSystemType);
    }

    private static IEnumerable<QuantityStatistic> ExtractImpulses(PushUpsCMAlgorithms algorithms, IEnumerable<int> repsToUse)
    {
        List<QuantityStatistic> quantities = new List<QuantityStatistic>();
        // Impulses ignore the unit setting and are always reported in kilonewton-seconds.
        var impulses = WithSelection(algorithms.Impulse, repsToUse, ToImpulse).ToList();
        quantities.Add(new QuantityStatistic(impulses.Average(UnitsNet.Units.ImpulseUnit.KilonewtonSecond), AnalysisResultTypeEnum.ImpulseAvg));
        quantities.Add(new QuantityStatistic(impulses.Max(UnitsNet.Units.ImpulseUnit.KilonewtonSecond), AnalysisResultTypeEnum.ImpulseMax));
        quantities.Add(new QuantityStatistic(impulses.Min(UnitsNet.Units.ImpulseUnit.KilonewtonSecond), AnalysisResultTypeEnum.ImpulseMin));
        return quantities;
    }

    private static IEnumerable<QuantityStatistic> ExtractPeakForces(PushUpsCMAlgorithms algorithms, IEnumerable<int> repsToUse, UnitSystemType unitSystemType)
    {
        List<QuantityStatistic> quantities = new List<QuantityStatistic>();
        var peakForces = WithSelection(algorithms.PeakForce, repsToUse, (res) => ToForce(res, unitSystemType)).ToList();
        // Only Metric maps to newtons; every other unit system falls back to pound-force, matching
        // the conversion passed to WithSelection above.
        UnitsNet.Units.ForceUnit forceUnit = unitSystemType == UnitSystemType.Metric ? UnitsNet.Units.ForceUnit.Newton : UnitsNet.Units.ForceUnit.PoundForce;
        quantities.Add(new QuantityStatistic(peakForces.Average(forceUnit), AnalysisResultTypeEnum.PeakForceAvg));
        quantities.Add(new QuantityStatistic(peakForces.Max(forceUnit), AnalysisResultTypeEnum.PeakForceMax));
        quantities.Add(new QuantityStatistic(peakForces.Min(forceUnit), AnalysisResultTypeEnum.PeakForceMin));
        return quantities;
    }

    private static IEnumerable<QuantityStatistic> ExtractRfds(PushUpsCMAlgorithms algorithms, IEnumerable<int> repsToUse, UnitSystemType unitSystemType)
    {
        List<QuantityStatistic> quantities = new List<QuantityStatistic>();
        var rfds = WithSelection(algorithms.RFD, repsToUse, (res) => ToForceChangeRate(res, unitSystemType)).ToList();
        // Follows the peak-force pattern: newtons per second for Metric, and pound-force per
        // second for any other system.
        UnitsNet.Units.ForceChangeRateUnit forceChangeRateUnit = unitSystemType == UnitSystemType.Metric ? UnitsNet.Units.ForceChangeRateUnit.NewtonPerSecond : UnitsNet.Units.ForceChangeRateUnit.PoundForcePerSecond;
        quantities.Add(new QuantityStatistic(rfds.Average(forceChangeRateUnit), AnalysisResultTypeEnum.RfdAvg));
        quantities.Add(new QuantityStatistic(rfds.Max(forceChangeRateUnit), AnalysisResultTypeEnum.RfdMax));
        quantities.Add(new QuantityStatistic(rfds.Min(forceChangeRateUnit), AnalysisResultTypeEnum.RfdMin));
        return quantities;
    }
}
