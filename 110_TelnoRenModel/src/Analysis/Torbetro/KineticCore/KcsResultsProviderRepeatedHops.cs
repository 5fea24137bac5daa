/*
 * Turns a finished repeated-hops analysis into the statistics stored on an AnalysisResults object.
 * ExtractAnalysisResults resets the factory's repeated-hops model and reads its result code.
 * Unless the code is Complete, it records the code and stops. Otherwise it fetches the algorithms
 * object, fills in single-plate results, and adds dual-plate results when the algorithms report
 * dual mode. Per-rep measures are limited to one set of rep indices chosen from the RSI series,
 * and each becomes an average, maximum and minimum in a unit that follows the user's unit-system
 * setting. Whole-trial values such as jump count, weight and the force and torque series are taken
 * without that selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraLin.MotionCatalyst.DomainModel;
using KineticCore.DataTypes;
using KineticCore.Models;
using KineticCore.Models.Algorithms;
using KineticCore.Models.Detections;
using MoreLinq;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using TelnoRen.Model.Analysis.Data;
using TelnoRen.Model.Interfaces.Analysis.Data;
using UnitsNet;
using UnitsNet.Units;

namespace TelnoRen.Model.Analysis.Torbetro.KineticCore
{
  /// <summary>
  /// Keeps no instance state: every result is built by static helpers reading from the algorithms
  /// object that the factory returns.
  /// </summary>
  public sealed class KcsResultsProviderRepeatedHops : KcsResultsProvider
  {
    /// <summary>
    /// Count passed to the rep selection in AddSinglePlateResults; changing it changes which reps
    /// every per-rep average, maximum and minimum covers.
    /// </summary>
    private const int NumOfRepsToUse = 5;

    public override SportMode SportMode => SportMode.RepeatedHops;

    /// <summary>
    /// Mutates and returns the same analysisResults instance it was given. timestamps is only
    /// forwarded to the force and torque series extractors, and settingsModel only supplies the
    /// unit system.
    /// </summary>
    public override AnalysisResults ExtractAnalysisResults(AnalysisResults analysisResults, IAnalysisModelFactory analysisModelFactory, List<TimeSpan> timestamps, ISettingsModel settingsModel)
    {
      // The reset comes before the result code is requested, so the code checked below and the
      // algorithms read afterwards both come from the factory's model after this reset.
      analysisModelFactory.ResetRepeatedHopsAnalysisModel();
      var resultCode = analysisModelFactory.GetRepeatedHopsResults();
      // Stored before the Complete check, so a failed analysis still carries its code in the
      // returned results.
      analysisResults.ResultCode = resultCode.ToString();

      if (resultCode != RepeatedHopsAnalysisResultCodes.Complete)
      {
        // On any code other than Complete, the only change this method makes to the results is
        // ResultCode; the warning includes the code for diagnosis.
        Log.Analysis.Warn($"KCS repeated hops analysis failed with code {resultCode}");
        return analysisResults;
      }

      var algorithms = analysisModelFactory.GetRepeatedHopsAlgorithms();
      AddSinglePlateResults(analysisResults, algorithms, timestamps, settingsModel);
      // Dual-plate results are added on top of the single-plate ones, never instead of them.
      if (algorithms.DualMode)
      {
        AddDualPlateResults(analysisResults, algorithms, timestamps);
      }

      return analysisResults;
    }

    /// <summary>
    /// Back and total series are read from DualData, while the front series come from the
    /// algorithms object itself. All four are full time series built with the timestamp list, with
    /// no rep selection.
    /// </summary>
    private static void AddDualPlateResults(AnalysisResults analysisResults, RepeatedHopsAlgorithms algorithms, List<TimeSpan> timestamps)
    {
      analysisResults
      .AddResult(ExtractForcesBack(algorithms.DualData, timestamps))
      .AddResult(ExtractForcesTotal(algorithms.DualData, timestamps))
      .AddResult(ExtractTorqueBack(algorithms.DualData, timestamps))
      .AddResult(ExtractTorqueTotal(algorithms.DualData, timestamps));
    }

    private static void AddSinglePlateResults(AnalysisResults analysisResults, RepeatedHopsAlgorithms algorithms, List<TimeSpan> timestamps, ISettingsModel settingsModel)
    {
      // Read once and passed to every extractor whose output unit depends on the unit system.
      var unitSystemType = settingsModel.General.Units;
      // The selection is ranked on the RSI series, made once, and shared by all per-rep
      // extractors, so every per-rep statistic describes the same reps.
      var repsToUse = GetXBestPerformingReps(algorithms.RSI, NumOfRepsToUse, MoreLinq.OrderByDirection.Descending, true);
      // Rep indices are shifted by one for display, so selected indices 0, 2 and 3 are stored as
      // the text "1,3,4".
      analysisResults
        .AddResult(new BaseStatistic(string.Join(",", repsToUse.Select(v => v + 1)), AnalysisResultTypeEnum.BestPerformingReps))
        .AddResults(ExtractAverageForce(algorithms, repsToUse, unitSystemType))
        .AddResults(ExtractConcentricImpulse(algorithms, repsToUse))
        .AddResults(ExtractContactTime(algorithms, repsToUse))
        .AddResults(ExtractEccentricImpulse(algorithms, repsToUse))
        .AddResult(ExtractForcesFront(algorithms, timestamps))
        .AddResults(ExtractJumpHeight(algorithms, repsToUse, unitSystemType))
        .AddResult(ExtractNumberOfJumps(algorithms))
        .AddResults(ExtractPeakForce(algorithms, repsToUse, unitSystemType))
        .AddResults(ExtractRateOfForceDevEcc(algorithms, repsToUse, unitSystemType))
        .AddResults(ExtractRsi(algorithms, repsToUse))
        .AddResults(ExtractRsiMod(algorithms, repsToUse))
        .AddResults(ExtractSwitchImpulse(algorithms, repsToUse))
        .AddResults(ExtractSwitchTime(algorithms, repsToUse))
        .AddResult(ExtractTorqueFront(algorithms, timestamps))
        .AddResult(ExtractWeight(algorithms, unitSystemType));
    }

    /// <summary>
    /// Shared pattern for the per-rep extractors below. WithSelection takes the series values for
    /// the chosen reps and converts them. ToList materialises them so the three statistics read one
    /// list, and results are added in Avg, Max, Min order.
    /// </summary>
    private static IEnumerable<QuantityStatistic> ExtractAverageForce(RepeatedHopsAlgorithms algorithms, IEnumerable<int> repsToUse, UnitSystemType unitSystemType)
    {
      var results = new List<QuantityStatistic>();

      var list = WithSelection(algorithms.FcAvg, repsToUse, res => ToForce(res, unitSystemType)).ToList();
      // Must match the unit system handed to ToForce above, giving pound-force for Imperial and
      // newtons for every other setting.
      var unit = unitSystemType == UnitSystemType.Imperial ? ForceUnit.PoundForce : ForceUnit.Newton;
      results.Add(new QuantityStatistic(list.Average(unit), AnalysisResultTypeEnum.ForcesAverageFzAvg));
      results.Add(new QuantityStatistic(list.Max(unit), AnalysisResultTypeEnum.ForcesAverageFzMax));
      results.Add(new QuantityStatistic(list.Min(unit), AnalysisResultTypeEnum.ForcesAverageFzMin));

      return results;
    }

    private static IEnumerable<QuantityStatistic> ExtractConcentricImpulse(RepeatedHopsAlgorithms algorithms, IEnumerable<int> repsToUse)
    {
      var results = new List<QuantityStatistic>();

      // Impulse is always reported in kilonewton-seconds, whatever the unit-system setting.
      var list = WithSelection(algorithms.ConcentricImpulse, repsToUse, ToImpulse).ToList();
      results.Add(new QuantityStatistic(list.Average(ImpulseUnit.KilonewtonSecond), AnalysisResultTypeEnum.ConcentricImpulseAvg));
      results.Add(new QuantityStatistic(list.Max(ImpulseUnit.KilonewtonSecond), AnalysisResultTypeEnum.ConcentricImpulseMax));
      results.Add(new QuantityStatistic(list.Min(ImpulseUnit.KilonewtonSecond), AnalysisResultTypeEnum.ConcentricImpulseMin));

      return results;
    }

    private static IEnumerable<QuantityStatistic> ExtractContactTime(RepeatedHopsAlgorithms algorithms, IEnumerable<int> repsToUse)
    {
      var results = new List<QuantityStatistic>();

      // Contact time is converted and reported in seconds regardless of the unit system.
      var list = WithSelection(algorithms.ContactTime, repsToUse, res => ToDuration(res, DurationUnit.Second)).ToList();
      results.Add(new QuantityStatistic(list.Average(DurationUnit.Second), AnalysisResultTypeEnum.ContactTimeAvg));
      results.Add(new QuantityStatistic(list.Max(DurationUnit.Second), AnalysisResultTypeEnum.ContactTimeMax));
      results.Add(new QuantityStatistic(list.Min(DurationUnit.Second), AnalysisResultTypeEnum.ContactTimeMin));

      return results;
    }

    private static IEnumerable<QuantityStatistic> ExtractEccentricImpulse(RepeatedHopsAlgorithms algorithms, IEnumerable<int> repsToUse)
    {
      var results = new List<QuantityStatistic>();

      var list = WithSelection(algorithms.EccentricImpulse, repsToUse, ToImpulse).ToList();
      results.Add(new QuantityStatistic(list.Average(ImpulseUnit.KilonewtonSecond), AnalysisResultTypeEnum.EccentricImpulseAvg));
      results.Add(new QuantityStatistic(list.Max(ImpulseUnit.KilonewtonSecond), AnalysisResultTypeEnum.EccentricImpulseMax));
      results.Add(new QuantityStatistic(list.Min(ImpulseUnit.KilonewtonSecond), AnalysisResultTypeEnum.EccentricImpulseMin));

      return results;
    }

    private static IEnumerable<QuantityStatistic> ExtractJumpHeight(RepeatedHopsAlgorithms algorithms, IEnumerable<int> repsToUse, UnitSystemType unitSystemType)
    {
      var results = new List<QuantityStatistic>();

      // JumpHeightbyFlightTime values go through ToLengthFromInch with the unit system. The
      // statistics are then read in inches for Imperial and in centimetres otherwise.
      var list = WithSelection(algorithms.JumpHeightbyFlightTime, repsToUse, inch => ToLengthFromInch(inch, unitSystemType)).ToList();
      LengthUnit unit = unitSystemType == UnitSystemType.Imperial ? LengthUnit.Inch : LengthUnit.Centimeter;
      results.Add(new QuantityStatistic(list.Average(unit), AnalysisResultTypeEnum.JumpHeightAvg));
      results.Add(new QuantityStatistic(list.Max(unit), AnalysisResultTypeEnum.JumpHeightMax));
      results.Add(new QuantityStatistic(list.Min(unit), AnalysisResultTypeEnum.JumpHeightMin));

      return results;
    }

    /// <summary>
    /// Counts jumps over the whole trial via GetNumberOfJumps, not only the selected reps.
    /// </summary>
    private static QuantityStatistic ExtractNumberOfJumps(RepeatedHopsAlgorithms algorithms) =>
      new QuantityStatistic(Scalar.FromAmount(algorithms.GetNumberOfJumps()), AnalysisResultTypeEnum.NumberOfJumps);

    private static IEnumerable<QuantityStatistic> ExtractPeakForce(RepeatedHopsAlgorithms algorithms, IEnumerable<int> repsToUse, UnitSystemType unitSystemType)
    {
      var results = new List<QuantityStatistic>();

      // Same unit rule as ExtractAverageForce, applied to the PeakForce series.
      var list = WithSelection(algorithms.PeakForce, repsToUse, res => ToForce(res, unitSystemType)).ToList();
      var unit = unitSystemType == UnitSystemType.Imperial ? ForceUnit.PoundForce : ForceUnit.Newton;
      results.Add(new QuantityStatistic(list.Average(unit), AnalysisResultTypeEnum.PeakForceFzAvg));
      results.Add(new QuantityStatistic(list.Max(unit), AnalysisResultTypeEnum.PeakForceFzMax));
      results.Add(new QuantityStatistic(list.Min(unit), AnalysisResultTypeEnum.PeakForceFzMin));

      return results;
    }

    private static IEnumerable<QuantityStatistic> ExtractRateOfForceDevEcc(RepeatedHopsAlgorithms algorithms, IEnumerable<int> repsToUse, UnitSystemType unitSystemType)
    {
      var results = new List<QuantityStatistic>();
      // Eccentric RFD uses pound-force per second for Imperial and newtons per second otherwise,
      // with the same unit system passed to the converter.
      var list = WithSelection(algorithms.EccentricRFD, repsToUse, res => ToForceChangeRate(res, unitSystemType)).ToList();
      var unit = unitSystemType == UnitSystemType.Imperial ? ForceChangeRateUnit.PoundForcePerSecond : ForceChangeRateUnit.NewtonPerSecond;
      results.Add(new QuantityStatistic(list.Average(unit), AnalysisResultTypeEnum.EccentricRfdAvg));
      results.Add(new QuantityStatistic(list.Max(unit), AnalysisResultTypeEnum.EccentricRfdMax));
      results.Add(new QuantityStatistic(list.Min(unit), AnalysisResultTypeEnum.EccentricRfdMin));

      return results;
    }

    private static IEnumerable<QuantityStatistic> ExtractRsi(RepeatedHopsAlgorithms algorithms, IEnumerable<int> repsToUse)
    {
      var results = new List<QuantityStatistic>();

      // This is the same series the reps were ranked on, so these statistics describe the reps
      // chosen by this measure.
      var list = WithSelection(algorithms.RSI, repsToUse, ToAmount).ToList();
      results.Add(new QuantityStatistic(list.Average(ScalarUnit.Amount), AnalysisResultTypeEnum.RsiAvg));
      results.Add(new QuantityStatistic(list.Max(ScalarUnit.Amount), AnalysisResultTypeEnum.RsiMax));
      results.Add(new QuantityStatistic(list.Min(ScalarUnit.Amount), AnalysisResultTypeEnum.RsiMin));

      return results;
    }

    /// <summary>
    /// Uses the RSITorbetro series over the reps that were picked by plain RSI, so these reps need
    /// not be the best ones by this measure.
    /// </summary>
    private static IEnumerable<QuantityStatistic> ExtractRsiMod(RepeatedHopsAlgorithms algorithms, IEnumerable<int> repsToUse)
    {
      var results = new List<QuantityStatistic>();

      // Unitless, like plain RSI, so the values are read as a scalar amount.
      var list = WithSelection(algorithms.RSITorbetro, repsToUse, ToAmount).ToList();
      results.Add(new QuantityStatistic(list.Average(ScalarUnit.Amount), AnalysisResultTypeEnum.RsiModAvg));
      results.Add(new QuantityStatistic(list.Max(ScalarUnit.Amount), AnalysisResultTypeEnum.RsiModMax));
      results.Add(new QuantityStatistic(list.Min(ScalarUnit.Amount), AnalysisResultTypeEnum.RsiModMin));

      return results;
    }

    private static IEnumerable<QuantityStatistic> ExtractSwitchImpulse(RepeatedHopsAlgorithms algorithms, IEnumerable<int> repsToUse)
    {
      var results = new List<QuantityStatistic>();

      // Reported in kilonewton-seconds like the other impulse measures, independent of the unit
      // setting.
      var list = WithSelection(algorithms.SwitchImpulse, repsToUse, ToImpulse).ToList();
      results.Add(new QuantityStatistic(list.Average(ImpulseUnit.KilonewtonSecond), AnalysisResultTypeEnum.SwitchImpulseAvg));
      results.Add(new QuantityStatistic(list.Max(ImpulseUnit.KilonewtonSecond), AnalysisResultTypeEnum.SwitchImpulseMax));
      results.Add(new QuantityStatistic(list.Min(ImpulseUnit.KilonewtonSecond), AnalysisResultTypeEnum.SwitchImpulseMin));

      return results;
    }

    private static IEnumerable<QuantityStatistic> ExtractSwitchTime(RepeatedHopsAlgorithms algorithms, IEnumerable<int> repsToUse)
    {
      var results = new List<QuantityStatistic>();

      // Switch time follows the same seconds-only rule as contact time.
      var list = WithSelection(algorithms.SwitchTime, repsToUse, res => ToDuration(res, DurationUnit.Second)).ToList();
      results.Add(new QuantityStatistic(list.Average(DurationUnit.Second), AnalysisResultTypeEnum.SwitchTimeAvg));
      results.Add(new QuantityStatistic(list.Max(DurationUnit.Second), AnalysisResultTypeEnum.SwitchTimeMax));
      results.Add(new QuantityStatistic(list.Min(DurationUnit.Second), AnalysisResultTypeEnum.SwitchTimeMin));

      return results;
    }

    /// <summary>
    /// Weight comes from GetWeight over the whole trial and is converted by FromGravitationalForce
    /// using the unit system, not limited to the selected reps.
    /// </summary>
    private static QuantityStatistic ExtractWeight(RepeatedHopsAlgorithms algorithms, UnitSystemType unitSystemType) =>
      algorithms.GetWeight().FromGravitationalForce(AnalysisResultTypeEnum.Weight, unitSystemType);
  }
}
