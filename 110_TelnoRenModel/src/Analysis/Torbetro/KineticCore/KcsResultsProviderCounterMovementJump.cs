/*
 * Turns a counter movement jump analysis from the factory into typed statistics added to an
 * AnalysisResults object. ExtractAnalysisResults resets the jump model and reads a result code.
 * Only when that code is None does it fetch the JumpAlgorithms and add the single-plate results,
 * then the dual-plate results if the algorithms report DualMode. Each Extract helper wraps one
 * algorithm output, either as a UnitsNet quantity or as a series keyed by the shared timestamps
 * list. On any other code it stores the code, logs a warning and adds no statistics.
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
using UnitsNet;

namespace TelnoRen.Model.Analysis.Torbetro.KineticCore
{
    /// <summary>
    /// Counter movement jump variant of KcsResultsProvider, chosen by its SportMode. It declares no
    /// fields, so all per-call data travels through parameters into the static helpers.
    /// </summary>
    public sealed class KcsResultsProviderCounterMovementJump : KcsResultsProvider
    {
        public override SportMode SportMode => SportMode.CounterMovementJump;

        public override AnalysisResults ExtractAnalysisResults(AnalysisResults analysisResults, IAnalysisModelFactory analysisModelFactory, List<TimeSpan> timestamps, ISettingsModel settingsModel)
        {
            // The reset is called first, and both the result code and the algorithms below are
            // read from the same factory after it.
            analysisModelFactory.ResetJumpAnalysisModel();
            var resultCode = analysisModelFactory.GetJumpAnalysisResults();

            // The code is stored as text whether or not it is None, so a failed analysis still
            // carries its reason in the results.
            analysisResults.ResultCode = resultCode.ToString();
            // None is the success value; any other code returns the results with only ResultCode
            // set by this method.
            if (resultCode == JumpAnalysisResultCodes.None)
            {
                var algorithms = analysisModelFactory.GetJumpAlgorithms();
                AddSinglePlateResults(analysisResults, algorithms, timestamps, settingsModel);

                // Dual-plate statistics are added on top of the single-plate set, never in place
                // of it.
                if (algorithms.DualMode)
                {
                    AddDualPlateResults(analysisResults, algorithms, timestamps);
                }
            }
            else
            {
                Log.Analysis.Warn($"KCS counter movement jump analysis failed with code {resultCode}");
            }

            return analysisResults;
        }

        private static void AddDualPlateResults(AnalysisResults analysisResults, JumpAlgorithms algorithms, List<TimeSpan> timestamps)
        {
            // In dual mode Torque must be a TorqueDualCalculations, since this explicit cast
            // throws InvalidCastException otherwise; both CoP helpers below receive the cast
            // value.
            var torqueDual = (TorqueDualCalculations)algorithms.Torque;

            analysisResults
                .AddResult(ExtractCopBack(torqueDual, timestamps))
                .AddResult(ExtractCopTotal(torqueDual, timestamps))
                .AddResult(ExtractForcesBack(algorithms.DualData, timestamps))
                .AddResult(ExtractForcesTotal(algorithms.DualData, timestamps))
                .AddResult(ExtractTorqueBack(algorithms.DualData, timestamps))
                .AddResult(ExtractTorqueTotal(algorithms.DualData, timestamps));
        }

        /// <summary>
        /// The unit system is read once and passed only to the helpers whose output unit depends on
        /// it: jump height, eccentric rate of force development and weight.
        /// </summary>
        private static void AddSinglePlateResults(AnalysisResults analysisResults, JumpAlgorithms algorithms, List<TimeSpan> timestamps, ISettingsModel settingsModel)
        {
            var unitSystemType = settingsModel.General.Units;

            // The five ExtractTime calls turn phase sample indexes, such as takeoff and landing,
            // into times by looking them up in the same timestamps list as the series results.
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
                .AddResult(ExtractTime(timestamps, algorithms.Indexes.ReturnToBodyweightAfterCountermovement, Interfaces.Analysis.Data.AnalysisResultTypeEnum.BrakingStartTime))
                .AddResult(ExtractTime(timestamps, algorithms.Indexes.Landing, Interfaces.Analysis.Data.AnalysisResultTypeEnum.LandingTime))
                .AddResult(ExtractTime(timestamps, algorithms.Indexes.StartOfNetImpulse, Interfaces.Analysis.Data.AnalysisResultTypeEnum.PropulsionStartTime))
                .AddResult(ExtractTime(timestamps, algorithms.Indexes.Takeoff, Interfaces.Analysis.Data.AnalysisResultTypeEnum.TakeoffTime))
                .AddResult(ExtractTime(timestamps, algorithms.Indexes.InitiationOfCountermovement, Interfaces.Analysis.Data.AnalysisResultTypeEnum.UnweightingStartTime));
        }

        /// <summary>
        /// The local function converts each float sample to m/s² and is handed to
        /// ToTimestampedDictionaryArray as the converter, pairing samples with timestamps.
        /// </summary>
        private static Interfaces.Analysis.Data.BaseStatistic ExtractAcceleration(JumpAlgorithms algorithms, List<TimeSpan> timestamps)
        {
            Acceleration ToAcceleration(float x) => Acceleration.FromMetersPerSecondSquared(x);
            return new Interfaces.Analysis.Data.BaseStatistic(algorithms.Acceleration.ToTimestampedDictionaryArray(timestamps, ToAcceleration), Interfaces.Analysis.Data.AnalysisResultTypeEnum.Accel);
        }

        /// <summary>
        /// The scalar impulse in newton-seconds is combined with ConcentricImpulseResults.
        /// FromRangeResults receives both the value and the timestamps to build the range
        /// statistic.
        /// </summary>
        private static RangeStatistic ExtractConcentricImpulse(JumpAlgorithms algorithms, List<TimeSpan> timestamps)
        {
            var value = Impulse.FromNewtonSeconds(algorithms.GetConcentricImpulse());
            return algorithms.ConcentricImpulseResults.FromRangeResults(value, Interfaces.Analysis.Data.AnalysisResultTypeEnum.ConcentricImpulse, timestamps);
        }

        private static QuantityStatistic ExtractContactTime(JumpAlgorithms algorithms)
            => new QuantityStatistic(Duration.FromSeconds(algorithms.GetContactTime()), Interfaces.Analysis.Data.AnalysisResultTypeEnum.ContactTime);

        private static RangeStatistic ExtractEccentricImpulse(JumpAlgorithms algorithms, List<TimeSpan> timestamps)
        {
            var value = Impulse.FromNewtonSeconds(algorithms.GetEccentricImpulse());
            return algorithms.EccentricImpulseResults.FromRangeResults(value, Interfaces.Analysis.Data.AnalysisResultTypeEnum.EccentricImpulse, timestamps);
        }

        /// <summary>
        /// A null flight time becomes -1 s, so the statistic is always added and a negative
        /// duration marks a missing value. For example, null gives -1 s and 0.45 gives 0.45 s.
        /// </summary>
        private static QuantityStatistic ExtractFlightTime(JumpAlgorithms algorithms)
            => new QuantityStatistic(Duration.FromSeconds(algorithms.GetFlightTime() ?? -1), Interfaces.Analysis.Data.AnalysisResultTypeEnum.FlightTime);

        /// <summary>
        /// Height comes in inches, with null mapped to 0. Metric converts it to centimeters, so 12
        /// in becomes 30.48 cm; any other unit system keeps inches.
        /// </summary>
        private static QuantityStatistic ExtractMaxJumpHeight(JumpAlgorithms algorithms, UnitSystemType unitSystemType)
        {
            var value = Length.FromInches(algorithms.JumpHeightbyFlightTime() ?? 0);

            if (unitSystemType == UnitSystemType.Metric)
            {
                value = value.ToUnit(UnitsNet.Units.LengthUnit.Centimeter);
            }

            return new QuantityStatistic(value, Interfaces.Analysis.Data.AnalysisResultTypeEnum.JumpHeight);
        }

        private static Interfaces.Analysis.Data.BaseStatistic ExtractPosition(JumpAlgorithms algorithms, List<TimeSpan> timestamps)
        {
            // Position samples are taken as meters and paired with timestamps, the same way as
            // acceleration.
            Length ToLength(float x) => Length.FromMeters(x);
            return new Interfaces.Analysis.Data.BaseStatistic(algorithms.Position.ToTimestampedDictionaryArray(timestamps, ToLength), Interfaces.Analysis.Data.AnalysisResultTypeEnum.Position);
        }

        private static RangeStatistic ExtractRateOfForceDevEcc(JumpAlgorithms algorithms, List<TimeSpan> timestamps, UnitSystemType unitSystemType)
        {
            // Unlike the impulse helpers, the scalar is derived from the same
            // RateOfForceDevEccResults object that supplies the range, and the unit choice is
            // applied during that derivation.
            var value = ToForceChangeRate(algorithms.RateOfForceDevEccResults, unitSystemType);
            return algorithms.RateOfForceDevEccResults.FromRangeResults(value, Interfaces.Analysis.Data.AnalysisResultTypeEnum.EccentricRfd, timestamps);
        }

        /// <summary>
        /// RSI and the modified RSI come from two separate result objects and need neither
        /// timestamps nor a unit system.
        /// </summary>
        private static QuantityStatistic ExtractRsi(JumpAlgorithms algorithms)
            => algorithms.RSIResults.FromAmount(Interfaces.Analysis.Data.AnalysisResultTypeEnum.Rsi);

        private static QuantityStatistic ExtractRsiMod(JumpAlgorithms algorithms)
            => algorithms.RSITorbetroResults.FromAmount(Interfaces.Analysis.Data.AnalysisResultTypeEnum.RsiMod);

        private static RangeStatistic ExtractSwitchImpulse(JumpAlgorithms algorithms, List<TimeSpan> timestamps)
        {
            // Follows the concentric and eccentric impulse pattern: the scalar in newton-seconds
            // plus its own range results.
            var value = Impulse.FromNewtonSeconds(algorithms.GetSwitchImpulse());
            return algorithms.SwitchImpulseResults.FromRangeResults(value, Interfaces.Analysis.Data.AnalysisResultTypeEnum.SwitchImpulse, timestamps);
        }

        private static Interfaces.Analysis.Data.BaseStatistic ExtractVelocity(JumpAlgorithms algorithms, List<TimeSpan> timestamps)
        {
            // Velocity samples are taken as meters per second.
            Speed ToVelocity(float x) => Speed.FromMetersPerSecond(x);
            return new Interfaces.Analysis.Data.BaseStatistic(algorithms.Velocity.ToTimestampedDictionaryArray(timestamps, ToVelocity), Interfaces.Analysis.Data.AnalysisResultTypeEnum.Velocity);
        }

        /// <summary>
        /// FromGravitationalForce receives the unit system, so the weight's output unit follows the
        /// general settings.
        /// </summary>
        private static QuantityStatistic ExtractWeight(JumpAlgorithms algorithms, UnitSystemType unitSystemType)
            => algorithms.GetWeight().FromGravitationalForce(Interfaces.Analysis.Data.AnalysisResultTypeEnum.Weight, unitSystemType);
    }
}
