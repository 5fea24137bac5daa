/*
 * Collects the results of an isometric pull analysis into an AnalysisResults collection.
 * ExtractAnalysisResults resets the IMTP model on the factory, records its result code, and stops
 * there unless the code is SUCCESS. On success it fetches the ImtpAlgorithms object and adds the
 * single-plate values, then the dual-plate values when DualMode is set. Each value becomes a
 * QuantityStatistic tagged with an AnalysisResultTypeEnum member, and force-like values are
 * converted with the user's unit system. The caller's collection is filled in place and then
 * returned.
 */
using System;
using System.Collections.Generic;
using MelraLin.MotionCatalyst.DomainModel;
using KineticCore.DataTypes;
using KineticCore.Models;
using KineticCore.Models.Algorithms;
using KineticCore.Models.Detections;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using TelnoRen.Model.Analysis.Data;
using TelnoRen.Model.Interfaces.Analysis.Data;
using UnitsNet;

namespace TelnoRen.Model.Analysis.Torbetro.KineticCore
{
    /// <summary>
    /// Provider for the isometric sport mode; every value it produces comes from the factory's IMTP
    /// model, and the class keeps no state between calls.
    /// </summary>
    public sealed class KcsResultsProviderImtp : KcsResultsProvider
    {
        /// <summary>
        /// Tells callers which sport mode this provider serves, so it is chosen over the other
        /// KcsResultsProvider subclasses for isometric recordings.
        /// </summary>
        public override global::KineticCore.DataTypes.SportMode SportMode => SportMode.ISOMETRIC;

        /// <summary>
        /// Returns the same analysisResults instance it received, so the caller's collection is
        /// modified whether the analysis succeeds or fails.
        /// </summary>
        public override AnalysisResults ExtractAnalysisResults(AnalysisResults analysisResults,
            IAnalysisModelFactory analysisModelFactory,
            List<TimeSpan> timestamps,
            ISettingsModel settingsModel)
        {
            // The reset runs on every call before anything is read from the factory, so both the
            // result code and the algorithms below are read after it.
            analysisModelFactory.ResetImtpAnalysisModel();
            var analysisResult = analysisModelFactory.GetImtpAnalysisResults();
            // The code's text is stored before the success check, so a failed analysis still
            // carries its reason.
            analysisResults.ResultCode = analysisResult.ToString();
            // Any code other than SUCCESS logs a warning and returns with only ResultCode set; no
            // algorithm values are read, so a failed analysis never yields partial measurements.
            if (analysisResult != ImtpAnalysisResultCodes.SUCCESS)
            {
                Log.Analysis.Warn($"KCS IMTP analysis failed with code {analysisResult}");
                return analysisResults;
            }

            // Fetched only after a successful result code, so the extractors below never run on a
            // failed model.
            var algorithms = analysisModelFactory.GetImtpAlgorithms();
            // Single-plate results are always added on success; dual-plate results are added on
            // top of them, never instead of them.
            AddSinglePlateResults(analysisResults, algorithms, timestamps, settingsModel);
            if (algorithms.DualMode)
                AddDualPlateResults(analysisResults, algorithms, timestamps);

            return analysisResults;
        }

        private static void AddDualPlateResults(AnalysisResults analysisResults,
            ImtpAlgorithms algorithms,
            List<TimeSpan> timestamps)
        {
            // AddResult returns the collection, which is why the calls chain. All four values are
            // read from DualData rather than from the single-plate algorithm object.
            analysisResults
                .AddResult(ExtractForcesBack(algorithms.DualData, timestamps))
                .AddResult(ExtractForcesTotal(algorithms.DualData, timestamps))
                .AddResult(ExtractTorqueBack(algorithms.DualData, timestamps))
                .AddResult(ExtractTorqueTotal(algorithms.DualData, timestamps))
            ;
        }

        /// <summary>
        /// Adds single-plate values in the order written, so results appear in the collection in
        /// this sequence.
        /// </summary>
        private static void AddSinglePlateResults(AnalysisResults analysisResults,
            ImtpAlgorithms algorithms,
            List<TimeSpan> timestamps,
            ISettingsModel settingsModel)
        {
            // The unit setting is read once and passed only to extractors for force, rate of force
            // and weight; durations, hold variability and impulse are built without it.
            var unitSystemType = settingsModel.General.Units;
            // The five ExtractTime entries map detected sample indexes, such as StartOfHold and
            // PeakVerticalForce, to times through the timestamps list, so that list must line up
            // with the samples the indexes refer to.
            analysisResults
                .AddResult(ExtractForcesFront(algorithms, timestamps))
                .AddResult(ExtractForce30(algorithms, unitSystemType))
                .AddResult(ExtractForce50(algorithms, unitSystemType))
                .AddResult(ExtractForce90(algorithms, unitSystemType))
                .AddResult(ExtractForce100(algorithms, unitSystemType))
                .AddResult(ExtractForce150(algorithms, unitSystemType))
                .AddResult(ExtractForce200(algorithms, unitSystemType))
                .AddResult(ExtractForce250(algorithms, unitSystemType))
                .AddResult(ExtractHoldVariability(algorithms))
                .AddResult(ExtractLengthOfPull(algorithms))
                .AddResult(ExtractPeakForceFz(algorithms, unitSystemType))
                .AddResult(ExtractRfd30(algorithms, unitSystemType))
                .AddResult(ExtractRfd50(algorithms, unitSystemType))
                .AddResult(ExtractRfd90(algorithms, unitSystemType))
                .AddResult(ExtractRfd100(algorithms, unitSystemType))
                .AddResult(ExtractRfd150(algorithms, unitSystemType))
                .AddResult(ExtractRfd200(algorithms, unitSystemType))
                .AddResult(ExtractRfd250(algorithms, unitSystemType))
                .AddResult(ExtractRfdTotal(algorithms, unitSystemType))
                .AddResult(ExtractThighPullImpulse(algorithms))
                .AddResult(ExtractTimeToPeakForceFz(algorithms))
                .AddResult(ExtractTorqueFront(algorithms, timestamps))
                .AddResult(ExtractWeight(algorithms, unitSystemType))
                .AddResult(ExtractTime(timestamps, algorithms.Indexes.StartOfMovement, AnalysisResultTypeEnum.StartOfMovementTime))
                .AddResult(ExtractTime(timestamps, algorithms.Indexes.EndOfMovement, AnalysisResultTypeEnum.EndOfMovementTime))
                .AddResult(ExtractTime(timestamps, algorithms.Indexes.StartOfHold, AnalysisResultTypeEnum.StartOfHoldTime))
                .AddResult(ExtractTime(timestamps, algorithms.Indexes.EndOfHold, AnalysisResultTypeEnum.EndOfHoldTime))
                .AddResult(ExtractTime(timestamps, algorithms.Indexes.PeakVerticalForce, AnalysisResultTypeEnum.PeakForceTime))
            ;
        }

        /// <summary>
        /// The raw number from the algorithm goes to FromForceNewtons together with its result type
        /// and the unit system; the six other ForceAt extractors below follow the same pattern,
        /// each with its own getter and enum member.
        /// </summary>
        private static QuantityStatistic ExtractForce100(ImtpAlgorithms algorithms,
            UnitSystemType unitSystemType)
            => algorithms.GetForce100().FromForceNewtons(AnalysisResultTypeEnum.ForceAt100, unitSystemType);

        private static QuantityStatistic ExtractForce150(ImtpAlgorithms algorithms,
            UnitSystemType unitSystemType)
            => algorithms.GetForce150().FromForceNewtons(AnalysisResultTypeEnum.ForceAt150, unitSystemType);

        private static QuantityStatistic ExtractForce200(ImtpAlgorithms algorithms,
            UnitSystemType unitSystemType)
            => algorithms.GetForce200().FromForceNewtons(AnalysisResultTypeEnum.ForceAt200, unitSystemType);

        private static QuantityStatistic ExtractForce250(ImtpAlgorithms algorithms,
            UnitSystemType unitSystemType)
            => algorithms.GetForce250().FromForceNewtons(AnalysisResultTypeEnum.ForceAt250, unitSystemType);

        private static QuantityStatistic ExtractForce30(ImtpAlgorithms algorithms,
            UnitSystemType unitSystemType)
            => algorithms.GetForce30().FromForceNewtons(AnalysisResultTypeEnum.ForceAt30, unitSystemType);

        private static QuantityStatistic ExtractForce50(ImtpAlgorithms algorithms,
            UnitSystemType unitSystemType)
            => algorithms.GetForce50().FromForceNewtons(AnalysisResultTypeEnum.ForceAt50, unitSystemType);

        private static QuantityStatistic ExtractForce90(ImtpAlgorithms algorithms,
            UnitSystemType unitSystemType)
            => algorithms.GetForce90().FromForceNewtons(AnalysisResultTypeEnum.ForceAt90, unitSystemType);

        /// <summary>
        /// Hold variability is wrapped as a plain amount, so it carries no unit and ignores the
        /// unit setting.
        /// </summary>
        private static QuantityStatistic ExtractHoldVariability(ImtpAlgorithms algorithms)
            => algorithms.GetHoldVariability().FromAmount(AnalysisResultTypeEnum.HoldVariability);

        /// <summary>
        /// The getter's number is taken as seconds and wrapped directly in a Duration; for example,
        /// a value of 2.5 becomes a 2.5 second LengthOfPull result whatever the unit setting.
        /// </summary>
        private static QuantityStatistic ExtractLengthOfPull(ImtpAlgorithms algorithms)
            => new QuantityStatistic(Duration.FromSeconds(algorithms.GetLengthOfPull()), AnalysisResultTypeEnum.LengthOfPull);

        /// <summary>
        /// Peak vertical force takes the same newton conversion path as the ForceAt values.
        /// </summary>
        private static QuantityStatistic ExtractPeakForceFz(ImtpAlgorithms algorithms,
            UnitSystemType unitSystemType)
            => algorithms.GetPeakFzForce().FromForceNewtons(AnalysisResultTypeEnum.PeakForceFz, unitSystemType);

        /// <summary>
        /// Each RFD band value is converted by FromForceRateNewtonsPerSecond with the unit system;
        /// the other bands and RfdTotal differ only in the getter they call and the enum member
        /// they set.
        /// </summary>
        private static QuantityStatistic ExtractRfd100(ImtpAlgorithms algorithms,
            UnitSystemType unitSystemType)
            => algorithms.GetRFDBand100().FromForceRateNewtonsPerSecond(AnalysisResultTypeEnum.RfdAt100, unitSystemType);

        private static QuantityStatistic ExtractRfd150(ImtpAlgorithms algorithms,
            UnitSystemType unitSystemType)
            => algorithms.GetRFDBand150().FromForceRateNewtonsPerSecond(AnalysisResultTypeEnum.RfdAt150, unitSystemType);

        private static QuantityStatistic ExtractRfd200(ImtpAlgorithms algorithms,
            UnitSystemType unitSystemType)
            => algorithms.GetRFDBand200().FromForceRateNewtonsPerSecond(AnalysisResultTypeEnum.RfdAt200, unitSystemType);

        private static QuantityStatistic ExtractRfd250(ImtpAlgorithms algorithms,
            UnitSystemType unitSystemType)
            => algorithms.GetRFDBand250().FromForceRateNewtonsPerSecond(AnalysisResultTypeEnum.RfdAt250, unitSystemType);

        private static QuantityStatistic ExtractRfd30(ImtpAlgorithms algorithms,
            UnitSystemType unitSystemType)
            => algorithms.GetRFDBand30().FromForceRateNewtonsPerSecond(AnalysisResultTypeEnum.RfdAt30, unitSystemType);

        private static QuantityStatistic ExtractRfd50(ImtpAlgorithms algorithms,
            UnitSystemType unitSystemType)
            => algorithms.GetRFDBand50().FromForceRateNewtonsPerSecond(AnalysisResultTypeEnum.RfdAt50, unitSystemType);

        private static QuantityStatistic ExtractRfd90(ImtpAlgorithms algorithms,
            UnitSystemType unitSystemType)
            => algorithms.GetRFDBand90().FromForceRateNewtonsPerSecond(AnalysisResultTypeEnum.RfdAt90, unitSystemType);

        private static QuantityStatistic ExtractRfdTotal(ImtpAlgorithms algorithms,
            UnitSystemType unitSystemType)
            => algorithms.GetTotalRFD().FromForceRateNewtonsPerSecond(AnalysisResultTypeEnum.RfdTotal, unitSystemType);

        /// <summary>
        /// Impulse goes through FromImpulseNewtonSeconds with no unit system argument, so it is not
        /// converted by the user's setting.
        /// </summary>
        private static QuantityStatistic ExtractThighPullImpulse(ImtpAlgorithms algorithms)
            => algorithms.GetThighPullImpulse().FromImpulseNewtonSeconds(AnalysisResultTypeEnum.ThighPullImpulse);

        /// <summary>
        /// As with length of pull, the getter's number is read as seconds and wrapped in a
        /// Duration.
        /// </summary>
        private static QuantityStatistic ExtractTimeToPeakForceFz(ImtpAlgorithms algorithms)
            => new QuantityStatistic(Duration.FromSeconds(algorithms.GetTimeToPeakForce()), AnalysisResultTypeEnum.TimeToPeakForceFz);

        /// <summary>
        /// Weight is converted by FromGravitationalForce, which, unlike the force extractors, takes
        /// its value through a gravitational conversion and still receives the unit system.
        /// </summary>
        private static QuantityStatistic ExtractWeight(ImtpAlgorithms algorithms,
            UnitSystemType unitSystemType)
            => algorithms.GetWeight().FromGravitationalForce(AnalysisResultTypeEnum.Weight, unitSystemType);
    }
}
