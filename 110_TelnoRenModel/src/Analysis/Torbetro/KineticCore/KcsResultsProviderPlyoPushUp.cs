/*
 * Converts the result of a plyometric push-up analysis into statistics added to an AnalysisResults
 * object. ExtractAnalysisResults resets the factory's plyo push-up model, reads its result code
 * and stops after recording that code unless it is Success. On success it adds the single-plate
 * statistics first, then the back and total force and torque series only when the algorithms
 * report DualMode. Reps are ranked by RSI, and every per-rep average, max and min is computed over
 * the reps chosen by that ranking. Weight, peak force and RFD follow the unit system in the
 * settings; time, RSI and impulse use fixed units.
 */
using System.Collections.Generic;
using System.Linq;
using KineticCore.Models;
using KineticCore.Models.Algorithms;
using KineticCore.DataTypes;
using TelnoRen.Model.Analysis.Data;
using TelnoRen.Model.Interfaces.Analysis.Data;
using UnitsNet;
using UnitsNet.Units;
using MelraLin.MotionCatalyst.DomainModel;
using KineticCore.Models.Detections;
using System;
using MoreLinq;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;

namespace TelnoRen.Model.Analysis.Torbetro.KineticCore
{
    public sealed class KcsResultsProviderPlyoPushUp : KcsResultsProvider
    {
        /// <summary>
        /// Count passed to GetXBestPerformingReps when ranking reps by RSI. Changing it changes the
        /// BestPerformingReps entry and every Avg/Max/Min statistic below, because they all read
        /// only the chosen reps.
        /// </summary>
        private const int NumOfPlyoPushUpsToUse = 5;

        public override SportMode SportMode => SportMode.PlyoPushUp;

        public override AnalysisResults ExtractAnalysisResults(
            AnalysisResults analysisResults,
            IAnalysisModelFactory analysisModelFactory,
            List<TimeSpan> timestamps, 
            ISettingsModel settingsModel)
        {
            // The model is reset before its result code is read, and the two calls run in this
            // order.
            analysisModelFactory.ResetPlyoPushUpsAnalysisModel();
            var results = analysisModelFactory.GetPlyoPushUpsAnalysisResults();
            
            // The code is stored as its enum name even on failure, so a failed run still tells the
            // caller why no metrics follow.
            analysisResults.ResultCode = results.ToString();
            if (results != PlyoPushUpsAnalysisResultCodes.Success)
            {
                Log.Analysis.Warn($"KCS plyo-push ups analysis failed with code {results}");
                // On failure the results carry only ResultCode; no force, torque or per-rep
                // entries are added.
                return analysisResults;
            }

            var algorithms = analysisModelFactory.GetPlyoPushUpsAlgorithms();
            AddSinglePlateResults(analysisResults, algorithms, timestamps, settingsModel);

            // Dual-plate entries are appended after all single-plate entries and only when
            // DualMode is set.
            if (algorithms.DualMode)
            {
                AddDualPlateResults(analysisResults, algorithms, timestamps);
            }
                        
            return analysisResults;

        }
        
        /// <summary>
        /// Back and total series are taken from DualData, while the front series in
        /// AddSinglePlateResults come from the algorithms object itself.
        /// </summary>
        private static void AddDualPlateResults(
            AnalysisResults analysisResults,
            PlyoPushUpsAlgorithms algorithms,
            List<TimeSpan> timestamps)
        {
            analysisResults
                .AddResult(KcsResultsProvider.ExtractForcesBack(algorithms.DualData, timestamps))
                .AddResult(KcsResultsProvider.ExtractForcesTotal(algorithms.DualData, timestamps))
                .AddResult(KcsResultsProvider.ExtractTorqueBack(algorithms.DualData, timestamps))
                .AddResult(KcsResultsProvider.ExtractTorqueTotal(algorithms.DualData, timestamps));
        }
        
        private static void AddSinglePlateResults(
            AnalysisResults analysisResults,
            PlyoPushUpsAlgorithms algorithms,
            List<TimeSpan> timestamps,
            ISettingsModel settingsModel)
        {
            // Reps are ranked by RSI, highest first, and the returned values are zero-based rep
            // indices.
            var repsToUse = GetXBestPerformingReps(algorithms.RSI, NumOfPlyoPushUpsToUse, OrderByDirection.Descending, false);

            // Indices are shifted to one-based numbers for display, e.g. chosen indices 0, 3 and 4
            // become the string "1,4,5".
            analysisResults.AddResult(
                new BaseStatistic(string.Join(",", repsToUse.Select(v => v + 1)),
                    AnalysisResultTypeEnum.BestPerformingReps));

            // The unit system is read once and passed to weight, peak force and RFD only. Flight
            // and contact time stay in milliseconds, RSI is unitless and impulse is always in
            // pound-force seconds.
            var unitSystemType = settingsModel.General.Units;

            // AddResult and AddResults are chained on the same AnalysisResults, so entries are
            // added in the order written here.
            analysisResults
                .AddResult(KcsResultsProvider.ExtractForcesFront(algorithms, timestamps))
                .AddResult(ExtractNumberOfPushUps(algorithms))
                .AddResult(KcsResultsProvider.ExtractTorqueFront(algorithms, timestamps))
                .AddResult(ExtractWeight(algorithms, unitSystemType))
                .AddResults(ExtractFlightTime(algorithms, repsToUse))
                .AddResults(ExtractContactTime(algorithms, repsToUse))
                .AddResults(ExtractRsi(algorithms, repsToUse))
                .AddResults(ExtractImpulses(algorithms, repsToUse))
                .AddResults(ExtractPeakForces(algorithms, repsToUse, unitSystemType))
                .AddResults(ExtractRfds(algorithms, repsToUse, unitSystemType));
        }

        /// <summary>
        /// The push-up count does not take repsToUse, so it does not depend on the RSI selection.
        /// </summary>
        private static QuantityStatistic ExtractNumberOfPushUps(PlyoPushUpsAlgorithms algorithms)
        {
            return algorithms.GetNumPushUpsResults
                .FromAmount(AnalysisResultTypeEnum.NumberOfPushUps);
        }

        /// <summary>
        /// The weight value is converted as a gravitational force in the unit system chosen in the
        /// settings.
        /// </summary>
        private static QuantityStatistic ExtractWeight(PlyoPushUpsAlgorithms algorithms, UnitSystemType unitSystemType)
        {
            return algorithms.GetWeight()
                .FromGravitationalForce(AnalysisResultTypeEnum.Weight, unitSystemType);
        }

        private static IEnumerable<QuantityStatistic> ExtractFlightTime(
            PlyoPushUpsAlgorithms algorithms, 
            IEnumerable<int> repsToUse)
        {
            // The selected durations are materialized once, so Average, Max and Min all read the
            // same list instead of running the selection three times.
            var flightTimeZ = WithSelection(algorithms.FlightTime, repsToUse,
                res => ToDuration(res, DurationUnit.Millisecond)).ToList();

            // Average, max and min are taken over the selected reps only, e.g. flight times of
            // 300, 350 and 400 ms give 350, 400 and 300 ms.
            var flightTime = new List<QuantityStatistic>
            {
                new(UnitMath.Average(flightTimeZ, DurationUnit.Millisecond),
                    AnalysisResultTypeEnum.FlightTimeAvg),
                new(UnitMath.Max(flightTimeZ, DurationUnit.Millisecond),
                    AnalysisResultTypeEnum.FlightTimeMax),
                new(UnitMath.Min(flightTimeZ, DurationUnit.Millisecond),
                    AnalysisResultTypeEnum.FlightTimeMin)
            };
            return flightTime;
        }
        
        private static IEnumerable<QuantityStatistic> ExtractContactTime(
            PlyoPushUpsAlgorithms algorithms, 
            IEnumerable<int> repsToUse)
        {
            // Contact time uses the same selection and millisecond unit as flight time, so the two
            // sets of statistics cover the same reps.
            var contactTime = WithSelection(algorithms.ContactTime, repsToUse,
                res => ToDuration(res, DurationUnit.Millisecond)).ToList();

            var contactTimes = new List<QuantityStatistic>
            {
                new(UnitMath.Average(contactTime, DurationUnit.Millisecond), AnalysisResultTypeEnum.ContactTimeAvg),
                new(UnitMath.Max(contactTime, DurationUnit.Millisecond), AnalysisResultTypeEnum.ContactTimeMax),
                new(UnitMath.Min(contactTime, DurationUnit.Millisecond), AnalysisResultTypeEnum.ContactTimeMin)
            };
            return contactTimes;
        }

        private static IEnumerable<QuantityStatistic> ExtractRsi(
            PlyoPushUpsAlgorithms algorithms, 
            IEnumerable<int> repsToUse)
        {
            // RSI values are wrapped as unitless Amount scalars, so no unit conversion applies to
            // them.
            var rsi = WithSelection(algorithms.RSI, repsToUse, ToAmount).ToList();

            var rsis = new List<QuantityStatistic>
            {
                new(UnitMath.Average(rsi, ScalarUnit.Amount), AnalysisResultTypeEnum.RsiAvg),
                new(UnitMath.Max(rsi, ScalarUnit.Amount), AnalysisResultTypeEnum.RsiMax),
                new(UnitMath.Min(rsi, ScalarUnit.Amount), AnalysisResultTypeEnum.RsiMin),
            };
            return rsis;
        }
        
        private static IEnumerable<QuantityStatistic> ExtractImpulses(
            PlyoPushUpsAlgorithms algorithms, 
            IEnumerable<int> repsToUse)
        {
            // Impulse statistics are expressed in pound-force seconds whatever unit system the
            // settings name.
            var impulse = WithSelection(algorithms.Impulse, repsToUse, ToImpulse).ToList();

            var impulses = new List<QuantityStatistic>
            {
                new(UnitMath.Average(impulse, ImpulseUnit.PoundForceSecond),
                    AnalysisResultTypeEnum.ImpulseAvg),
                new(UnitMath.Max(impulse, ImpulseUnit.PoundForceSecond),
                    AnalysisResultTypeEnum.ImpulseMax),
                new(UnitMath.Min(impulse, ImpulseUnit.PoundForceSecond),
                    AnalysisResultTypeEnum.ImpulseMin),
            };
            return impulses;
        }

        private static IEnumerable<QuantityStatistic> ExtractPeakForces(
            PlyoPushUpsAlgorithms algorithms, 
            IEnumerable<int> repsToUse,
            UnitSystemType unitSystemType)
        {
            var forces = WithSelection(algorithms.PeakForce, repsToUse,
                res => ToForce(res, unitSystemType)).ToList();

            // Imperial selects pound-force; any other unit system falls back to newtons for the
            // three statistics.
            var forceUnit = unitSystemType == UnitSystemType.Imperial
                ? ForceUnit.PoundForce
                : ForceUnit.Newton;

            var peakForces = new List<QuantityStatistic>
            {
                new(UnitMath.Average(forces, forceUnit),
                    AnalysisResultTypeEnum.PeakForceAvg),
                new(UnitMath.Max(forces, forceUnit),
                    AnalysisResultTypeEnum.PeakForceMax),
                new(UnitMath.Min(forces, forceUnit),
                    AnalysisResultTypeEnum.PeakForceMin),
            };
            return peakForces;
        }
        
        private static IEnumerable<QuantityStatistic> ExtractRfds(
            PlyoPushUpsAlgorithms algorithms, 
            IEnumerable<int> repsToUse,
            UnitSystemType unitSystemType)
        {
            var rfds = WithSelection(algorithms.RFD, repsToUse,
                res => ToForceChangeRate(res, unitSystemType)).ToList();

            // Imperial selects pound-force per second; any other unit system uses newtons per
            // second, chosen the same way as the unit for peak force.
            var forceRateUnit = unitSystemType == UnitSystemType.Imperial
                ? ForceChangeRateUnit.PoundForcePerSecond
                : ForceChangeRateUnit.NewtonPerSecond;

            var forceRates = new List<QuantityStatistic>
            {
                new(UnitMath.Average(rfds, forceRateUnit),
                    AnalysisResultTypeEnum.RfdAvg),
                new(UnitMath.Max(rfds, forceRateUnit),
                    AnalysisResultTypeEnum.RfdMax),
                new(UnitMath.Min(rfds, forceRateUnit),
                    AnalysisResultTypeEnum.RfdMin),
            };
            return forceRates;
        }
    }
}
