/*
 * Builds the single calibration task for one pressure pad and runs it. GetCalibrationTask returns
 * a Skip task with a prebuilt skipped result when the device is disabled or disconnected.
 * Otherwise it reads the stored zero level once, picks a strategy from it and the forced flag, and
 * wraps CalibratePressurePadAsync in TrackedRun. Each run makes its own zero set helper, hands it
 * to CalibrateDeviceAsync and disposes it afterwards. A successful run that measured a zero level
 * has it rounded to integers, set as the device baseline and saved to disk.
 */
using MelraLin.Collect.Core.Calibration;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.PressurePad;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using TelnoRen.Installation.Info;
using System;
using System.Threading;
using System.Threading.Tasks;
using ICalibrationResult = MelraLin.MotionCatalyst.DomainModel.Collect.Calibration.ICalibrationResult;
using ZeroSetResultType = MelraLin.MotionCatalyst.DomainModel.Collect.Calibration.ZeroSetResultType;
using DeviceType = MelraLin.MotionCatalyst.DomainModel.Collect.DeviceType;

namespace MelraLin.Collect.SensorPlate;

public sealed class DeviceCalibrationTaskFactoryPressurePad : DeviceCalibrationTaskFactoryBase
{
    private readonly IPressurePadDevice _pressurePadDevice;
    /// <summary>
    /// Invoked once per run, so each run works with a new helper that it disposes itself.
    /// </summary>
    private readonly Func<IPressurePadZeroSetHelper> _zeroSetHelperFactory;
    private readonly IApplicationPaths _applicationPaths;

    public DeviceCalibrationTaskFactoryPressurePad(
        IPressurePadDevice pressurePadDevice,
        Func<IPressurePadZeroSetHelper> zeroSetHelperFactory,
        IApplicationPaths applicationPaths)
    {
        _pressurePadDevice = pressurePadDevice ?? throw new ArgumentNullException(nameof(pressurePadDevice));
        _zeroSetHelperFactory = zeroSetHelperFactory ?? throw new ArgumentNullException(nameof(zeroSetHelperFactory));
        _applicationPaths = applicationPaths ?? throw new ArgumentNullException(nameof(applicationPaths));
    }

    /// <summary>
    /// The forced flag is used only in DetermineCalibrationStrategy, and only when the device is
    /// not set to ZeroLevelMethod.Skip.
    /// </summary>
    public override CalibrationTask GetCalibrationTask(bool forced)
    {
        var deviceId = _pressurePadDevice.Identifier;

        // If the device is disabled or not connected, always skip calibration — no wait needed.
        if (!_pressurePadDevice.IsEnabled || !_pressurePadDevice.IsConnected)
        {
            // Built once per call, so every run of the returned task yields this same instance
            // with no zero level and without going through TrackedRun.
            Core.PressurePad.CalibrationResultPressurePad skipResult =
                new(_pressurePadDevice.Identifier, ZeroSetResultType.Skipped, null);

            return new CalibrationTask(
                strategy: CalibrationStrategy.Skip,
                deviceGroup: DeviceType.PressurePad,
                deviceType: _pressurePadDevice.Identifier.Type.ToString(),
                deviceId: _pressurePadDevice.Identifier.Identifier,
                runCalibrationTask: _ => Task.FromResult<ICalibrationResult>(skipResult));
        }

        // Load stored zero level information
        var storedZeroLevel = LoadStoredZeroLevel();

        // Determine calibration strategy based on context
        var strategy = DetermineCalibrationStrategy(_pressurePadDevice, storedZeroLevel, forced);

        // A Skip strategy here can only come from ZeroLevelMethod.Skip, because disabled or
        // disconnected devices were already handled above.
        Log.Collect.Info(
            strategy == CalibrationStrategy.Skip
                ? $"Skipping calibration for pressure pad {deviceId.Identifier} - stored calibration is valid"
                : $"Scheduling calibration for pressure pad {deviceId.Identifier} using strategy: {strategy} (forced calibration - no automatic zero set)");

        // Return a single task per device - the strategies handle internal attempt/retry logic
        return new CalibrationTask(
            strategy: strategy,
            deviceGroup: DeviceType.PressurePad,
            deviceType: deviceId.Type.ToString(),
            deviceId: deviceId.Identifier,
            runCalibrationTask: TrackedRun((CancellationToken ct) => CalibratePressurePadAsync(storedZeroLevel, deviceId, strategy, ct))
        );
    }

    /// <summary>
    /// The checks run in a fixed order, so ZeroLevelMethod.Skip wins even over forced=true. For
    /// example, forced=false with stored zero data that IsZeroLevelFresh rejects gives
    /// PerformAutoBlockedRetryWithForcedCalibration, while the same data judged fresh gives
    /// PerformAutoCalibration.
    /// </summary>
    private static CalibrationStrategy DetermineCalibrationStrategy(
        IPressurePadDevice pressurePadDevice,
        PressurePadZeroLevelInfo? storedZeroLevel,
        bool forced)
    {
        // If device implements IHardwareDeviceCalibrate and ZeroLevelMethod is Skip, always skip calibration
        if (pressurePadDevice is IHardwareDeviceCalibrate calibrateCapable &&
            calibrateCapable.ZeroLevelMethod == ZeroLevelMethod.Skip)
        {
            Log.Collect.Debug("Skipping calibration for pressure pad device with ZeroLevelMethod.Skip.");
            return CalibrationStrategy.Skip;
        }

        // Check if device is enabled and connected first
        if (!pressurePadDevice.IsEnabled || !pressurePadDevice.IsConnected)
        {
            Log.Collect.Debug($"Skipping pressure pad. Enabled [{pressurePadDevice.IsEnabled}], connected [{pressurePadDevice.IsConnected}].");
            return CalibrationStrategy.Skip;
        }

        // Check if we have a valid stored zero level
        bool hasValidStoredCalibration = storedZeroLevel?.ZeroData != null &&
                                        ZeroSetHelper2.IsZeroLevelFresh(storedZeroLevel.LastEditedUtc);
        // Reports only whether zero data exists, not whether it is fresh.
        Log.Collect.Debug($"Determining calibration strategy for pressure pad: forced={forced}, hasStoredZeroLevel={storedZeroLevel?.ZeroData != null}");

        // If forced, force a new zero set
        if (forced)
        {
            Log.Collect.Trace("Using PerformForcedCalibration strategy due to forced=true");
            return CalibrationStrategy.PerformForcedCalibration;
        }

        if (hasValidStoredCalibration)
        {
            // Use stored valid calibration - sensors don't need zeroing
            Log.Collect.Trace("Using PerformAutoCalibration strategy due to valid stored calibration");
            return CalibrationStrategy.PerformAutoCalibration;
        }

        // No valid stored calibration - perform auto blocked retry with forced calibration
        Log.Collect.Trace("Using PerformAutoBlockedRetryWithForcedCalibration strategy - no valid calibration found");
        return CalibrationStrategy.PerformAutoBlockedRetryWithForcedCalibration;
    }

    /// <summary>
    /// Returns null when loading throws or when the stored object is not a
    /// PressurePadZeroLevelInfo. Both cases lead to the strategy used when no valid calibration is
    /// stored.
    /// </summary>
    private PressurePadZeroLevelInfo? LoadStoredZeroLevel()
    {
        try
        {
            // If device supports IHardwareDeviceCalibrate, use its stored zero level
            if (_pressurePadDevice is IHardwareDeviceCalibrate calibrateCapable)
            {
                return calibrateCapable.TryGetStoredZeroLevel() as PressurePadZeroLevelInfo;
            }

            // Reached only by devices that do not implement IHardwareDeviceCalibrate.
            string basePath = PressurePadZeroSetSerializer.GetDefaultZeroSetBasePath(_applicationPaths);

            return _pressurePadDevice.ZeroSetCapture.TryGetStoredZeroLevelInfo(basePath);
        }
        catch (Exception ex)
        {
            Log.Collect.Debug(ex, $"Could not load stored zero level for pressure pad {_pressurePadDevice.Identifier}");
        }

        return null;
    }

    private async Task<ICalibrationResult> CalibratePressurePadAsync(
        PressurePadZeroLevelInfo? storedZeroLevel,
        PressurePadIdentifier deviceId,
        CalibrationStrategy strategy,
        CancellationToken ct)
    {
        // Use the helper to perform calibration
        var zeroData = storedZeroLevel?.ZeroData;
        // The finally block disposes the helper on success, failure and cancellation alike; the
        // null-conditional call also copes with a factory that returns null.
        var zeroSetHelper = _zeroSetHelperFactory();
        try
        {
            CalibrationResultInfo<PressurePadZeroFrame> result = await CalibrateDeviceAsync(
                zeroSetHelper,
                zeroData,
                strategy,
                ct).ConfigureAwait(false);

            // A success without a measured zero level stores nothing, yet is still returned with
            // its result type.
            if (result.Success)
            {
                if (result.MeasuredZeroLevel != null)
                {
                    // Store the new calibration result
                    try
                    {
                        StoreCalibrationResult(deviceId, result.MeasuredZeroLevel);
                        Log.Collect.Info($"Pressure pad calibration completed successfully for device {deviceId.Identifier}");
                    }
                    catch (Exception ex)
                    {
                        Log.Collect.Error(ex, $"Failed to store calibration result for pressure pad {deviceId.Identifier}");
                        // A storage failure ends the run with an exception instead of a result, so
                        // the caller does not receive a success the device never kept.
                        throw; // Re-throw to maintain error handling behavior
                    }
                }
            }
            else
            {
                // Skipped is reported at Info level, and every other unsuccessful type is reported
                // as a warning.
                if (result.Type == ZeroSetResultType.Skipped)
                {
                    Log.Collect.Info($"Pressure pad calibration skipped for device {deviceId.Identifier}");
                }
                else
                {
                    Log.Collect.Warn($"Pressure pad calibration failed for device {deviceId.Identifier}: {result.Type}");
                }
            }

            // Return calibration result with appropriate success flag and result type
            return new Core.PressurePad.CalibrationResultPressurePad(deviceId, result.Type, result.MeasuredZeroLevel);
        }
        finally
        {
            zeroSetHelper?.Dispose();
        }
    }

    private void StoreCalibrationResult(PressurePadIdentifier deviceId, PressurePadZeroFrame zeroLevel)
    {
        try
        {
            // Math.Round without a midpoint mode rounds halves to the even neighbour, so 2.5
            // becomes 2, 3.5 becomes 4 and -1.5 becomes -2.
            int[,] zeroSetAsInt = zeroLevel.Array.ConvertAll(v => (int)Math.Round(v));
            // Only the concrete PressurePadDevice gets its baseline set and saved. Other
            // implementations log a warning, and the run still returns the measured result.
            if (_pressurePadDevice is PressurePad.PressurePadDevice pressurePadDevice)
            {
                // Update the device's calibration baseline
                pressurePadDevice.SetCalibrationBaseline(zeroSetAsInt);
                Log.Collect.Info($"Calibration result stored in pressure pad device {deviceId.Identifier}");

                // Save to disk
                string? savedFilePath = pressurePadDevice.ZeroSetCapture.SaveZeroSetBaseline(captureMetadata: $"Calibration from settings menu");
                // A null path is treated as a failed save; it is logged, but the stored baseline
                // stays and no exception is raised.
                if (savedFilePath != null)
                {
                    Log.Collect.Info($"Calibration result saved to disk: {savedFilePath}");
                }
                else
                {
                    Log.Collect.Warn($"Failed to save calibration result to disk for device {deviceId.Identifier}");
                }
            }
            else
            {
                Log.Collect.Warn($"Device {deviceId.Identifier} does not support calibration baseline storage");
            }

            // Log the result for debugging
            Log.Collect.Debug($"Calibration result processed for pressure pad {deviceId.Identifier}: {zeroLevel}");
        }
        catch (Exception ex)
        {
            Log.Collect.Error(ex, $"Failed to store calibration result for pressure pad {deviceId.Identifier}");
            // Rethrown to CalibratePressurePadAsync, whose own handler logs and rethrows it again.
            throw;
        }
    }
}
