/*
 * Turns a static balance analysis from the analysis model factory into AnalysisResults entries. It
 * uses the same steps as the squat jump provider: reset, result-code check and early return on
 * failure. On success it adds front plate sway, center-of-pressure, force and torque metrics, plus
 * the start and end of the balance window. When DualMode is set it also adds back and total
 * forces, back and total torque, and total COP. The sway and COP scalars are passed with the
 * user's unit setting, so the stored quantity follows that choice.
 */
using KineticCore.Models;
using KineticCore.Models.Algorithms;
using KineticCore.Models.Detections;
using KineticCore.Math;
using UnitsNet;
using KineticCore.Models.Results;
using MotionCatalyst.Logging;
using TelnoRen.Model.Analysis.Data;
using UnitsNet.Units;
using MotionCatalyst.Settings;
using KineticCore;
using TelnoRen.Model.Interfaces.Analysis.Data;
using TelnoRen.Utilities;
using KineticCore.DataTypes;
using MelraLin.MotionCatalyst.DomainModel;

namespace TelnoRen.Model.Analysis.Torbetro.KineticCore
{
    public sealed class KcsResultsProviderStaticBalance : KcsResultsProvider
    {
        public override SportMode SportMode
        {
            get => SportMode.StaticBalance;
        }

        public override AnalysisResults ExtractAnalysisResults(AnalysisResults analysisResults, IAnalysisModelFactory analysisModelFactory, List<TimeSpan> timestamps, ISettingsModel settingsModel)
        {
            // The reset comes before the result code is read. Any code other than
            // AnalysisSuccessful is logged, and the results come back carrying only that code.
            analysisModelFactory.ResetStaticBalanceAnalysisModel();

            var resultCode = analysisModelFactory.GetStaticBalanceAnalysisResults();

            analysisResults.ResultCode = resultCode.ToString();

            if (resultCode != StaticBalanceAnalysisResultCodes.AnalysisSuccessful)
            {
                Log.Analysis.Warn($"KCS static balance analysis failed with code {resultCode}");
                return analysisResults;
            }

            var staticBalanceAlgorithms = analysisModelFactory.GetStaticBalanceAlgorithms();

            // Single plate results...
            AddSinglePlateResults(analysisResults, staticBalanceAlgorithms, timestamps, settingsModel);

            // Dual plate metrics are added only after the single plate ones, and only when
            // DualMode is true.
            if (staticBalanceAlgorithms.DualMode == false)
            {
                return analysisResults;
            }

            // Dual plate results...
            AddDualPlateResults(analysisResults, staticBalanceAlgorithms, timestamps);

            return analysisResults;
        }

        private static void AddDualPlateResults(AnalysisResults analysisResults, StaticBalanceAlgorithms algorithms, List<TimeSpan> timestamps)
        {
            // Total COP is taken from algorithms.Torque with no cast, unlike in the squat jump
            // provider, and no back COP is added.
            analysisResults
                .AddResult(ExtractCopTotal(algorithms.Torque, timestamps))

                .AddResult(ExtractForcesBack(algorithms.DualData, timestamps))
                .AddResult(ExtractForcesTotal(algorithms.DualData, timestamps))

                .AddResult(ExtractTorqueBack(algorithms.DualData, timestamps))
                .AddResult(ExtractTorqueTotal(algorithms.DualData, timestamps))
                ;
        }

        private static void AddSinglePlateResults(AnalysisResults analysisResults, StaticBalanceAlgorithms algorithms, List<TimeSpan> timestamps, ISettingsModel settingsModel)
        {
            var unitSystemType = settingsModel.General.Units;

            // The balance window comes from the StartStaticBalance and EndStaticBalance indexes.
            // It is stored under the StartOfMovementTime and EndOfMovementTime types, the same
            // types the plank provider uses.
            analysisResults
                .AddResult(ExtractCopArea(algorithms, unitSystemType))
                .AddResult(ExtractCopXExcursionMax(algorithms, unitSystemType))
                .AddResult(ExtractCopYExcursionMax(algorithms, unitSystemType))
                .AddResult(ExtractSwayVelocityAvg(algorithms, unitSystemType))
                .AddResult(ExtractSwayVelocityMax(algorithms, unitSystemType))
                .AddResult(ExtractCopFront(algorithms.Torque, timestamps))
                .AddResult(ExtractForcesFront(algorithms, timestamps))
                .AddResult(ExtractTorqueFront(algorithms, timestamps))
                .AddResult(ExtractTime(timestamps, algorithms.Indexes.StartStaticBalance, AnalysisResultTypeEnum.StartOfMovementTime))
                .AddResult(ExtractTime(timestamps, algorithms.Indexes.EndStaticBalance, AnalysisResultTypeEnum.EndOfMovementTime))
                ;

        }

        private static QuantityStatistic ExtractCopArea(StaticBalanceAlgorithms algorithms, UnitSystemType unitSystemType)
        {
            // The area getter's value goes to FromAreaSquareCentimeters along with the unit
            // setting, which decides the unit of the stored quantity.
            return algorithms.GetCOPArea().FromAreaSquareCentimeters(AnalysisResultTypeEnum.CopArea, unitSystemType);
        }

        private static QuantityStatistic ExtractCopXExcursionMax(StaticBalanceAlgorithms algorithms,
            UnitSystemType unitSystemType)
        {
            // The X and Y maximum excursions share the same FromLengthCentimeters path and differ
            // only in the getter and the result tag.
            return algorithms.GetMaxCOPXExcursion().FromLengthCentimeters(AnalysisResultTypeEnum.CopXExcursionMax, unitSystemType);
        }

        private static QuantityStatistic ExtractCopYExcursionMax(StaticBalanceAlgorithms algorithms,
            UnitSystemType unitSystemType)
        {
            return algorithms.GetMaxCOPYExcursion().FromLengthCentimeters(AnalysisResultTypeEnum.CopYExcursionMax, unitSystemType);
        }

        private static QuantityStatistic ExtractSwayVelocityAvg(StaticBalanceAlgorithms algorithms, UnitSystemType unitSystemType)
        {
            // Average and peak sway velocity both go through FromSpeedCentimetersPerSecond, so
            // both follow the same unit setting.
            return algorithms.GetAverageSwayVelocity().FromSpeedCentimetersPerSecond(AnalysisResultTypeEnum.SwayVelocityAvg, unitSystemType);
        }

        private static QuantityStatistic ExtractSwayVelocityMax(StaticBalanceAlgorithms algorithms, UnitSystemType unitSystemType)
        {
            return algorithms.GetPeakSwayVelocity().FromSpeedCentimetersPerSecond(AnalysisResultTypeEnum.SwayVelocityMax, unitSystemType);
        }
    }
}
