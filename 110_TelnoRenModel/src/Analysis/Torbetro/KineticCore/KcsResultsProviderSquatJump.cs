/*
 * Turns a squat jump analysis, run by the analysis model factory, into AnalysisResults entries.
 * ExtractAnalysisResults first resets the jump model and reads its result code, which it records
 * on the results. It stops there unless the code is AnalysisSuccessful. On success it fetches
 * JumpAlgorithms and adds the single plate metrics, then adds back and total plate metrics only
 * when DualMode is set. Each private Extract helper wraps one algorithm output in a statistic that
 * carries a UnitsNet quantity and an AnalysisResultTypeEnum tag, using the unit setting where it
 * applies.
 */
using KineticCore.Math;
using KineticCore.Models.Algorithms;
using TelnoRen.Model.Analysis.Data;
using UnitsNet;
using UnitsNet.Units;
using KineticCore.Models;
using KineticCore;
using KineticCore.Models.Detections;
using KineticCore.Models.Results;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using TelnoRen.Model.Interfaces.Analysis.Data;
using TelnoRen.Utilities;
using KineticCore.DataTypes;
using MelraLin.MotionCatalyst.DomainModel;

namespace TelnoRen.Model.Analysis.Torbetro.KineticCore
{
    /// <summary>
    /// Chosen for SportMode.SquatJump. Helpers called without a receiver, such as ExtractCopFront,
    /// ExtractForcesBack and ExtractTime, are not defined here and come from the KcsResultsProvider
    /// base.
    /// </summary>
    public sealed class KcsResultsProviderSquatJump : KcsResultsProvider
    {
        public override SportMode SportMode
        {
            get => SportMode.SquatJump;
        }

        public override AnalysisResults ExtractAnalysisResults(AnalysisResults analysisResults, IAnalysisModelFactory analysisModelFactory, List<TimeSpan> timestamps, ISettingsModel settingsModel)
        {
            // The reset comes before the result code is read, and GetJumpAlgorithms is only called
            // after success is confirmed.
            analysisModelFactory.ResetJumpAnalysisModel();

            var resultCode = analysisModelFactory.GetJumpAnalysisResults();

            // The code is stored as text before the success check, so a failed run still reports
            // the code it ended with.
            analysisResults.ResultCode = resultCode.ToString();

            if (resultCode != JumpAnalysisResultCodes.AnalysisSuccessful)
            {
                Log.Analysis.Warn($"KCS squat jump analysis failed with code {resultCode}");
                // On failure the results come back with only ResultCode set by this method, and no
                // metrics are added.
                return analysisResults;
            }

            var jumpAlgorithms = analysisModelFactory.GetJumpAlgorithms();

            // Single plate results...
            AddSinglePlateResults(analysisResults, jumpAlgorithms, timestamps, settingsModel);

            // Single plate metrics are added on every successful run; the dual plate metrics
            // follow only when DualMode is true.
            if (jumpAlgorithms.DualMode == false)
            {
                return analysisResults;
            }

            // Dual plate results...
            AddDualPlateResults(analysisResults, jumpAlgorithms, timestamps);

            return analysisResults;
        }

        private static void AddDualPlateResults(AnalysisResults analysisResults, JumpAlgorithms algorithms, List<TimeSpan> timestamps)
        {
            // The explicit cast throws InvalidCastException unless Torque is a
            // TorqueDualCalculations, and this method is only reached after the DualMode check.
            var torque = (TorqueDualCalculations) algorithms.Torque;

            // Each AddResult call returns the object the next call is chained on. Back and total
            // COP come from the cast torque; forces and torque come from DualData.
            analysisResults
                .AddResult(ExtractCopBack(torque, timestamps))
                .AddResult(ExtractCopTotal(torque, timestamps))

                .AddResult(ExtractForcesBack(algorithms.DualData, timestamps))
                .AddResult(ExtractForcesTotal(algorithms.DualData, timestamps))

                .AddResult(ExtractTorqueBack(algorithms.DualData, timestamps))
                .AddResult(ExtractTorqueTotal(algorithms.DualData, timestamps))
                ;
        }

        private static void AddSinglePlateResults(AnalysisResults analysisResults, JumpAlgorithms algorithms, List<TimeSpan> timestamps, ISettingsModel settingsModel)
        {
            // The unit setting is read once and passed to the helpers that depend on it: jump
            // height, eccentric rate of force development and weight.
            var unitSystemType = settingsModel.General.Units;

            // The three event times at the end of the chain use sample indexes from
            // algorithms.Indexes. ExtractTime resolves each index against the timestamps list.
            analysisResults
                .AddResult(ExtractAcceleration(algorithms, timestamps))
                .AddResult(ExtractConcentricImpulse(algorithms, timestamps))
                .AddResult(ExtractContactTime(algorithms))
                .AddResult(ExtractCopFront(algorithms.Torque, timestamps))
                .AddResult(ExtractEccentricImpulse(algorithms, timestamps))
                .AddResult(ExtractFlightTime(algorithms))
                .AddResult(ExtractForcesFront(algorithms, timestamps))
                .AddResult(ExtractMaxJumpHeight(algorithms, unitSystemType))
                .AddResult(ExtractPosition(algorithms, timestamps))
                .AddResult(ExtractRateOfForceDevEcc(algorithms, timestamps, unitSystemType))
                .AddResult(ExtractRsi(algorithms))
                .AddResult(ExtractRsiMod(algorithms))
                .AddResult(ExtractSwitchImpulse(algorithms, timestamps))
                .AddResult(ExtractTorqueFront(algorithms, timestamps))
                .AddResult(ExtractVelocity(algorithms, timestamps))
                .AddResult(ExtractWeight(algorithms, unitSystemType))
                
                .AddResult(ExtractTime(timestamps, algorithms.Indexes.Landing, AnalysisResultTypeEnum.LandingTime))
                .AddResult(ExtractTime(timestamps, algorithms.Indexes.StartOfNetImpulse, AnalysisResultTypeEnum.PropulsionStartTime))
                .AddResult(ExtractTime(timestamps, algorithms.Indexes.Takeoff, AnalysisResultTypeEnum.TakeoffTime))
                ;
        }

        private static BaseStatistic ExtractAcceleration(JumpAlgorithms algorithms, List<TimeSpan> timestamps)
        {
            // Each raw float sample is taken as meters per second squared before it is paired with
            // the timestamps.
            Acceleration ToAcceleration(float x) => Acceleration.FromMetersPerSecondSquared(x);

            return new(algorithms.Acceleration.ToTimestampedDictionaryArray(timestamps, ToAcceleration),
                AnalysisResultTypeEnum.Accel);
        }

        private static RangeStatistic ExtractConcentricImpulse(JumpAlgorithms algorithms, List<TimeSpan> timestamps)
        {
            // The scalar impulse is read as newton-seconds. ConcentricImpulseResults supplies the
            // range that the statistic is built from, together with the timestamps.
            var value = Impulse.FromNewtonSeconds(algorithms.GetConcentricImpulse());

            return algorithms.ConcentricImpulseResults.FromRangeResults(value, AnalysisResultTypeEnum.ConcentricImpulse, timestamps);
        }

        private static QuantityStatistic ExtractContactTime(JumpAlgorithms algorithms)
        {
            // Unlike flight time, contact time has no null fallback, so the getter's float goes
            // straight into seconds.
            return new(Duration.FromSeconds(algorithms.GetContactTime()),
                AnalysisResultTypeEnum.ContactTime);
        }

        private static RangeStatistic ExtractEccentricImpulse(JumpAlgorithms algorithms, List<TimeSpan> timestamps)
        {
            var value = Impulse.FromNewtonSeconds(algorithms.GetEccentricImpulse());

            return algorithms.EccentricImpulseResults.FromRangeResults(value, AnalysisResultTypeEnum.EccentricImpulse, timestamps);
        }

        private static QuantityStatistic ExtractFlightTime(JumpAlgorithms algorithms)
        {
            // A null flight time becomes -1 seconds, so an absent value shows up as a negative
            // duration instead of stopping the extraction.
            return new(Duration.FromSeconds(algorithms.GetFlightTime() ?? -1f),
                AnalysisResultTypeEnum.FlightTime);
        }

        private static QuantityStatistic ExtractMaxJumpHeight(JumpAlgorithms algorithms, UnitSystemType unitSystemType)
        {
            // The flight-time jump height is read as inches, and null becomes 0. For example, 10
            // inches is kept as 10 in for non-metric settings and becomes 25.4 cm when the setting
            // is Metric.
            var value = Length.FromInches(algorithms.JumpHeightbyFlightTime() ?? 0f);

            if (unitSystemType == UnitSystemType.Metric)
            {
                value = value.ToUnit(LengthUnit.Centimeter);
            }

            return new(value,
                AnalysisResultTypeEnum.JumpHeight);
        }

        private static BaseStatistic ExtractPosition(JumpAlgorithms algorithms, List<TimeSpan> timestamps)
        {
            Length ToLength(float x) => Length.FromMeters(x);

            return new(algorithms.Position.ToTimestampedDictionaryArray(timestamps, ToLength),
                AnalysisResultTypeEnum.Position);
        }

        private static RangeStatistic ExtractRateOfForceDevEcc(JumpAlgorithms algorithms, List<TimeSpan> timestamps, UnitSystemType unitSystemType)
        {
            // The same RateOfForceDevEccResults object feeds both values. ToForceChangeRate
            // converts the scalar for the unit setting, and the object also provides the range
            // statistic.
            var value = ToForceChangeRate(algorithms.RateOfForceDevEccResults, unitSystemType);

            return algorithms.RateOfForceDevEccResults.FromRangeResults(value, AnalysisResultTypeEnum.EccentricRfd, timestamps);
        }

        private static QuantityStatistic ExtractRsi(JumpAlgorithms algorithms)
        {
            // RSI and its modified variant each come from their own results object as a single
            // amount, with separate result tags.
            return algorithms.RSIResults.FromAmount(AnalysisResultTypeEnum.Rsi);
        }

        private static QuantityStatistic ExtractRsiMod(JumpAlgorithms algorithms)
        {
            return algorithms.RSITorbetroResults.FromAmount(AnalysisResultTypeEnum.RsiMod);
        }

        private static RangeStatistic ExtractSwitchImpulse(JumpAlgorithms algorithms, List<TimeSpan> timestamps)
        {
            // Switch impulse follows the same pattern as the concentric and eccentric impulses: a
            // newton-seconds scalar plus the range from its own results object.
            var value = Impulse.FromNewtonSeconds(algorithms.GetSwitchImpulse());

            return algorithms.SwitchImpulseResults.FromRangeResults(value, AnalysisResultTypeEnum.SwitchImpulse, timestamps);
        }

        private static BaseStatistic ExtractVelocity(JumpAlgorithms algorithms, List<TimeSpan> timestamps)
        {
            // Velocity samples are read as meters per second and paired with the timestamps, in
            // the same way as acceleration and position.
            Speed ToVelocity(float x) => Speed.FromMetersPerSecond(x);

            return new(algorithms.Velocity.ToTimestampedDictionaryArray(timestamps, ToVelocity),
                AnalysisResultTypeEnum.Velocity);
        }

        private static QuantityStatistic ExtractWeight(JumpAlgorithms algorithms, UnitSystemType unitSystemType)
        {
            // Weight comes back as a gravitational force and becomes a statistic whose unit
            // depends on the unit setting.
            return algorithms.GetWeight().FromGravitationalForce(AnalysisResultTypeEnum.Weight, unitSystemType);
        }
    }
}
