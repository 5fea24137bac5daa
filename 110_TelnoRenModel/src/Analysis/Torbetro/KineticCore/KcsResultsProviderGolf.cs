/*
 * Turns the outcome of a golf swing analysis into result entries on an AnalysisResults object.
 * ExtractAnalysisResults resets the factory's swing model, reads its result code and, only on
 * AnalysisSuccessful, fetches the swing algorithms and passes them to AddSinglePlateResults. For a
 * dual-plate setup it then also passes them to AddDualPlateResults. Each of those chains AddResult
 * calls, one per metric, and each call is fed by a small Extract helper. The helper reads one
 * value from the algorithms and wraps it as a statistic tagged with an AnalysisResultTypeEnum
 * value. Force, force-rate and weight helpers take the unit system from the settings model, and
 * time-based helpers take the caller's timestamp list.
 */
using System;
using System.Collections.Generic;
using KineticCore.AnalysisModel;
using KineticCore.DataTypes;
using KineticCore.Math;
using KineticCore.Models.Algorithms;
using KineticCore.Models.Detections;
using KineticCore.Models;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using TelnoRen.Model.Analysis.Data;
using TelnoRen.Model.Interfaces.Analysis.Data;
using UnitsNet;
using MelraLin.MotionCatalyst.DomainModel;

namespace TelnoRen.Model.Analysis.Torbetro.KineticCore;

/// <summary>
/// Every helper here is static and touches no fields, so each call works only on the factory,
/// settings and results passed in and keeps nothing between calls.
/// </summary>
public sealed class KcsResultsProviderGolf : KcsResultsProvider
{
    /// <summary>
    /// Ties this provider to SportMode.Golf; nothing inside this class reads the value itself.
    /// </summary>
    public override SportMode SportMode => SportMode.Golf;

    /// <summary>
    /// Fills the AnalysisResults it receives and returns that same instance. The timestamps list is
    /// shared by every time-based result and is always paired with an index or scaled value taken
    /// from the algorithms.
    /// </summary>
    public override AnalysisResults ExtractAnalysisResults(
        AnalysisResults analysisResults, IAnalysisModelFactory analysisModelFactory,
        List<TimeSpan> timestamps, ISettingsModel settingsModel)
    {
        // Comes before the result code and the algorithms are read, so both are taken from the
        // factory only after this reset call, in that order.
        analysisModelFactory.ResetSwingAnalysisModel();

        var results = analysisModelFactory.GetSwingAnalysisResults();
        // The code is stored as text before the success check, so a failed run still leaves its
        // result code on the returned object.
        analysisResults.ResultCode = results.ToString();

        // Any code other than AnalysisSuccessful stops here: a warning is logged and no metric is
        // added, so ResultCode is the only field this method sets on that path.
        if (results != SwingAnalysisResultCodes.AnalysisSuccessful)
        {
            Log.Analysis.Warn($"KCS golf analysis failed with code {results}");

            return analysisResults;
        }

        // One algorithms object feeds both result groups. For a dual-plate setup it is later cast
        // to SwingDualAlgorithms, so the factory has to return that subtype whenever
        // DualPlateSetup is true, or the cast throws InvalidCastException.
        var algorithms = analysisModelFactory.GetSwingAlgorithms();

        // Single-plate metrics are added on every successful run, dual setups included, so a dual
        // run ends up with the front-plate results plus the back and total results added after
        // them.
        AddSinglePlateResults(analysisResults, algorithms, timestamps, settingsModel);

        // The plate layout comes from the analysis parameters already on the results object, not
        // from the algorithms, so those parameters have to be set before this method is called.
        if (analysisResults.AnalysisParameters.DualPlateSetup)
        {
            AddDualPlateResults(analysisResults, (SwingDualAlgorithms)algorithms, timestamps, settingsModel);
        }

        return analysisResults;
    }

    /// <summary>
    /// Adds the results that need a second plate: the rear Fx at the front Fx maximum, back and
    /// total Cop, combined-plate maxima per axis, and back and total force and torque results built
    /// with the timestamps.
    /// </summary>
    private static void AddDualPlateResults(
        AnalysisResults analysisResults,
        SwingDualAlgorithms algorithms,
        List<TimeSpan> timestamps,
        ISettingsModel settingsModel)
    {
        // Both casts assume the runtime types behind algorithms.Data and algorithms.Torque. A
        // different type throws InvalidCastException here, before any dual-plate entry is added,
        // because the casts run ahead of the AddResult chain.
        var dualPlateStatic = (DualPlateStatic)algorithms.Data;
        var torqueCalculations = (TorqueDualCalculations)algorithms.Torque;
        // Read once and shared by every force-valued result in this group.
        var unitSystemType = settingsModel.General.Units;

        // Each AddResult in the chain runs before the next Extract argument is evaluated. If an
        // Extract call throws partway, every earlier entry has already been passed to AddResult.
        analysisResults.AddResult(ExtractBackFxAtMaxFrontFx(algorithms, unitSystemType))
            .AddResult(ExtractCopBack(torqueCalculations, timestamps))
            .AddResult(ExtractCopTotal(torqueCalculations, timestamps))
            .AddResult(ExtractForcesAggMaxFx(algorithms, unitSystemType))
            .AddResult(ExtractForcesAggMaxFy(algorithms, unitSystemType))
            .AddResult(ExtractForcesAggMaxFz(algorithms, unitSystemType))
            .AddResult(ExtractForcesBack(dualPlateStatic, timestamps))
            .AddResult(ExtractForcesTotal(dualPlateStatic, timestamps))
            .AddResult(ExtractTorqueBack(dualPlateStatic, timestamps))
            .AddResult(ExtractTorqueTotal(dualPlateStatic, timestamps))
            ;
    }

    /// <summary>
    /// Adds the metrics that one front plate supports: phase boundary, peak and average forces,
    /// impulses, rates of development, efficiency and quality ratios, rotational torques,
    /// handedness, weight and a block of event times.
    /// </summary>
    private static void AddSinglePlateResults(
        AnalysisResults analysisResults, SwingAlgorithms algorithms,
        List<TimeSpan> timestamps, ISettingsModel settingsModel)
    {
        var unitSystemType = settingsModel.General.Units;

        // The helpers in this chain take the unit system (forces, force rates, weight), the
        // timestamps (event times and time-based front-plate results), or neither (impulses,
        // ratios, torques). ExtractCopFront receives algorithms.Torque rather than the whole
        // algorithms object, and most event times pass an entry of algorithms.Indexes straight to
        // ExtractTime.
        analysisResults.AddResult(ExtractBackShiftImpulse(algorithms))
            .AddResult(ExtractBackSwingRfdTorque(algorithms))
            .AddResult(ExtractBallImpactTime(algorithms, timestamps))
            .AddResult(ExtractCopFront(algorithms.Torque, timestamps))
            .AddResult(ExtractDecelerationRatio(algorithms))
            .AddResult(ExtractDownSwingRfdTorque(algorithms))
            .AddResult(ExtractDriveAvgForce(algorithms, unitSystemType))
            .AddResult(ExtractDriveEndFz(algorithms, unitSystemType))
            .AddResult(ExtractDriveImpulse(algorithms))
            .AddResult(ExtractDriveMaxFz(algorithms, unitSystemType))
            .AddResult(ExtractDriveStartFz(algorithms, unitSystemType))
            .AddResult(ExtractForcesFront(algorithms, timestamps))
            .AddResult(ExtractForcesFrontMaxFx(algorithms, unitSystemType))
            .AddResult(ExtractForcesFrontMaxFy(algorithms, unitSystemType))
            .AddResult(ExtractForcesFrontMaxFz(algorithms, unitSystemType))
            .AddResult(ExtractFxEfficiency(algorithms))
            .AddResult(ExtractFxImpulseEfficiency(algorithms))
            .AddResult(ExtractHorizontalAccelImpulse(algorithms))
            .AddResult(ExtractHorizontalAccelImpulseAvg(algorithms))
            .AddResult(ExtractHorizontalAccelMinFx(algorithms, unitSystemType))
            .AddResult(ExtractHorizontalAccelStartFx(algorithms, unitSystemType))
            .AddResult(ExtractHorizontalDecelEndFx(algorithms, unitSystemType))
            .AddResult(ExtractHorizontalDecelImpulse(algorithms))
            .AddResult(ExtractHorizontalDecelImpulseAvg(algorithms))
            .AddResult(ExtractHorizontalDecelMaxFx(algorithms, unitSystemType))
            .AddResult(ExtractHorizontalDecelStartFx(algorithms, unitSystemType))
            .AddResult(ExtractIsLeftHanded(algorithms))
            .AddResult(ExtractLoadAvgFz(algorithms, unitSystemType))
            .AddResult(ExtractLoadImpulse(algorithms))
            .AddResult(ExtractLoadMinFz(algorithms, unitSystemType))
            .AddResult(ExtractLoadQualityFx(algorithms))
            .AddResult(ExtractLoadQualityFz(algorithms))
            .AddResult(ExtractLoadStartFz(algorithms, unitSystemType))
            .AddResult(ExtractRfdFx(algorithms, unitSystemType))
            .AddResult(ExtractRfdFz(algorithms, unitSystemType))
            .AddResult(ExtractRfdTorque(algorithms))
            .AddResult(ExtractRotationalAccelMaxTorque(algorithms))
            .AddResult(ExtractRotationalAccelStartTorque(algorithms))
            .AddResult(ExtractRotationalDecelEndTorque(algorithms))
            .AddResult(ExtractRotationalDecelMaxTorque(algorithms))
            .AddResult(ExtractRotationalDecelStartTorque(algorithms))
            .AddResult(ExtractSwingEndTime(algorithms, timestamps))
            .AddResult(ExtractTorqueFront(algorithms, timestamps))
            .AddResult(ExtractWeight(algorithms, unitSystemType))
            .AddResult(ExtractTime(timestamps, algorithms.Indexes.EndOfVerticalDrivePhase,
                AnalysisResultTypeEnum.DriveEndTime))
            .AddResult(ExtractTime(timestamps, algorithms.Indexes.MaximumVerticalDriveForce,
                AnalysisResultTypeEnum.DriveMaxFzTime))
            .AddResult(ExtractTime(timestamps, algorithms.Indexes.StartOfVerticalDrivePhase,
                AnalysisResultTypeEnum.DriveStartTime))
            .AddResult(ExtractTime(timestamps, algorithms.Indexes.MaximumHorizontalAccelerationForce,
                AnalysisResultTypeEnum.HorizontalAccelMinFxTime))
            .AddResult(ExtractTime(timestamps, algorithms.Indexes.StartOfHorizontalAccelerationPhase,
                AnalysisResultTypeEnum.HorizontalAccelStartFxTime))
            .AddResult(ExtractTime(timestamps, algorithms.Indexes.EndOfHorizontalBrakingPhase,
                AnalysisResultTypeEnum.HorizontalDecelEndTime))
            .AddResult(ExtractTime(timestamps, algorithms.Indexes.MaximumHorizontalBrakingForce,
                AnalysisResultTypeEnum.HorizontalDecelMaxFxTime))
            .AddResult(ExtractTime(timestamps, algorithms.Indexes.StartOfHorizontalBrakingPhase,
                AnalysisResultTypeEnum.HorizontalDecelStartFxTime))
            .AddResult(ExtractTime(timestamps, algorithms.Indexes.MinimumVerticalLoadForce,
                AnalysisResultTypeEnum.LoadMinFzTime))
            .AddResult(ExtractTime(timestamps, algorithms.Indexes.StartOfVerticalLoadPhase,
                AnalysisResultTypeEnum.LoadStartTime))
            .AddResult(ExtractTime(timestamps, algorithms.Indexes.MaximumPositiveTorque,
                AnalysisResultTypeEnum.RotationalAccelMaxTime))
            .AddResult(ExtractTime(timestamps, algorithms.Indexes.StartOfRotationalAccelerationPhase,
                AnalysisResultTypeEnum.RotationalAccelStartTime))
            .AddResult(ExtractTime(timestamps, algorithms.Indexes.EndOfRotationalDecelerationPhase,
                AnalysisResultTypeEnum.RotationalDecelEndTime))
            .AddResult(ExtractTime(timestamps, algorithms.Indexes.MaximumNegativeTorque,
                AnalysisResultTypeEnum.RotationalDecelMaxTime))
            .AddResult(ExtractTime(timestamps, algorithms.Indexes.StartOfRotationalDecelerationPhase,
                AnalysisResultTypeEnum.RotationalDecelStartTime))
            .AddResult(ExtractTime(timestamps, algorithms.Indexes.GolfSwingInitiation,
                AnalysisResultTypeEnum.SwingInitiationTime))
            .AddResult(ExtractTime(timestamps, algorithms.Indexes.TopOfBackswing,
                AnalysisResultTypeEnum.TopOfBackSwingTime))
            .AddResult(ExtractTime(timestamps, algorithms.Indexes.StartOfVerticalMomentAccelerationPhase,
                AnalysisResultTypeEnum.VerticalMomentAccelStartTime))
            ;
    }

    /// <summary>
    /// Reads the rear plate's Fx result taken at the front plate's Fx maximum and reports it as a
    /// force, together with the configured unit system.
    /// </summary>
    private static QuantityStatistic ExtractBackFxAtMaxFrontFx(
        SwingDualAlgorithms algorithms, UnitSystemType unitSystemType)
    {
        return algorithms.RearPlateFxAtFrontFxMaxResults.FromForceNewtons(
            AnalysisResultTypeEnum.BackFxAtMaxFrontFx, unitSystemType);
    }

    /// <summary>
    /// Impulses go through FromImpulseNewtonSeconds with no unit system argument, so unlike forces
    /// they get no settings-dependent handling in this class.
    /// </summary>
    private static QuantityStatistic ExtractBackShiftImpulse(SwingAlgorithms algorithms)
    {
        return algorithms.GolfBackShiftImpulseResult.FromImpulseNewtonSeconds(
            AnalysisResultTypeEnum.BackShiftImpulse);
    }

    /// <summary>
    /// Mz2 feeds BackSwingRfdTorque, while Mz1 feeds DownSwingRfdTorque further down; exchanging
    /// the two getters would exchange the two reported metrics without any error.
    /// </summary>
    private static QuantityStatistic ExtractBackSwingRfdTorque(SwingAlgorithms algorithms)
    {
        return algorithms.GetRateOfTorqueDevMz2().FromAmount(AnalysisResultTypeEnum.BackSwingRfdTorque);
    }

    /// <summary>
    /// GetTimeOfBallContact is multiplied by 1000 and cast to int, which truncates toward zero. For
    /// example, 0.8127 gives 812.7 and then 812. That int is passed in the slot where the other
    /// ExtractTime calls pass an entry of algorithms.Indexes.
    /// </summary>
    private static QuantityStatistic ExtractBallImpactTime(SwingAlgorithms algorithms, IReadOnlyList<TimeSpan> timestamps)
    {
        return ExtractTime(timestamps, (int)(algorithms.GetTimeOfBallContact() * 1000), AnalysisResultTypeEnum.BallImpactTime);
    }

    /// <summary>
    /// Ratios such as this braking ratio go through FromAmount, so they carry no force, time or
    /// unit-system information.
    /// </summary>
    private static QuantityStatistic ExtractDecelerationRatio(SwingAlgorithms algorithms)
    {
        return algorithms.GetBrakingRatio().FromAmount(AnalysisResultTypeEnum.DecelerationRatio);
    }

    private static QuantityStatistic ExtractDownSwingRfdTorque(SwingAlgorithms algorithms)
    {
        return algorithms.GetRateOfTorqueDevMz1().FromAmount(AnalysisResultTypeEnum.DownSwingRfdTorque);
    }

    /// <summary>
    /// The force helpers follow one pattern: take a value from the algorithms and pass it, with its
    /// result type and the unit system, to FromForceNewtons.
    /// </summary>
    private static QuantityStatistic ExtractDriveAvgForce(SwingAlgorithms algorithms, UnitSystemType unitSystemType)
    {
        return algorithms.GetDriveAvgForce().FromForceNewtons(AnalysisResultTypeEnum.DriveAvgFz, unitSystemType);
    }

    /// <summary>
    /// Phase start and end forces come from stored properties such as EndDrivePhaseResults, while
    /// peak and average forces come from Get methods. Both kinds are passed to FromForceNewtons in
    /// the same way.
    /// </summary>
    private static QuantityStatistic ExtractDriveEndFz(SwingAlgorithms algorithms, UnitSystemType unitSystemType)
    {
        return algorithms.EndDrivePhaseResults.FromForceNewtons(AnalysisResultTypeEnum.DriveEndFz, unitSystemType);
    }

    private static QuantityStatistic ExtractDriveImpulse(SwingAlgorithms algorithms)
    {
        return algorithms.GetDriveImpulse().FromImpulseNewtonSeconds(
            AnalysisResultTypeEnum.DriveImpulse);
    }

    private static QuantityStatistic ExtractDriveMaxFz(SwingAlgorithms algorithms, UnitSystemType unitSystemType)
    {
        return algorithms.GetMaxFzDrive().FromForceNewtons(AnalysisResultTypeEnum.DriveMaxFz, unitSystemType);
    }

    private static QuantityStatistic ExtractDriveStartFz(SwingAlgorithms algorithms, UnitSystemType unitSystemType)
    {
        return algorithms.StartDrivePhaseResults.FromForceNewtons(
            AnalysisResultTypeEnum.DriveStartFz, unitSystemType);
    }

    /// <summary>
    /// Calls the dual-plate combined maximum, so it is reached only through AddDualPlateResults.
    /// </summary>
    private static QuantityStatistic ExtractForcesAggMaxFx(
        SwingDualAlgorithms algorithms, UnitSystemType unitSystemType)
    {
        // This is the combined-plate global maximum along X, even though the variable name says
        // rear.
        var rearFx = algorithms.GetCombPlateGlobalMax(Axis.X);

        return rearFx.FromForceNewtons(AnalysisResultTypeEnum.ForcesAggMaxFx, unitSystemType);
    }

    private static QuantityStatistic ExtractForcesAggMaxFy(
        SwingDualAlgorithms algorithms, UnitSystemType unitSystemType)
    {
        return algorithms.GetCombPlateGlobalMax(Axis.Y)
            .FromForceNewtons(AnalysisResultTypeEnum.ForcesAggMaxFy, unitSystemType);
    }

    private static QuantityStatistic ExtractForcesAggMaxFz(SwingDualAlgorithms algorithms, UnitSystemType unitSystemType)
    {
        // This is the combined-plate global maximum along Z, reported under the aggregate result
        // type in the same way as the X axis.
        var rearFz = algorithms.GetCombPlateGlobalMax(Axis.Z);

        return rearFz.FromForceNewtons(AnalysisResultTypeEnum.ForcesAggMaxFz, unitSystemType);
    }

    /// <summary>
    /// Front-plate maxima use one getter per axis, whereas the combined-plate maxima above use a
    /// single getter with an Axis argument.
    /// </summary>
    private static QuantityStatistic ExtractForcesFrontMaxFx(SwingAlgorithms algorithms, UnitSystemType unitSystemType)
    {
        var frontFx = algorithms.GetFrontPlateGlobalMaxFx();

        return frontFx.FromForceNewtons(AnalysisResultTypeEnum.ForcesFrontMaxFx, unitSystemType);
    }

    private static QuantityStatistic ExtractForcesFrontMaxFy(SwingAlgorithms algorithms, UnitSystemType unitSystemType)
    {
        var frontFy = algorithms.GetFrontPlateGlobalMaxFy();

        return frontFy.FromForceNewtons(AnalysisResultTypeEnum.ForcesFrontMaxFy, unitSystemType);
    }

    private static QuantityStatistic ExtractForcesFrontMaxFz(SwingAlgorithms algorithms, UnitSystemType unitSystemType)
    {
        var frontFz = algorithms.GetFrontPlateGlobalMaxFz();

        return frontFz.FromForceNewtons(AnalysisResultTypeEnum.ForcesFrontMaxFz, unitSystemType);
    }

    /// <summary>
    /// FxEfficiency and the impulse ratio below are unitless and go through FromAmount. The impulse
    /// ratio is stored under ImpulseEfficiency, which has no Fx prefix.
    /// </summary>
    private static QuantityStatistic ExtractFxEfficiency(SwingAlgorithms algorithms)
    {
        return algorithms.GetFxEfficiency().FromAmount(AnalysisResultTypeEnum.FxEfficiency);
    }

    private static QuantityStatistic ExtractFxImpulseEfficiency(SwingAlgorithms algorithms)
    {
        return algorithms.GetFxImpulseEffRatio().FromAmount(AnalysisResultTypeEnum.ImpulseEfficiency);
    }

    /// <summary>
    /// The horizontal helpers come in acceleration and deceleration pairs for impulse, average
    /// impulse and boundary forces. Each member of a pair has its own result type, so copying one
    /// helper to make the other means changing both the getter and the enum value.
    /// </summary>
    private static QuantityStatistic ExtractHorizontalAccelImpulse(SwingAlgorithms algorithms)
    {
        return algorithms.GetFxAccelerationImpulse().FromImpulseNewtonSeconds(
            AnalysisResultTypeEnum.HorizontalAccelImpulse);
    }

    private static QuantityStatistic ExtractHorizontalAccelImpulseAvg(SwingAlgorithms algorithms)
    {
        return algorithms.GetFxAccelAvgImpulse().FromImpulseNewtonSeconds(
            AnalysisResultTypeEnum.HorizontalAccelAvgImpulse);
    }

    /// <summary>
    /// Acceleration reads the minimum Fx through GetMinFxAccel, while deceleration reads the
    /// maximum through GetMaxFxDecel, so the two phase peaks are not taken the same way.
    /// </summary>
    private static QuantityStatistic ExtractHorizontalAccelMinFx(SwingAlgorithms algorithms, UnitSystemType unitSystemType)
    {
        return algorithms.GetMinFxAccel().FromForceNewtons(
            AnalysisResultTypeEnum.HorizontalAccelMinFx, unitSystemType);
    }

    /// <summary>
    /// Horizontal phase boundary forces come from stored Start and End results properties, as with
    /// the drive and load phases.
    /// </summary>
    private static QuantityStatistic ExtractHorizontalAccelStartFx(SwingAlgorithms algorithms, UnitSystemType unitSystemType)
    {
        return algorithms.StartFxAccelResults.FromForceNewtons(
            AnalysisResultTypeEnum.HorizontalAccelStartFx, unitSystemType);
    }

    private static QuantityStatistic ExtractHorizontalDecelEndFx(SwingAlgorithms algorithms, UnitSystemType unitSystemType)
    {
        return algorithms.EndFxDecelResults.FromForceNewtons(
            AnalysisResultTypeEnum.HorizontalDecelEndFx, unitSystemType);
    }

    private static QuantityStatistic ExtractHorizontalDecelImpulse(SwingAlgorithms algorithms)
    {
        return algorithms.GetFxDecelerationImpulse().FromImpulseNewtonSeconds(
            AnalysisResultTypeEnum.HorizontalDecelImpulse);
    }

    private static QuantityStatistic ExtractHorizontalDecelImpulseAvg(SwingAlgorithms algorithms)
    {
        return algorithms.GetFxDecelAvgImpulse().FromImpulseNewtonSeconds(
            AnalysisResultTypeEnum.HorizontalDecelAvgImpulse);
    }

    private static QuantityStatistic ExtractHorizontalDecelMaxFx(SwingAlgorithms algorithms, UnitSystemType unitSystemType)
    {
        return algorithms.GetMaxFxDecel().FromForceNewtons(AnalysisResultTypeEnum.HorizontalDecelMaxFx, unitSystemType);
    }

    private static QuantityStatistic ExtractHorizontalDecelStartFx(SwingAlgorithms algorithms, UnitSystemType unitSystemType)
    {
        return algorithms.StartFxDecelResults.FromForceNewtons(
            AnalysisResultTypeEnum.HorizontalDecelStartFx, unitSystemType);
    }

    /// <summary>
    /// The algorithms expose right-handedness, so the flag is negated: IsRightHandedSwing false
    /// gives IsLeftHanded true. The bool is held directly in a BaseStatistic, with no unit or
    /// quantity wrapping.
    /// </summary>
    private static BaseStatistic ExtractIsLeftHanded(SwingAlgorithms algorithms)
    {
        return new BaseStatistic(!algorithms.IsRightHandedSwing, AnalysisResultTypeEnum.IsLeftHanded);
    }

    /// <summary>
    /// The load helpers mirror the drive-phase ones for the load phase, with a minimum force in
    /// place of the drive maximum.
    /// </summary>
    private static QuantityStatistic ExtractLoadAvgFz(SwingAlgorithms algorithms, UnitSystemType unitSystemType)
    {
        return algorithms.GetLoadAvgForce().FromForceNewtons(AnalysisResultTypeEnum.LoadAvgFz, unitSystemType);
    }

    private static QuantityStatistic ExtractLoadImpulse(SwingAlgorithms algorithms)
    {
        return algorithms.GetLoadImpulse().FromImpulseNewtonSeconds(
            AnalysisResultTypeEnum.LoadImpulse);
    }

    private static QuantityStatistic ExtractLoadMinFz(SwingAlgorithms algorithms, UnitSystemType unitSystemType)
    {
        return algorithms.GetMinFzLoad().FromForceNewtons(AnalysisResultTypeEnum.LoadMinFz, unitSystemType);
    }

    /// <summary>
    /// Load quality for Fx and Fz is reported as unitless amounts.
    /// </summary>
    private static QuantityStatistic ExtractLoadQualityFx(SwingAlgorithms algorithms)
    {
        return algorithms.GetLoadQualityFx().FromAmount(AnalysisResultTypeEnum.LoadQualityFx);
    }

    private static QuantityStatistic ExtractLoadQualityFz(SwingAlgorithms algorithms)
    {
        return algorithms.GetLoadQualityFz().FromAmount(AnalysisResultTypeEnum.LoadQualityFz);
    }

    private static QuantityStatistic ExtractLoadStartFz(SwingAlgorithms algorithms, UnitSystemType unitSystemType)
    {
        return algorithms.StartLoadPhaseResults.FromForceNewtons(
            AnalysisResultTypeEnum.LoadStartFz, unitSystemType);
    }

    /// <summary>
    /// Force-development rates for Fx and Fz go through FromForceRateNewtonsPerSecond with the unit
    /// system. The torque rate below uses FromAmount and no unit system.
    /// </summary>
    private static QuantityStatistic ExtractRfdFx(SwingAlgorithms algorithms, UnitSystemType unitSystemType)
    {
        return algorithms.GetRateOfForceDevFx().FromForceRateNewtonsPerSecond(AnalysisResultTypeEnum.RfdFx, unitSystemType);
    }

    private static QuantityStatistic ExtractRfdFz(SwingAlgorithms algorithms, UnitSystemType unitSystemType)
    {
        return algorithms.GetRateOfForceDevFz().FromForceRateNewtonsPerSecond(AnalysisResultTypeEnum.RfdFz, unitSystemType);
    }

    private static QuantityStatistic ExtractRfdTorque(SwingAlgorithms algorithms)
    {
        return algorithms.GetRateOfForceDevTorque().FromAmount(AnalysisResultTypeEnum.RfdTorque);
    }

    /// <summary>
    /// Unlike the force helpers, rotational torques are wrapped with UnitsNet
    /// Torque.FromNewtonMeters and a QuantityStatistic built directly, so the getter value is taken
    /// as newton-metres and no unit system is passed.
    /// </summary>
    private static QuantityStatistic ExtractRotationalAccelMaxTorque(SwingAlgorithms algorithms)
    {
        var torque = Torque.FromNewtonMeters(algorithms.GetMaxRotAccTorque());

        return new QuantityStatistic(torque, AnalysisResultTypeEnum.RotationalAccelMaxTorque);
    }

    private static QuantityStatistic ExtractRotationalAccelStartTorque(SwingAlgorithms algorithms)
    {
        // Start and end torques are read from the Result member of their stored results, whereas
        // the maximum torques come from getters that return the number directly.
        var torque = Torque.FromNewtonMeters(algorithms.StartRotAccResults.Result);

        return new QuantityStatistic(torque, AnalysisResultTypeEnum.RotationalAccelStartTorque);
    }

    private static QuantityStatistic ExtractRotationalDecelEndTorque(SwingAlgorithms algorithms)
    {
        var torque = Torque.FromNewtonMeters(algorithms.EndRotDecResults.Result);

        return new QuantityStatistic(torque, AnalysisResultTypeEnum.RotationalDecelEndTorque);
    }

    private static QuantityStatistic ExtractRotationalDecelMaxTorque(SwingAlgorithms algorithms)
    {
        var torque = Torque.FromNewtonMeters(algorithms.GetMaxRotDecTorque());

        return new QuantityStatistic(torque, AnalysisResultTypeEnum.RotationalDecelMaxTorque);
    }

    private static QuantityStatistic ExtractRotationalDecelStartTorque(SwingAlgorithms algorithms)
    {
        var torque = Torque.FromNewtonMeters(algorithms.StartRotDecResults.Result);

        return new QuantityStatistic(torque,
            AnalysisResultTypeEnum.RotationalDecelStartTorque);
    }

    /// <summary>
    /// Uses the same scaling as ExtractBallImpactTime: GetTimeEndSwing is multiplied by 1000 and
    /// truncated toward zero, so 1.5004 becomes 1500 and -0.0004 becomes 0, before being passed to
    /// ExtractTime.
    /// </summary>
    private static QuantityStatistic ExtractSwingEndTime(SwingAlgorithms algorithms, IReadOnlyList<TimeSpan> timestamps)
    {
        return ExtractTime(timestamps, (int)(algorithms.GetTimeEndSwing() * 1000), AnalysisResultTypeEnum.SwingEndTime);
    }

    /// <summary>
    /// Weight goes through FromGravitationalForce rather than FromForceNewtons, still with the
    /// configured unit system.
    /// </summary>
    private static QuantityStatistic ExtractWeight(SwingAlgorithms algorithms, UnitSystemType unitSystemType)
    {
        return algorithms.GetWeight().FromGravitationalForce(AnalysisResultTypeEnum.Weight, unitSystemType);
    }
}
