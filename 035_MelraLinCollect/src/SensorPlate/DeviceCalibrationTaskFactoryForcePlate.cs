/*
 * Builds the calibration task for one force plate. It first picks a strategy from the plate's
 * enabled and connected state, its zero level method, how fresh its stored zero level is, and the
 * forced flag. When the task runs, a zero-set helper is created for that run and does the
 * measurement. Without a hardware tare callback, a successful measurement is stored on the device.
 * With one, the tare runs after a successful measurement, a second forced measurement checks the
 * vertical residual, and only a residual within tolerance stores the empty zero frame. No path
 * here writes a stored zero level after a failure.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

using MelraLin.Collect.Core.Calibration;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Devices;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;
using MotionCatalyst.Logging;
using TelnoRen.Collect.HardwareVersions;
using TelnoRen.Model.Interfaces.Station;

using UnitsNet;
using ICalibrationResult = MelraLin.MotionCatalyst.DomainModel.Collect.Calibration.ICalibrationResult;
using ZeroSetResultType = MelraLin.MotionCatalyst.DomainModel.Collect.Calibration.ZeroSetResultType;
using DeviceType = MelraLin.MotionCatalyst.DomainModel.Collect.DeviceType;

namespace MelraLin.Collect.SensorPlate;

/// <summary>Creates calibration tasks for one force plate device.</summary>
public sealed class DeviceCalibrationTaskFactoryForcePlate : DeviceCalibrationTaskFactoryBase
{
    /// <summary>
    /// Limit on the post-tare vertical residual, checked by absolute value: -2.5 kg fails and 1.9
    /// kg passes.
    /// </summary>
    private const double MaxPostTareLoadKilograms = 2.0;
    private readonly IForcePlateDevice _forcePlateDevice;
    private readonly Func<IForcePlateZeroSetHelper> _zeroSetHelperFactory;
    /// <summary>
    /// When this is null, CalibrateForcePlateAsync stores the measured zero level directly and
    /// never runs the residual check.
    /// </summary>
    private readonly Func<CancellationToken, Task<bool>>? _hardwareTareFunc;

    /// <summary>Initializes a new instance of <see cref="DeviceCalibrationTaskFactoryForcePlate"/>.</summary>
    public DeviceCalibrationTaskFactoryForcePlate(
        IForcePlateDevice forcePlateDevice,
        Func<IForcePlateZeroSetHelper> zeroSetHelperFactory,
        Func<CancellationToken, Task<bool>>? hardwareTareFunc = null)
    {
        _forcePlateDevice = forcePlateDevice ?? throw new ArgumentNullException(nameof(forcePlateDevice));
        _zeroSetHelperFactory = zeroSetHelperFactory ?? throw new ArgumentNullException(nameof(zeroSetHelperFactory));
        // A null tare function is allowed and selects the path without a hardware tare.
        _hardwareTareFunc = hardwareTareFunc;
    }

    /// <inheritdoc />
    public override CalibrationTask GetCalibrationTask(bool forced)
    {
        // A None plate gets a task that never touches the device and always reports
        // Skipped, with a null friendly name.
        if (_forcePlateDevice.Identifier.Type == ForcePlateDeviceType.None)
        {
            // A single result instance is built here and returned by every run of the skip task.
            ICalibrationResult skipResult = new CalibrationResultForcePlate(
                deviceId: _forcePlateDevice.Identifier,
                ZeroSetResultType.Skipped,
                measuredZeroLevel: null);

            // The run delegate ignores its cancellation token and completes synchronously.
            return new CalibrationTask(
                strategy: CalibrationStrategy.Skip,
                deviceGroup: DeviceType.ForcePlate,
                deviceType: null,
                deviceId: null,
                runCalibrationTask: _ => Task.FromResult(skipResult));
        }

        // The stored zero level is read once, when the task is built, and captured by the run
        // delegate. A level the device stores later is not seen by this task.
        IZeroLevelInfo? storedZeroLevel = _forcePlateDevice.TryGetStoredZeroLevel();
        CalibrationStrategy strategy = GetForcePlateCalibrationStrategy(_forcePlateDevice, storedZeroLevel, forced);

        // The stored level must be a ForcePlateZeroLevelInfo or null, because the explicit cast in
        // the delegate runs when the task runs.
        return new CalibrationTask(
            strategy: strategy,
            deviceGroup: DeviceType.ForcePlate,
            deviceType: _forcePlateDevice.Identifier.Type.ToString(),
            deviceId: _forcePlateDevice.Identifier.Identifier,
            runCalibrationTask: TrackedRun(ct => CalibrateForcePlateAsync((ForcePlateZeroLevelInfo?)storedZeroLevel, strategy, ct)));
    }

    private static CalibrationStrategy GetForcePlateCalibrationStrategy(
        IForcePlateDevice forcePlateDevice,
        IZeroLevelInfo? storedZeroLevel,
        bool forced)
    {
        // A disabled or disconnected plate is never calibrated, whatever its zero level method or
        // the forced flag.
        if (!forcePlateDevice.IsEnabled || !forcePlateDevice.IsConnected)
        {
            Log.Collect.Debug($"Skipping force plate. Enabled [{forcePlateDevice.IsEnabled}], connected [{forcePlateDevice.IsConnected}].");
            return CalibrationStrategy.Skip;
        }

        ZeroLevelMethod zeroLevelMethod = forcePlateDevice.ZeroLevelMethod;
        // A null stored zero level counts as not fresh, so a plate without one falls through to
        // PerformAutoBlockedRetryWithForcedCalibration unless a forced run was requested.
        bool hasFreshZeroLevel = storedZeroLevel != null
            && ZeroSetHelper2.IsZeroLevelFresh(storedZeroLevel.LastEditedUtc);
        // This is computed before the Skip and forced checks but only decides the outcome once
        // both of those have passed.
        bool missingValidCalibration = IsMissingValidCalibration(zeroLevelMethod, hasFreshZeroLevel);

        // The checks run in a fixed order: disabled or disconnected first, then
        // ZeroLevelMethod.Skip, then forced, then missing calibration. Because of this order, Skip
        // wins over a forced request.
        if (zeroLevelMethod == ZeroLevelMethod.Skip)
        {
            Log.Collect.Warn("Skip calibration, because force plate device has ZeroLevelMethod.Skip.");
            return CalibrationStrategy.Skip;
        }

        if (forced)
        {
            Log.Collect.Debug("Use forced calibration, requested by caller.");
            return CalibrationStrategy.PerformForcedCalibration;
        }

        if (missingValidCalibration)
        {
            Log.Collect.Info(DescribeMissingValidCalibration(
                forcePlateDevice.Identifier, storedZeroLevel, TimeProvider.System.GetUtcNow().UtcDateTime));
            // A plate with no stored zero level, or one older than the freshness limit, lands here
            // unless the method or forced flag decided first, provided IsMissingValidCalibration
            // reports it as missing for that method.
            return CalibrationStrategy.PerformAutoBlockedRetryWithForcedCalibration;
        }

        Log.Collect.Debug("Use automatic calibration. Found a valid calibration to help detect if there is any load on the plate.");
        return CalibrationStrategy.PerformAutoCalibration;
    }

    /// <summary>
    /// Builds the user-facing explanation of why a plate without a valid calibration stops at the load check.
    /// </summary>
    internal static string DescribeMissingValidCalibration(
        ForcePlateIdentifier identifier,
        IZeroLevelInfo? storedZeroLevel,
        DateTime nowUtc)
    {
        // The cast truncates, so a threshold of 7.9 days would be reported as 7.
        int freshnessThresholdDays = (int)CalibrationConstants.FreshnessThreshold.TotalDays;
        // The age is rounded when formatted with zero decimals, so a 10.6-day-old level reads "11
        // days old". LastEditedUtc is normalized with ToUniversalTime before subtracting.
        string reason = storedZeroLevel == null
            ? "has no stored zero level"
            : $"has a zero level that is {(nowUtc - storedZeroLevel.LastEditedUtc.ToUniversalTime()).TotalDays:0} days old; " +
              $"the limit is {freshnessThresholdDays} days";
        return $"Force plate {identifier.Type} [{identifier.Identifier}] {reason}. " +
               "Load on the plate cannot be detected without one, so automatic " +
               "calibration stops until the user confirms the plate is empty. The user is asked when capture starts.";
    }

    private async Task<ICalibrationResult> CalibrateForcePlateAsync(
        ForcePlateZeroLevelInfo? storedZeroLevel,
        CalibrationStrategy strategy,
        CancellationToken ct)
    {
        // This is null when the plate has no stored zero level; CalibrateDeviceAsync then receives
        // no original frame.
        RawForceZeroFrame? originalZeroLevel = storedZeroLevel?.ZeroData;

        // The helper is disposed when this block ends, before the residual measurement creates its
        // own helper.
        using (var zeroSetHelper = _zeroSetHelperFactory())
        {
            CalibrationResultInfo<RawForceZeroFrame> calibrationResult =
                await CalibrateDeviceAsync(zeroSetHelper, originalZeroLevel, strategy, ct)
                    .ConfigureAwait(continueOnCapturedContext: false);

            // On failure, the measured level is reported as-is and nothing is stored or tared.
            if (!calibrationResult.Success)
            {
                return new CalibrationResultForcePlate(_forcePlateDevice.Identifier, calibrationResult.Type, calibrationResult.MeasuredZeroLevel);
            }

            // Without a hardware tare the measured zero level is stored for the device.
            // With a hardware tare the tare is written first and the residual is measured afterwards.
            if (_hardwareTareFunc == null)
            {
                _forcePlateDevice.SetStoredZeroLevelForDevice(calibrationResult.MeasuredZeroLevel);
                return new CalibrationResultForcePlate(_forcePlateDevice.Identifier, calibrationResult.Type, calibrationResult.MeasuredZeroLevel);
            }

            // The tare is attempted only after the zero-set measurement has succeeded, and it uses
            // the same cancellation token.
            bool tareSuccess = await _hardwareTareFunc.Invoke(ct).ConfigureAwait(continueOnCapturedContext: false);
            if (!tareSuccess)
            {
                Log.Collect.Warn("Hardware tare failed after zero-set measurement passed.");
                // A failed tare reports FailedDeviceError with no measured level, discarding the
                // successful measurement.
                return new CalibrationResultForcePlate(_forcePlateDevice.Identifier, ZeroSetResultType.FailedDeviceError, null);
            }
        }

        // This runs after the first helper has been disposed, so the two helpers never overlap.
        return await MeasureAndVerifyTareResidualAsync(ct).ConfigureAwait(continueOnCapturedContext: false);
    }

    private async Task<ICalibrationResult> MeasureAndVerifyTareResidualAsync(CancellationToken ct)
    {
        ForcePlateIdentifier identifier = _forcePlateDevice.Identifier;

        using var residualHelper = _zeroSetHelperFactory();
        // The measurement is forced and has no original frame, so it does not depend on the
        // pre-tare stored level.
        var residualResult = await CalibrateDeviceAsync<RawForceZeroFrame>(
                residualHelper, null, CalibrationStrategy.PerformForcedCalibration, ct)
            .ConfigureAwait(continueOnCapturedContext: false);

        // If the residual measurement fails, its failure type is passed through and no zero level
        // is stored.
        if (!residualResult.Success)
        {
            Log.Collect.Warn($"Could not verify hardware tare for '{identifier}' [{residualResult.Type}].");
            return new CalibrationResultForcePlate(identifier, residualResult.Type, null);
        }

        // The hardware tare has been applied by the firmware, so the vertical axis should now read about zero.
        // A residual above the tolerance is a verification failure and the stored zero level is left unchanged.
        double residualKilograms = Force.FromNewtons(((RawForceSample)residualResult.MeasuredZeroLevel)[2]).KilogramsForce;

        // Index 2 of the sample is the vertical force in newtons, converted to kilogram-force. For
        // example, 24.5 N is about 2.5 kgf, which exceeds 2.0 and fails.
        if (Math.Abs(residualKilograms) > MaxPostTareLoadKilograms)
        {
            Log.Collect.Warn($"Hardware tare left a residual vertical force of {residualKilograms:0.0} kg on '{identifier}', " +
                $"exceeding the {MaxPostTareLoadKilograms} kg tolerance.");
            // The residual in kilograms travels with the failure result so callers can report how
            // far off the tare was.
            return new CalibrationResultForcePlate(
                identifier,
                ZeroSetResultType.FailedTareResidualExceedsTolerance,
                residualResult.MeasuredZeroLevel) { TareResidualKilograms = residualKilograms };
        }

        Log.Collect.Debug($"Hardware tare verified for '{identifier}': residual vertical force {residualKilograms:0.00} kg " +
            "(within tolerance).");

        // After a verified tare the firmware already compensates for the load, so the stored zero
        // is the empty frame rather than the measured residual.
        _forcePlateDevice.SetStoredZeroLevelForDevice(RawForceZeroFrame.EmptyZeroForV2);
        return new CalibrationResultForcePlate(identifier, ZeroSetResultType.OK, RawForceZeroFrame.EmptyZeroForV2);
    }
}
