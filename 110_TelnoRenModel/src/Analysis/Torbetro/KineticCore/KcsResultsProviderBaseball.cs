/*
 * Turns the output of a swing analysis into the baseball statistics stored on an AnalysisResults
 * object. The factory's swing model is reset, its result code is recorded, and only on success is
 * the algorithms object read. Each value is wrapped as a statistic tagged with an
 * AnalysisResultTypeEnum and, where it has a unit, given the unit system from the general
 * settings. Single-plate metrics are added on every successful run. Dual-plate metrics are
 * appended after them when the analysis parameters mark a dual plate setup, using the same
 * algorithms object in its dual form. The passed-in AnalysisResults is filled in place and
 * returned.
 */
namespace TelnoRen.Model.Analysis.Torbetro.KineticCore;

using System;
using System.Collections.Generic;
using global::KineticCore.DataTypes;
using global::KineticCore.Math;
using global::KineticCore.Models;
using global::KineticCore.Models.Algorithms;
using global::KineticCore.Models.Detections;
using MelraLin.MotionCatalyst.DomainModel;
using MotionCatalyst.Settings;
using TelnoRen.Model.Analysis.Data;
using TelnoRen.Model.Interfaces.Analysis.Data;
using static MotionCatalyst.Logging.Log;

/// <summary>
/// Sealed provider selected by its SportMode; every extraction helper is static and works only on
/// the algorithms, timestamps and unit system it is handed.
/// </summary>
public sealed class KcsResultsProviderBaseball : KcsResultsProvider
{
    /// <summary>
    /// Identifies this provider as the baseball one; nothing else in this class reads the property.
    /// </summary>
    public override SportMode SportMode => SportMode.Baseball;

    /// <summary>
    /// Fills analysisResults in place and returns the same instance, so callers can chain or ignore
    /// the return value. timestamps is passed unchanged to every time-based helper, and
    /// settingsModels supplies only the unit system.
    /// </summary>
    public override AnalysisResults ExtractAnalysisResults(AnalysisResults analysisResults,
        IAnalysisModelFactory analysisModelFactory,
        List<TimeSpan> timestamps,
        ISettingsModel settingsModels)
    {
        // Called before GetSwingAnalysisResults and GetSwingAlgorithms, and this method keeps that
        // order: reset first, then read the code, then fetch the algorithms.
        analysisModelFactory.ResetSwingAnalysisModel();

        var analyzeResults = analysisModelFactory.GetSwingAnalysisResults();
        // ResultCode is written on both the success and failure paths, as the enum member's name
        // (for example "Success"), so a caller can always see why a result set is empty.
        analysisResults.ResultCode = analyzeResults.ToString();

        // Any code other than Success stops here. A warning is logged and the object comes back
        // with no statistics added by this method, only the updated ResultCode.
        if (analyzeResults != SwingAnalysisResultCodes.Success)
        {
            Analysis.Warn($"KCS baseball analysis failed with code {analyzeResults}");
            return analysisResults;
        }

        // Fetched only after a successful result code, so none of the helpers below run against a
        // failed analysis.
        var algorithms = analysisModelFactory.GetSwingAlgorithms();

        // Single-plate metrics are added first on every successful run, whether or not the setup
        // is dual plate.
        AddSinglePlateResults(analysisResults, algorithms, timestamps, settingsModels);

        // DualPlateSetup comes from the incoming analysisResults, not from the factory, so the
        // flag must agree with the kind of algorithms object the factory returns.
        if (analysisResults.AnalysisParameters.DualPlateSetup)
        {
            // The explicit cast throws InvalidCastException if the factory did not return a
            // SwingDualAlgorithms while DualPlateSetup is true. These results are appended after
            // all the single-plate ones.
            AddDualPlateResults(analysisResults,
                (SwingDualAlgorithms)algorithms,
                timestamps,
                settingsModels);
        }

        return analysisResults;
    }

    #region Dual Plate Results

    /// <summary>
    /// Adds the metrics that need both plates: back-plate and combined centre-of-pressure, force
    /// and torque series, combined-plate force maxima per axis, and back-foot impulse.
    /// </summary>
    private static void AddDualPlateResults(AnalysisResults analysisResults,
        SwingDualAlgorithms algorithms,
        List<TimeSpan> timestamps,
        ISettingsModel settingsModel)
    {
        // Both casts assume the dual algorithms expose dual-specific Data and Torque objects. A
        // different runtime type throws InvalidCastException before any result is added.
        var dualPlateData = (DualPlateStatic)algorithms.Data;
        var torqueDualCalculations = (TorqueDualCalculations)algorithms.Torque;
        // Read once here and passed to every helper that converts forces.
        var unitSystemType = settingsModel.General.Units;

        // Helpers given timestamps build time-indexed series (centre of pressure, forces, torque).
        // Helpers given unitSystemType produce scalar forces, and the impulse helper takes no unit
        // argument. Results are appended in the order written.
        analysisResults.AddResult(
                ExtractBackFxAtMaxFrontFx(algorithms, unitSystemType)
            ).AddResult(
                ExtractCopBack(torqueDualCalculations, timestamps)
            ).AddResult(
                ExtractCopTotal(torqueDualCalculations, timestamps)
            ).AddResult(
                ExtractForcesAggMaxFx(algorithms, unitSystemType)
            ).AddResult(
                ExtractForcesAggMaxFy(algorithms, unitSystemType)
            ).AddResult(
                ExtractForcesAggMaxFz(algorithms, unitSystemType)
            ).AddResult(
                ExtractForcesBack(dualPlateData, timestamps)
            ).AddResult(
                ExtractForcesTotal(dualPlateData, timestamps)
            ).AddResult(
                ExtractHorizontalAccelBackFootImpulse(algorithms)
            ).AddResult(
                ExtractTorqueBack(dualPlateData, timestamps)
            ).AddResult(
                ExtractTorqueTotal(dualPlateData, timestamps)
            );
    }

    #endregion

    #region Single Plate Results

    /// <summary>
    /// Adds the scalar metrics, the front-plate series and the phase-event times that a single
    /// plate provides. It takes the base SwingAlgorithms type, so it also runs unchanged for a
    /// dual-plate object.
    /// </summary>
    private static void AddSinglePlateResults(AnalysisResults analysisResults,
        SwingAlgorithms algorithms,
        List<TimeSpan> timestamps,
        ISettingsModel settingsModel)
    {
        // Read once and shared by every force, force-rate, torque and weight helper in the chain
        // below.
        var unitSystemType = settingsModel.General.Units;

        // Fluent chain: each AddResult call takes one statistic, evaluated in the order written.
        // The trailing ExtractTime calls each pair an index from algorithms.Indexes with the
        // result type the time is stored under, so changing a pairing changes which event a stored
        // time refers to.
        analysisResults.AddResult(
                ExtractBackShiftImpulse(algorithms)
            ).AddResult(
                ExtractBackSwingRfdTorque(algorithms)
            ).AddResult(
                ExtractBallImpactTime(algorithms, timestamps)
            ).AddResult(
                ExtractCopFront(algorithms.Torque, timestamps)
            ).AddResult(
                ExtractDecelerationRatio(algorithms)
            ).AddResult(
                ExtractDownSwingRfdTorque(algorithms)
            ).AddResult(
                ExtractDriveAvgForce(algorithms, unitSystemType)
            ).AddResult(
                ExtractDriveEndFz(algorithms, unitSystemType)
            ).AddResult(
                ExtractDriveImpulse(algorithms)
            ).AddResult(
                ExtractDriveMaxFz(algorithms, unitSystemType)
            ).AddResult(
                ExtractDriveStartFz(algorithms, unitSystemType)
            ).AddResult(
                ExtractForcesFront(algorithms, timestamps)
            ).AddResult(
                ExtractForcesFrontMaxFx(algorithms, unitSystemType)
            ).AddResult(
                ExtractForcesFrontMaxFy(algorithms, unitSystemType)
            ).AddResult(
                ExtractForcesFrontMaxFz(algorithms, unitSystemType)
            ).AddResult(
                ExtractXAxisTimingRatio(algorithms)
            ).AddResult(
                ExtractFxEfficiency(algorithms)
            ).AddResult(
                ExtractFxImpulseEfficiency(algorithms)
            ).AddResult(
                ExtractHorizontalDecelFrontFootImpulse(algorithms)
            ).AddResult(
                ExtractHorizontalAccelImpulse(algorithms)
            ).AddResult(
                ExtractHorizontalAccelImpulseAvg(algorithms)
            ).AddResult(
                ExtractHorizontalAccelMinFx(algorithms, unitSystemType)
            ).AddResult(
                ExtractHorizontalAccelStartFx(algorithms, unitSystemType)
            ).AddResult(
                ExtractHorizontalDecelEndFx(algorithms, unitSystemType)
            ).AddResult(
                ExtractHorizontalDecelImpulse(algorithms)
            ).AddResult(
                ExtractHorizontalDecelImpulseAvg(algorithms)
            ).AddResult(
                ExtractHorizontalDecelMaxFx(algorithms, unitSystemType)
            ).AddResult(
                ExtractHorizontalDecelStartFx(algorithms, unitSystemType)
            ).AddResult(
                ExtractIsLeftHanded(algorithms)
            ).AddResult(
                ExtractLoadAvgFz(algorithms, unitSystemType)
            ).AddResult(
                ExtractLoadImpulse(algorithms)
            ).AddResult(
                ExtractLoadMinFz(algorithms, unitSystemType)
            ).AddResult(
                ExtractLoadQualityFx(algorithms)
            ).AddResult(
                ExtractLoadQualityFz(algorithms)
            ).AddResult(
                ExtractLoadStartFz(algorithms, unitSystemType)
            ).AddResult(
                ExtractRfdFx(algorithms, unitSystemType)
            ).AddResult(
                ExtractRfdFz(algorithms, unitSystemType)
            ).AddResult(
                ExtractRfdTorque(algorithms)
            ).AddResult(
                ExtractRotationalAccelMaxTorque(algorithms, unitSystemType)
            ).AddResult(
                ExtractRotationalAccelStartTorque(algorithms, unitSystemType)
            ).AddResult(
                ExtractRotationalDecelEndTorque(algorithms, unitSystemType)
            ).AddResult(
                ExtractRotationalDecelMaxTorque(algorithms, unitSystemType)
            ).AddResult(
                ExtractRotationalDecelStartTorque(algorithms, unitSystemType)
            ).AddResult(
                ExtractSwingEndTime(algorithms, timestamps)
            ).AddResult(
                ExtractTorqueFront(algorithms, timestamps)
            ).AddResult(
                ExtractWeight(algorithms, unitSystemType)
            ).AddResult(
                ExtractTime(timestamps, algorithms.Indexes.EndOfVerticalDrivePhase,
                    AnalysisResultTypeEnum.DriveEndTime)
            ).AddResult(
                ExtractTime(timestamps, algorithms.Indexes.MaximumVerticalDriveForce,
                    AnalysisResultTypeEnum.DriveMaxFzTime)
            ).AddResult(
                ExtractTime(timestamps, algorithms.Indexes.StartOfVerticalDrivePhase,
                    AnalysisResultTypeEnum.DriveStartTime)
            ).AddResult(
                ExtractTime(timestamps, algorithms.Indexes.StartOfBaseballStridePhase,
                    AnalysisResultTypeEnum.FrontFootOffTime)
            ).AddResult(
                ExtractTime(timestamps, algorithms.Indexes.StartOfBaseballSwingInitiationPhase,
                    AnalysisResultTypeEnum.SwingInitiationTime)
            ).AddResult(
                ExtractTime(timestamps, algorithms.Indexes.MaximumHorizontalAccelerationForce,
                    AnalysisResultTypeEnum.HorizontalAccelMinFxTime)
            ).AddResult(
                ExtractTime(timestamps, algorithms.Indexes.StartOfHorizontalAccelerationPhase,
                    AnalysisResultTypeEnum.HorizontalAccelStartFxTime)
            ).AddResult(
                ExtractTime(timestamps, algorithms.Indexes.EndOfHorizontalBrakingPhase,
                    AnalysisResultTypeEnum.HorizontalDecelEndTime)
            ).AddResult(
                ExtractTime(timestamps, algorithms.Indexes.MaximumHorizontalBrakingForce,
                    AnalysisResultTypeEnum.HorizontalDecelMaxFxTime)
            ).AddResult(
                ExtractTime(timestamps, algorithms.Indexes.StartOfHorizontalBrakingPhase,
                    AnalysisResultTypeEnum.HorizontalDecelStartFxTime)
            ).AddResult(
                ExtractTime(timestamps, algorithms.Indexes.MinimumVerticalLoadForce,
                    AnalysisResultTypeEnum.LoadMinFzTime)
            ).AddResult(
                ExtractTime(timestamps, algorithms.Indexes.StartOfVerticalLoadPhase,
                    AnalysisResultTypeEnum.LoadStartTime)
            ).AddResult(
                ExtractTime(timestamps, algorithms.Indexes.MaximumPositiveTorque,
                    AnalysisResultTypeEnum.RotationalAccelMaxTime)
            ).AddResult(
                ExtractTime(timestamps, algorithms.Indexes.StartOfRotationalAccelerationPhase,
                    AnalysisResultTypeEnum.RotationalAccelStartTime)
            ).AddResult(
                ExtractTime(timestamps, algorithms.Indexes.EndOfRotationalDecelerationPhase,
                    AnalysisResultTypeEnum.RotationalDecelEndTime)
            ).AddResult(
                ExtractTime(timestamps, algorithms.Indexes.MaximumNegativeTorque,
                    AnalysisResultTypeEnum.RotationalDecelMaxTime)
            ).AddResult(
                ExtractTime(timestamps, algorithms.Indexes.StartOfRotationalDecelerationPhase,
                    AnalysisResultTypeEnum.RotationalDecelStartTime)
            ).AddResult(
                ExtractTime(timestamps, algorithms.Indexes.TopOfBackswing,
                    AnalysisResultTypeEnum.TopOfBackSwingTime)
            ).AddResult(
                ExtractTime(timestamps, algorithms.Indexes.StartOfVerticalMomentAccelerationPhase,
                    AnalysisResultTypeEnum.VerticalMomentAccelStartTime)
            );
    }

    #endregion

    #region Data Extraction

    /// <summary>
    /// Back-plate Fx taken at the moment of the front plate's maximum Fx, converted from newtons
    /// according to the selected unit system.
    /// </summary>
    private static QuantityStatistic ExtractBackFxAtMaxFrontFx(SwingDualAlgorithms algorithms,
        UnitSystemType unitSystemType) =>
        TorbetroKcsAlgorithmsExtensions.FromForceNewtons(
            algorithms.RearPlateFxAtFrontFxMaxResults,
            AnalysisResultTypeEnum.BackFxAtMaxFrontFx,
            unitSystemType);

    /// <summary>
    /// Reads GolfBackShiftImpulseResult as it stands and stores it under BackShiftImpulse. Impulse
    /// is passed without a unit system.
    /// </summary>
    private static QuantityStatistic ExtractBackShiftImpulse(SwingAlgorithms algorithms) =>
        TorbetroKcsAlgorithmsExtensions.FromImpulseNewtonSeconds(
            algorithms.GolfBackShiftImpulseResult,
            AnalysisResultTypeEnum.BackShiftImpulse);

    /// <summary>
    /// Backswing rate of torque development from GetRateOfTorqueDevMz2. It goes through FromAmount,
    /// so no unit system is applied.
    /// </summary>
    private static QuantityStatistic ExtractBackSwingRfdTorque(SwingAlgorithms algorithms) =>
        TorbetroKcsAlgorithmsExtensions.FromAmount(
            algorithms.GetRateOfTorqueDevMz2(),
            AnalysisResultTypeEnum.BackSwingRfdTorque);

    /// <summary>
    /// The ball-contact time is scaled by 1000 and truncated to int before it goes to ExtractTime,
    /// unlike the other time results, which pass an index. For example, 0.4567 * 1000f is 456.7,
    /// which the cast cuts to 456.
    /// </summary>
    private static QuantityStatistic ExtractBallImpactTime(SwingAlgorithms algorithms, List<TimeSpan> timestamps) =>
        ExtractTime(timestamps,
            (int)(algorithms.GetTimeOfBallContact() * 1000f),
            AnalysisResultTypeEnum.BallImpactTime);

    /// <summary>
    /// Braking ratio, stored as a plain amount with no unit conversion.
    /// </summary>
    private static QuantityStatistic ExtractDecelerationRatio(SwingAlgorithms algorithms) =>
        TorbetroKcsAlgorithmsExtensions.FromAmount(
            algorithms.GetBrakingRatio(),
            AnalysisResultTypeEnum.DecelerationRatio);

    /// <summary>
    /// Downswing rate of torque development reads the Mz1 result property, while the backswing
    /// helper above calls the Mz2 method. Both are unitless amounts here.
    /// </summary>
    private static QuantityStatistic ExtractDownSwingRfdTorque(SwingAlgorithms algorithms) =>
        TorbetroKcsAlgorithmsExtensions.FromAmount(
            algorithms.RateOfTorqueDevResultsMz1,
            AnalysisResultTypeEnum.DownSwingRfdTorque);

    /// <summary>
    /// Average vertical drive force, converted from newtons using the chosen unit system.
    /// </summary>
    private static QuantityStatistic ExtractDriveAvgForce(SwingAlgorithms algorithms, UnitSystemType unitSystemType) =>
        TorbetroKcsAlgorithmsExtensions.FromForceNewtons(
            algorithms.GetDriveAvgForce(),
            AnalysisResultTypeEnum.DriveAvgFz,
            unitSystemType);

    /// <summary>
    /// Force value at the end of the drive phase, read from a results property rather than a getter
    /// method.
    /// </summary>
    private static QuantityStatistic ExtractDriveEndFz(SwingAlgorithms algorithms, UnitSystemType unitSystemType) =>
        TorbetroKcsAlgorithmsExtensions.FromForceNewtons(
            algorithms.EndDrivePhaseResults,
            AnalysisResultTypeEnum.DriveEndFz,
            unitSystemType);

    /// <summary>
    /// Impulse over the drive phase in newton-seconds. No unit system is passed.
    /// </summary>
    private static QuantityStatistic ExtractDriveImpulse(SwingAlgorithms algorithms) =>
        TorbetroKcsAlgorithmsExtensions.FromImpulseNewtonSeconds(
            algorithms.GetDriveImpulse(),
            AnalysisResultTypeEnum.DriveImpulse);

    /// <summary>
    /// Peak vertical force during the drive phase, converted with the chosen unit system.
    /// </summary>
    private static QuantityStatistic ExtractDriveMaxFz(SwingAlgorithms algorithms, UnitSystemType unitSystemType) =>
        TorbetroKcsAlgorithmsExtensions.FromForceNewtons(
            algorithms.GetMaxFzDrive(),
            AnalysisResultTypeEnum.DriveMaxFz,
            unitSystemType);

    /// <summary>
    /// Force value at the start of the drive phase, stored as DriveStartFz.
    /// </summary>
    private static QuantityStatistic ExtractDriveStartFz(SwingAlgorithms algorithms, UnitSystemType unitSystemType) =>
        TorbetroKcsAlgorithmsExtensions.FromForceNewtons(
            algorithms.StartDrivePhaseResults,
            AnalysisResultTypeEnum.DriveStartFz,
            unitSystemType);

    /// <summary>
    /// The three combined-plate maxima differ only in the Axis value handed to
    /// GetCombPlateGlobalMax, so adding another axis follows the same pattern. This one uses
    /// ForceX.
    /// </summary>
    private static QuantityStatistic ExtractForcesAggMaxFx(SwingDualAlgorithms algorithms,
        UnitSystemType unitSystemType) =>
        TorbetroKcsAlgorithmsExtensions.FromForceNewtons(
            algorithms.GetCombPlateGlobalMax(global::KineticCore.AnalysisModel.Axis.ForceX),
            AnalysisResultTypeEnum.ForcesAggMaxFx,
            unitSystemType);

    /// <summary>
    /// Same as the Fx helper but for Axis.ForceY.
    /// </summary>
    private static QuantityStatistic ExtractForcesAggMaxFy(SwingDualAlgorithms algorithms,
        UnitSystemType unitSystemType) =>
        TorbetroKcsAlgorithmsExtensions.FromForceNewtons(
            algorithms.GetCombPlateGlobalMax(global::KineticCore.AnalysisModel.Axis.ForceY),
            AnalysisResultTypeEnum.ForcesAggMaxFy,
            unitSystemType);

    /// <summary>
    /// Same as the Fx helper but for Axis.ForceZ.
    /// </summary>
    private static QuantityStatistic ExtractForcesAggMaxFz(SwingDualAlgorithms algorithms,
        UnitSystemType unitSystemType) =>
        TorbetroKcsAlgorithmsExtensions.FromForceNewtons(
            algorithms.GetCombPlateGlobalMax(global::KineticCore.AnalysisModel.Axis.ForceZ),
            AnalysisResultTypeEnum.ForcesAggMaxFz,
            unitSystemType);

    /// <summary>
    /// Front-plate maxima come from a separate getter per axis rather than an Axis argument. This
    /// one is Fx.
    /// </summary>
    private static QuantityStatistic ExtractForcesFrontMaxFx(SwingAlgorithms algorithms, UnitSystemType unitSystemType) =>
        TorbetroKcsAlgorithmsExtensions.FromForceNewtons(
            algorithms.GetFrontPlateGlobalMaxFx(),
            AnalysisResultTypeEnum.ForcesFrontMaxFx,
            unitSystemType);

    /// <summary>
    /// Front-plate global maximum for Fy, converted from newtons.
    /// </summary>
    private static QuantityStatistic ExtractForcesFrontMaxFy(SwingAlgorithms algorithms, UnitSystemType unitSystemType) =>
        TorbetroKcsAlgorithmsExtensions.FromForceNewtons(
            algorithms.GetFrontPlateGlobalMaxFy(),
            AnalysisResultTypeEnum.ForcesFrontMaxFy,
            unitSystemType);

    /// <summary>
    /// Front-plate global maximum for Fz, converted from newtons.
    /// </summary>
    private static QuantityStatistic ExtractForcesFrontMaxFz(SwingAlgorithms algorithms, UnitSystemType unitSystemType) =>
        TorbetroKcsAlgorithmsExtensions.FromForceNewtons(
            algorithms.GetFrontPlateGlobalMaxFz(),
            AnalysisResultTypeEnum.ForcesFrontMaxFz,
            unitSystemType);

    /// <summary>
    /// Fx efficiency, stored as a unitless amount.
    /// </summary>
    private static QuantityStatistic ExtractFxEfficiency(SwingAlgorithms algorithms) =>
        TorbetroKcsAlgorithmsExtensions.FromAmount(
            algorithms.GetFxEfficiency(),
            AnalysisResultTypeEnum.FxEfficiency);

    /// <summary>
    /// Stored under ImpulseEfficiency, not under a name with Fx in it, so lookups by result type
    /// must use that member.
    /// </summary>
    private static QuantityStatistic ExtractFxImpulseEfficiency(SwingAlgorithms algorithms) =>
        TorbetroKcsAlgorithmsExtensions.FromAmount(
            algorithms.GetFxImpulseEffRatio(),
            AnalysisResultTypeEnum.ImpulseEfficiency);

    /// <summary>
    /// Dual-plate only: horizontal acceleration impulse of the back foot, taken from
    /// SwingDualAlgorithms.
    /// </summary>
    private static QuantityStatistic ExtractHorizontalAccelBackFootImpulse(SwingDualAlgorithms algorithms) =>
        TorbetroKcsAlgorithmsExtensions.FromImpulseNewtonSeconds(
            algorithms.GetBackFootFxAccImpulse(),
            AnalysisResultTypeEnum.HorizontalAccelBackFootImpulse);

    /// <summary>
    /// Total horizontal acceleration impulse, no unit system applied.
    /// </summary>
    private static QuantityStatistic ExtractHorizontalAccelImpulse(SwingAlgorithms algorithms) =>
        TorbetroKcsAlgorithmsExtensions.FromImpulseNewtonSeconds(
            algorithms.GetFxAccelerationImpulse(),
            AnalysisResultTypeEnum.HorizontalAccelImpulse);

    /// <summary>
    /// Average horizontal acceleration impulse, also built with the newton-second impulse helper.
    /// </summary>
    private static QuantityStatistic ExtractHorizontalAccelImpulseAvg(SwingAlgorithms algorithms) =>
        TorbetroKcsAlgorithmsExtensions.FromImpulseNewtonSeconds(
            algorithms.GetFxAccelAvgImpulse(),
            AnalysisResultTypeEnum.HorizontalAccelAvgImpulse);

    /// <summary>
    /// Minimum Fx during horizontal acceleration, converted from newtons.
    /// </summary>
    private static QuantityStatistic ExtractHorizontalAccelMinFx(SwingAlgorithms algorithms, UnitSystemType unitSystemType) =>
        TorbetroKcsAlgorithmsExtensions.FromForceNewtons(
            algorithms.GetMinFxAccel(),
            AnalysisResultTypeEnum.HorizontalAccelMinFx,
            unitSystemType);

    /// <summary>
    /// Fx at the start of horizontal acceleration, read from a results property.
    /// </summary>
    private static QuantityStatistic ExtractHorizontalAccelStartFx(SwingAlgorithms algorithms, UnitSystemType unitSystemType) =>
        TorbetroKcsAlgorithmsExtensions.FromForceNewtons(
            algorithms.StartFxAccelResults,
            AnalysisResultTypeEnum.HorizontalAccelStartFx,
            unitSystemType);

    /// <summary>
    /// Fx at the end of horizontal deceleration, read from a results property.
    /// </summary>
    private static QuantityStatistic ExtractHorizontalDecelEndFx(SwingAlgorithms algorithms,
        UnitSystemType unitSystemType) =>
        TorbetroKcsAlgorithmsExtensions.FromForceNewtons(
            algorithms.EndFxDecelResults,
            AnalysisResultTypeEnum.HorizontalDecelEndFx,
            unitSystemType);

    /// <summary>
    /// Horizontal deceleration impulse under the front foot. It is on the single-plate path and
    /// needs only SwingAlgorithms.
    /// </summary>
    private static QuantityStatistic ExtractHorizontalDecelFrontFootImpulse(SwingAlgorithms algorithms) =>
        TorbetroKcsAlgorithmsExtensions.FromImpulseNewtonSeconds(
            algorithms.GetFrontFootFxDecImpulse(),
            AnalysisResultTypeEnum.HorizontalDecelFrontFootImpulse);

    /// <summary>
    /// Total horizontal deceleration impulse in newton-seconds.
    /// </summary>
    private static QuantityStatistic ExtractHorizontalDecelImpulse(SwingAlgorithms algorithms) =>
        TorbetroKcsAlgorithmsExtensions.FromImpulseNewtonSeconds(
            algorithms.GetFxDecelerationImpulse(),
            AnalysisResultTypeEnum.HorizontalDecelImpulse);

    /// <summary>
    /// Average horizontal deceleration impulse in newton-seconds.
    /// </summary>
    private static QuantityStatistic ExtractHorizontalDecelImpulseAvg(SwingAlgorithms algorithms) =>
        TorbetroKcsAlgorithmsExtensions.FromImpulseNewtonSeconds(
            algorithms.GetFxDecelAvgImpulse(),
            AnalysisResultTypeEnum.HorizontalDecelAvgImpulse);

    /// <summary>
    /// Maximum Fx during horizontal deceleration, converted from newtons.
    /// </summary>
    private static QuantityStatistic ExtractHorizontalDecelMaxFx(SwingAlgorithms algorithms, UnitSystemType unitSystemType) =>
        TorbetroKcsAlgorithmsExtensions.FromForceNewtons(
            algorithms.GetMaxFxDecel(),
            AnalysisResultTypeEnum.HorizontalDecelMaxFx,
            unitSystemType);

    /// <summary>
    /// Fx at the start of horizontal deceleration.
    /// </summary>
    private static QuantityStatistic ExtractHorizontalDecelStartFx(SwingAlgorithms algorithms, UnitSystemType unitSystemType) =>
        TorbetroKcsAlgorithmsExtensions.FromForceNewtons(
            algorithms.StartFxDecelResults,
            AnalysisResultTypeEnum.HorizontalDecelStartFx,
            unitSystemType);

    /// <summary>
    /// The only helper that returns a BaseStatistic with a bool. It negates IsRightHandedSwing, so
    /// a false right-handed flag is stored as IsLeftHanded true.
    /// </summary>
    private static BaseStatistic ExtractIsLeftHanded(SwingAlgorithms algorithms) =>
        new(
            !algorithms.IsRightHandedSwing,
            AnalysisResultTypeEnum.IsLeftHanded);

    /// <summary>
    /// Average vertical force in the load phase, converted from newtons.
    /// </summary>
    private static QuantityStatistic ExtractLoadAvgFz(SwingAlgorithms algorithms, UnitSystemType unitSystemType) =>
        TorbetroKcsAlgorithmsExtensions.FromForceNewtons(
            algorithms.GetLoadAvgForce(),
            AnalysisResultTypeEnum.LoadAvgFz,
            unitSystemType);

    /// <summary>
    /// Load-phase impulse in newton-seconds.
    /// </summary>
    private static QuantityStatistic ExtractLoadImpulse(SwingAlgorithms algorithms) =>
        TorbetroKcsAlgorithmsExtensions.FromImpulseNewtonSeconds(
            algorithms.GetLoadImpulse(),
            AnalysisResultTypeEnum.LoadImpulse);

    /// <summary>
    /// Minimum vertical force in the load phase, converted from newtons.
    /// </summary>
    private static QuantityStatistic ExtractLoadMinFz(SwingAlgorithms algorithms, UnitSystemType unitSystemType) =>
        TorbetroKcsAlgorithmsExtensions.FromForceNewtons(
            algorithms.GetMinFzLoad(),
            AnalysisResultTypeEnum.LoadMinFz,
            unitSystemType);

    /// <summary>
    /// Load quality on the Fx axis, stored as a unitless amount.
    /// </summary>
    private static QuantityStatistic ExtractLoadQualityFx(SwingAlgorithms algorithms) =>
        TorbetroKcsAlgorithmsExtensions.FromAmount(
            algorithms.GetLoadQualityFx(),
            AnalysisResultTypeEnum.LoadQualityFx);

    /// <summary>
    /// Load quality on the Fz axis, stored as a unitless amount.
    /// </summary>
    private static QuantityStatistic ExtractLoadQualityFz(SwingAlgorithms algorithms) =>
        TorbetroKcsAlgorithmsExtensions.FromAmount(
            algorithms.GetLoadQualityFz(),
            AnalysisResultTypeEnum.LoadQualityFz);

    /// <summary>
    /// Vertical force at the start of the load phase, read from a results property.
    /// </summary>
    private static QuantityStatistic ExtractLoadStartFz(SwingAlgorithms algorithms, UnitSystemType unitSystemType) =>
        TorbetroKcsAlgorithmsExtensions.FromForceNewtons(
            algorithms.StartLoadPhaseResults,
            AnalysisResultTypeEnum.LoadStartFz,
            unitSystemType);

    /// <summary>
    /// Rate of force development uses the force-rate helper, so the unit system applies to newtons
    /// per second rather than to plain force.
    /// </summary>
    private static QuantityStatistic ExtractRfdFx(SwingAlgorithms algorithms, UnitSystemType unitSystemType) =>
        TorbetroKcsAlgorithmsExtensions.FromForceRateNewtonsPerSecond(
            algorithms.GetRateOfForceDevFx(),
            AnalysisResultTypeEnum.RfdFx,
            unitSystemType);

    /// <summary>
    /// Vertical rate of force development, converted the same way as Fx.
    /// </summary>
    private static QuantityStatistic ExtractRfdFz(SwingAlgorithms algorithms, UnitSystemType unitSystemType) =>
        TorbetroKcsAlgorithmsExtensions.FromForceRateNewtonsPerSecond(
            algorithms.GetRateOfForceDevFz(),
            AnalysisResultTypeEnum.RfdFz,
            unitSystemType);

    /// <summary>
    /// Torque rate of force development goes through FromAmount, so unlike RfdFx and RfdFz it is
    /// passed no unit system.
    /// </summary>
    private static QuantityStatistic ExtractRfdTorque(SwingAlgorithms algorithms) =>
        TorbetroKcsAlgorithmsExtensions.FromAmount(
            algorithms.GetRateOfForceDevTorque(),
            AnalysisResultTypeEnum.RfdTorque);

    /// <summary>
    /// Torque values use the newton-metre helper with the selected unit system. This one is the
    /// peak rotational acceleration torque.
    /// </summary>
    private static QuantityStatistic ExtractRotationalAccelMaxTorque(SwingAlgorithms algorithms,
        UnitSystemType unitSystemType) =>
        TorbetroKcsAlgorithmsExtensions.FromTorqueNewtonMeters(
            algorithms.GetMaxRotAccTorque(),
            AnalysisResultTypeEnum.RotationalAccelMaxTorque,
            unitSystemType);

    /// <summary>
    /// Torque at the start of rotational acceleration, read from a results property.
    /// </summary>
    private static QuantityStatistic ExtractRotationalAccelStartTorque(SwingAlgorithms algorithms,
        UnitSystemType unitSystemType) =>
        TorbetroKcsAlgorithmsExtensions.FromTorqueNewtonMeters(
            algorithms.StartRotAccResults,
            AnalysisResultTypeEnum.RotationalAccelStartTorque,
            unitSystemType);

    /// <summary>
    /// Torque at the end of rotational deceleration, read from a results property.
    /// </summary>
    private static QuantityStatistic ExtractRotationalDecelEndTorque(SwingAlgorithms algorithms,
        UnitSystemType unitSystemType) =>
        TorbetroKcsAlgorithmsExtensions.FromTorqueNewtonMeters(
            algorithms.EndRotDecResults,
            AnalysisResultTypeEnum.RotationalDecelEndTorque,
            unitSystemType);

    /// <summary>
    /// Peak rotational deceleration torque from its getter, converted from newton-metres.
    /// </summary>
    private static QuantityStatistic ExtractRotationalDecelMaxTorque(SwingAlgorithms algorithms,
        UnitSystemType unitSystemType) =>
        TorbetroKcsAlgorithmsExtensions.FromTorqueNewtonMeters(
            algorithms.GetMaxRotDecTorque(),
            AnalysisResultTypeEnum.RotationalDecelMaxTorque,
            unitSystemType);

    /// <summary>
    /// Torque at the start of rotational deceleration.
    /// </summary>
    private static QuantityStatistic ExtractRotationalDecelStartTorque(SwingAlgorithms algorithms,
        UnitSystemType unitSystemType) =>
        TorbetroKcsAlgorithmsExtensions.FromTorqueNewtonMeters(
            algorithms.StartRotDecResults,
            AnalysisResultTypeEnum.RotationalDecelStartTorque,
            unitSystemType);

    /// <summary>
    /// Like ball impact, the swing-end time is multiplied by 1000 and truncated to int before
    /// ExtractTime. For example, 1.2349 becomes 1234.9 and then 1234.
    /// </summary>
    private static QuantityStatistic ExtractSwingEndTime(SwingAlgorithms algorithms, IReadOnlyList<TimeSpan> timestamps) =>
        ExtractTime(
            timestamps,
            (int)(algorithms.GetTimeEndSwing() * 1000f),
            AnalysisResultTypeEnum.SwingEndTime);

    /// <summary>
    /// Body weight goes through the gravitational-force helper instead of the plain force one,
    /// still with the selected unit system.
    /// </summary>
    private static QuantityStatistic ExtractWeight(SwingAlgorithms algorithms, UnitSystemType unitSystemType) =>
        TorbetroKcsAlgorithmsExtensions.FromGravitationalForce(
            algorithms.GetWeight(),
            AnalysisResultTypeEnum.Weight,
            unitSystemType);

    /// <summary>
    /// X-axis timing ratio, stored as a unitless amount under XAxisTiming.
    /// </summary>
    private static QuantityStatistic ExtractXAxisTimingRatio(SwingAlgorithms algorithms) =>
        TorbetroKcsAlgorithmsExtensions.FromAmount(
            algorithms.GetXAxisTiming(),
            AnalysisResultTypeEnum.XAxisTiming);

    #endregion
}
