/*
 * Turns an upper body plank analysis into AnalysisResults entries, using the same reset,
 * result-code check and early return as the squat jump and static balance providers. Front plate
 * metrics are forces, torque, COP area, X and Y excursions and sway velocities, followed by the
 * plank start and end times. In dual mode only back and total forces and torque are added. Unlike
 * the other two providers, no COP time series is produced for either plate.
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
    public sealed class KcsResultsProviderUpperBodyPlank : KcsResultsProvider
    {
        public override SportMode SportMode
        {
            get => SportMode.UpperBodyPlank;
        }

        public override AnalysisResults ExtractAnalysisResults(AnalysisResults analysisResults, IAnalysisModelFactory analysisModelFactory, List<TimeSpan> timestamps, ISettingsModel settingsModel)
        {
            // The plank model is reset before its result code is read. A failing code is logged
            // and returned with no metrics attached.
            analysisModelFactory.ResetPlankAnalysisModel();

            var resultCode = analysisModelFactory.GetPlankAnalysisResults();

            analysisResults.ResultCode = resultCode.ToString();

            if (resultCode != PlankAnalysisResultCodes.AnalysisSuccessful)
            {
                Log.Analysis.Warn($"KCS upper body plank analysis failed with code {resultCode}");
                return analysisResults;
            }

            var plankAlgorithms = analysisModelFactory.GetPlankAlgorithms();

            // Single plate results...
            AddSinglePlateResults(analysisResults, plankAlgorithms, timestamps, settingsModel);

            // Dual plate metrics are appended only when DualMode is true, after the single plate
            // chain has run.
            if (plankAlgorithms.DualMode == false)
            {
                return analysisResults;
            }

            // Dual plate results...
            AddDualPlateResults(analysisResults, plankAlgorithms, timestamps);

            return analysisResults;
        }

        private static void AddDualPlateResults(AnalysisResults analysisResults, PlankAlgorithms algorithms, List<TimeSpan> timestamps)
        {
            // Back and total values come only from DualData. Torque is not read here, so no cast
            // is needed.
            analysisResults
                .AddResult(ExtractForcesBack(algorithms.DualData, timestamps))
                .AddResult(ExtractForcesTotal(algorithms.DualData, timestamps))

                .AddResult(ExtractTorqueBack(algorithms.DualData, timestamps))
                .AddResult(ExtractTorqueTotal(algorithms.DualData, timestamps))
                ;
        }

        private static void AddSinglePlateResults(AnalysisResults analysisResults, PlankAlgorithms algorithms, List<TimeSpan> timestamps, ISettingsModel settingsModel)
        {
            // The unit setting is read once and reaches only the COP area, excursion and sway
            // helpers.
            var unitSystemType = settingsModel.General.Units;

            // The StartPlank and EndPlank indexes map to the same StartOfMovementTime and
            // EndOfMovementTime types as the static balance window.
            analysisResults
                .AddResult(ExtractForcesFront(algorithms, timestamps))
                .AddResult(ExtractCopArea(algorithms, unitSystemType))
                .AddResult(ExtractCopXExcursionMax(algorithms, unitSystemType))
                .AddResult(ExtractCopYExcursionMax(algorithms, unitSystemType))
                .AddResult(ExtractSwayVelocityAvg(algorithms, unitSystemType))
                .AddResult(ExtractSwayVelocityMax(algorithms, unitSystemType))
                .AddResult(ExtractTorqueFront(algorithms, timestamps))
                .AddResult(ExtractTime(timestamps, algorithms.Indexes.StartPlank, AnalysisResultTypeEnum.StartOfMovementTime))
                .AddResult(ExtractTime(timestamps, algorithms.Indexes.EndPlank, AnalysisResultTypeEnum.EndOfMovementTime))
                ;

        }

        private static QuantityStatistic ExtractCopArea(PlankAlgorithms algorithms, UnitSystemType unitSystemType)
        {
            // The area getter's value goes to FromAreaSquareCentimeters along with the unit
            // setting, which decides the stored unit.
            return algorithms.GetCOPArea().FromAreaSquareCentimeters(AnalysisResultTypeEnum.CopArea, unitSystemType);
        }

        private static QuantityStatistic ExtractCopXExcursionMax(PlankAlgorithms algorithms, UnitSystemType unitSystemType)
        {
            // The X and Y maximum excursions share the FromLengthCentimeters path and differ only
            // in the getter and the result tag.
            return algorithms.GetMaxCOPXExcursion().FromLengthCentimeters(AnalysisResultTypeEnum.CopXExcursionMax, unitSystemType);
        }

        private static QuantityStatistic ExtractCopYExcursionMax(PlankAlgorithms algorithms, UnitSystemType unitSystemType)
        {
            return algorithms.GetMaxCOPYExcursion().FromLengthCentimeters(AnalysisResultTypeEnum.CopYExcursionMax, unitSystemType);
        }

        private static QuantityStatistic ExtractSwayVelocityAvg(PlankAlgorithms algorithms, UnitSystemType unitSystemType)
        {
            // Average and peak sway velocity both go through FromSpeedCentimetersPerSecond with
            // the same unit setting.
            return algorithms.GetAverageSwayVelocity().FromSpeedCentimetersPerSecond(AnalysisResultTypeEnum.SwayVelocityAvg, unitSystemType);
        }

        private static QuantityStatistic ExtractSwayVelocityMax(PlankAlgorithms algorithms, UnitSystemType unitSystemType)
        {
            return algorithms.GetPeakSwayVelocity().FromSpeedCentimetersPerSecond(AnalysisResultTypeEnum.SwayVelocityMax, unitSystemType);
        }
    }
}
