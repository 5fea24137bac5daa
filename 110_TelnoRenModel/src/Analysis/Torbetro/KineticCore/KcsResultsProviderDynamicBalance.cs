/*
 * Turns a dynamic balance analysis into statistics on an AnalysisResults object, with the same
 * flow as the counter movement jump provider. It resets the dynamic balance model, reads its
 * result code and stores the code as text. Only when the code is None does it fetch the
 * DynamicBalanceAlgorithms. It then adds single-plate centre-of-pressure, sway, force and torque
 * results, followed by dual-plate results when DualMode is set. Scalar measures go through
 * extension helpers that apply the configured unit system, and the series share the timestamps
 * list passed in.
 */
using MelraLin.MotionCatalyst.DomainModel;
using KineticCore.DataTypes;
using KineticCore.Math;
using KineticCore.Models;
using KineticCore.Models.Algorithms;
using KineticCore.Models.Detections;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using TelnoRen.Model.Analysis.Data;
using System;
using System.Collections.Generic;

namespace TelnoRen.Model.Analysis.Torbetro.KineticCore
{
    /// <summary>
    /// Dynamic balance variant of KcsResultsProvider, selected by SportMode; it declares no fields.
    /// </summary>
    public sealed class KcsResultsProviderDynamicBalance : KcsResultsProvider
    {
        public override SportMode SportMode => SportMode.DynamicBalance;

        public override AnalysisResults ExtractAnalysisResults(AnalysisResults analysisResults, IAnalysisModelFactory analysisModelFactory, List<TimeSpan> timestamps, ISettingsModel settingsModel)
        {
            // The reset comes before the code and the algorithms are read from the factory.
            analysisModelFactory.ResetDynamicBalanceAnalysisModel();
            var resultCode = analysisModelFactory.GetDynamicBalanceAnalysisResults();

            analysisResults.ResultCode = resultCode.ToString();
            // Any code other than None skips every statistic, and the results are returned with
            // only ResultCode set here.
            if (resultCode == DynamicBalanceAnalysisResultCodes.None)
            {
                var algorithms = analysisModelFactory.GetDynamicBalanceAlgorithms();
                AddSinglePlateResults(analysisResults, algorithms, timestamps, settingsModel);

                if (algorithms.DualMode)
                {
                    AddDualPlateResults(analysisResults, algorithms, timestamps);
                }
            }
            else
            {
                Log.Analysis.Warn($"KCS dynamic balance analysis failed with code {resultCode}");
            }

            return analysisResults;
        }

        /// <summary>
        /// Only ExtractCopBack gets the TorqueDualCalculations cast, which throws if Torque is
        /// another type in dual mode. ExtractCopTotal takes Torque as declared, unlike the jump
        /// provider, which passes the cast value to both.
        /// </summary>
        private static void AddDualPlateResults(AnalysisResults analysisResults, DynamicBalanceAlgorithms algorithms, List<TimeSpan> timestamps)
        {
            analysisResults
                .AddResult(ExtractCopBack((TorqueDualCalculations)algorithms.Torque, timestamps))
                .AddResult(ExtractCopTotal(algorithms.Torque, timestamps))
                .AddResult(ExtractForcesBack(algorithms.DualData, timestamps))
                .AddResult(ExtractForcesTotal(algorithms.DualData, timestamps))
                .AddResult(ExtractTorqueBack(algorithms.DualData, timestamps))
                .AddResult(ExtractTorqueTotal(algorithms.DualData, timestamps));
        }

        private static void AddSinglePlateResults(AnalysisResults analysisResults, DynamicBalanceAlgorithms algorithms, List<TimeSpan> timestamps, ISettingsModel settingsModel)
        {
            // The unit system applies to area, excursion and sway velocity; the series results
            // ignore it.
            var unitSystemType = settingsModel.General.Units;

            // The two ExtractTime calls turn the start and end indexes of the balance movement
            // into times from the timestamps list.
            analysisResults
                .AddResult(ExtractCopArea(algorithms, unitSystemType))
                .AddResult(ExtractCopFront(algorithms.Torque, timestamps))
                .AddResult(ExtractCopXExcursionMax(algorithms, unitSystemType))
                .AddResult(ExtractCopYExcursionMax(algorithms, unitSystemType))
                .AddResult(ExtractForcesFront(algorithms, timestamps))
                .AddResult(ExtractSwayVelocityAvg(algorithms, unitSystemType))
                .AddResult(ExtractSwayVelocityMax(algorithms, unitSystemType))
                .AddResult(ExtractTorqueFront(algorithms, timestamps))
                .AddResult(ExtractTime(timestamps, algorithms.Indexes.StartDynamicBalance, Interfaces.Analysis.Data.AnalysisResultTypeEnum.StartOfMovementTime))
                .AddResult(ExtractTime(timestamps, algorithms.Indexes.EndDynamicBalance, Interfaces.Analysis.Data.AnalysisResultTypeEnum.EndOfMovementTime));
        }

        /// <summary>
        /// The CoP area is produced in square centimeters. FromAreaSquareCentimeters takes it
        /// together with the unit system, so the output unit follows the settings.
        /// </summary>
        private static QuantityStatistic ExtractCopArea(DynamicBalanceAlgorithms algorithms, UnitSystemType unitSystemType)
            => algorithms.GetCOPArea().FromAreaSquareCentimeters(Interfaces.Analysis.Data.AnalysisResultTypeEnum.CopArea, unitSystemType);

        /// <summary>
        /// Both excursion maxima are produced in centimeters and converted by the same helper, one
        /// for each axis.
        /// </summary>
        private static QuantityStatistic ExtractCopXExcursionMax(DynamicBalanceAlgorithms algorithms, UnitSystemType unitSystemType)
            => algorithms.GetMaxCOPXExcursion().FromLengthCentimeters(Interfaces.Analysis.Data.AnalysisResultTypeEnum.CopXExcursionMax, unitSystemType);

        private static QuantityStatistic ExtractCopYExcursionMax(DynamicBalanceAlgorithms algorithms, UnitSystemType unitSystemType)
            => algorithms.GetMaxCOPYExcursion().FromLengthCentimeters(Interfaces.Analysis.Data.AnalysisResultTypeEnum.CopYExcursionMax, unitSystemType);

        /// <summary>
        /// Average and peak sway velocity are both produced in centimeters per second and converted
        /// according to the unit system.
        /// </summary>
        private static QuantityStatistic ExtractSwayVelocityAvg(DynamicBalanceAlgorithms algorithms, UnitSystemType unitSystemType)
            => algorithms.GetAverageSwayVelocity().FromSpeedCentimetersPerSecond(Interfaces.Analysis.Data.AnalysisResultTypeEnum.SwayVelocityAvg, unitSystemType);

        private static QuantityStatistic ExtractSwayVelocityMax(DynamicBalanceAlgorithms algorithms, UnitSystemType unitSystemType)
            => algorithms.GetPeakSwayVelocity().FromSpeedCentimetersPerSecond(Interfaces.Analysis.Data.AnalysisResultTypeEnum.SwayVelocityMax, unitSystemType);
    }
}
