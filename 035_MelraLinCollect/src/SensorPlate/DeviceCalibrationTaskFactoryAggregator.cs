/*
 * Runs a zero-level calibration of the sensor plate by asking each factory in an observable list
 * for a calibration task, refusing an unforced run when any task needs user consent, and then
 * awaiting all tasks concurrently. Most exceptions from a device become a per-device error result,
 * so one faulty device does not stop the others. The combined results are then judged as a whole.
 * If all were skipped or all succeeded, the call returns normally; otherwise it throws a
 * load-detected, tare-residual or generic failure exception, checked in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DynamicData;
using MelraLin.Collect.Core.Calibration;
using MelraLin.Collect.Core.PressurePad;
using MotionCatalyst.Logging;

using MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;
using CalibrateZeroLevelResult = MelraLin.MotionCatalyst.DomainModel.Collect.Calibration.CalibrateZeroLevelResult;
using ICalibrationResult = MelraLin.MotionCatalyst.DomainModel.Collect.Calibration.ICalibrationResult;
using AutoAbortedLoadDetectedException = MelraLin.MotionCatalyst.DomainModel.Collect.Calibration.AutoAbortedLoadDetectedException;
using AutoAbortedUnableToDetectLoadException = MelraLin.MotionCatalyst.DomainModel.Collect.Calibration.AutoAbortedUnableToDetectLoadException;
using CalibrationCouldNotStartException = MelraLin.MotionCatalyst.DomainModel.Collect.Calibration.CalibrationCouldNotStartException;
using CalibrationFailedException = MelraLin.MotionCatalyst.DomainModel.Collect.Calibration.CalibrationFailedException;
using ForcedCalibrationUserConsentType = MelraLin.MotionCatalyst.DomainModel.Collect.Calibration.ForcedCalibrationUserConsentType;
using ZeroSetResultType = MelraLin.MotionCatalyst.DomainModel.Collect.Calibration.ZeroSetResultType;

namespace MelraLin.Collect.SensorPlate;

/// <summary>
/// Aggregates all calibration task factories and runs the resulting calibration tasks concurrently.
/// </summary>
public sealed class DeviceCalibrationTaskFactoryAggregator : IDeviceCalibrationTaskFactoryAggregatorModel
{
    /// <summary>
    /// This is read only through Items at call time, so factories added or removed between calls
    /// are picked up by the next calibration.
    /// </summary>
    private readonly IObservableList<IDeviceCalibrationTaskFactory> _calibrationTaskFactoryList;

    public DeviceCalibrationTaskFactoryAggregator(
        IObservableList<IDeviceCalibrationTaskFactory> calibrationTaskFactoryList)
    {
        _calibrationTaskFactoryList = calibrationTaskFactoryList
            ?? throw new ArgumentNullException(nameof(calibrationTaskFactoryList));
    }

    public async Task<CalibrateZeroLevelResult> CalibrateZeroLevelAsync(
        bool forced = false,
        CancellationToken ct = default)
    {
        Log.Collect.Info($"Starting calibration of sensor plate. Is forced: [{forced}]");

        // Wall-clock time is used only for the duration log, so a clock change during calibration
        // skews just that message.
        var startTime = DateTime.Now;
        // ToList builds the tasks once, so the same CalibrationTask instances are logged, checked
        // for strategy and started. Enumerating the lazy Select again would call
        // GetCalibrationTask again and create new tasks.
        var calibrationTasks = _calibrationTaskFactoryList.Items.Select(v =>
            v.GetCalibrationTask(forced)
        ).ToList();

        LogCalibrationTasks(calibrationTasks);

        // An automatic calibration never writes a zero level for a device whose stored
        // level is missing or out of tolerance.
        if (!forced)
        {
            // All device names needing consent are gathered so that one exception can name every
            // one of them, for example both pads when two have no valid stored level. A forced run
            // skips this check entirely.
            var awaiting = calibrationTasks
                .Where(t => t.Strategy == CalibrationStrategy.PerformAutoBlockedRetryWithForcedCalibration)
                .Select(t => t.DeviceName)
                .ToList();

            if (awaiting.Count > 0)
            {
                Log.Collect.Info("Automatic calibration stopped. These devices have no valid stored zero " +
                    "level and need the user to confirm the plate is empty before a forced calibration: [" +
                    string.Join(", ", awaiting) + "]");
                // This is thrown before any task is started, so no device is calibrated while even
                // one still needs consent.
                throw new AutoAbortedUnableToDetectLoadException(
                    ForcedCalibrationUserConsentType.UnableToDetectLoad, awaiting);
            }
        }

        // WhenAll returns results in the order of the input tasks, which is the factory order.
        // Because RunCalibrationTaskAsync converts most exceptions, the await faults only on
        // cancellation or CalibrationFailedException, and in that case no results are checked.
        var results = await Task.WhenAll(
            calibrationTasks.Select(t => RunCalibrationTaskAsync(t, ct))
        ).ConfigureAwait(false);

        // If this throws, the completion log below is skipped.
        ThrowIfAnyCalibrationsFailed(results);

        double sec = (DateTime.Now - startTime).TotalSeconds;
        Log.Collect.Info($"Completed calibration of sensor plate in [{sec:0.##} s].");

        return new CalibrateZeroLevelResult(results);
    }

    /// <summary>
    /// Nothing is released here, and the factory list passed in is not disposed by this class.
    /// </summary>
    public void Dispose()
    {
    }

    /// <summary>
    /// Awaits the calibration task, converting the exceptions of a device that could not be
    /// calibrated (one not yet initialized, one that never replied, ...) into a device error
    /// result, so a single such device does not abort the calibration of the whole plate.
    /// </summary>
    private static async Task<ICalibrationResult> RunCalibrationTaskAsync(
        CalibrationTask task, CancellationToken ct)
    {
        // The specific catches log at different levels (Warn or Info), but they all produce the
        // same device error result.
        try
        {
            return await task.StartAsync(ct).ConfigureAwait(false);
        }
        catch (CalibrationCouldNotStartException ex)
        {
            Log.Collect.Warn(ex, $"Calibration could not start for {task.DeviceName}.");
            return new CalibrationResultDeviceError(task.DeviceGroup, task.DeviceTypeName);
        }
        catch (PressurePadPortSetupAbortedException ex)
        {
            Log.Collect.Info($"Calibration could not start for {task.DeviceName}. {ex.Message}");
            return new CalibrationResultDeviceError(task.DeviceGroup, task.DeviceTypeName);
        }
        catch (PressurePadConnectNoReplyException ex)
        {
            Log.Collect.Info($"Calibration could not start for {task.DeviceName}. {ex.Message}");
            return new CalibrationResultDeviceError(task.DeviceGroup, task.DeviceTypeName);
        }
        catch (PressurePadNotInitializedException ex)
        {
            Log.Collect.Warn($"Calibration could not start for {task.DeviceName}. {ex.Message}");
            return new CalibrationResultDeviceError(task.DeviceGroup, task.DeviceTypeName);
        }
        catch (Exception ex) when (ex is not OperationCanceledException && ex is not CalibrationFailedException)
        {
            // The filter lets OperationCanceledException and CalibrationFailedException escape, so
            // a cancellation ends the whole plate run instead of becoming a device error. Any
            // other exception is logged in full and turned into a device error.
            Log.Collect.Error(ex, $"Calibration failed for {task.DeviceName}.");
            return new CalibrationResultDeviceError(task.DeviceGroup, task.DeviceTypeName);
        }
    }

    private void LogCalibrationTasks(IEnumerable<CalibrationTask> calibrationTasks)
    {
        Log.Collect.Debug("Calibration tasks to be run:");
        // Numbering starts at 1 so the debug lines read #1, #2 and so on.
        var taskCounter = 1;

        foreach (var task in calibrationTasks)
        {
            Log.Collect.Debug($"#{taskCounter++}: {task}");
        }
    }

    private void ThrowIfAnyCalibrationsFailed(IReadOnlyList<ICalibrationResult> results)
    {
        // With an empty results array, because there are no factories, the All checks below are
        // true, so the skipped branch returns normally.
        var statuses = string.Join("\n", results.Select(r => r.ToString()));

        // All skipped by the user — there is nothing to set, so do not report a failure.
        if (results.All(r => r.ResultType == ZeroSetResultType.Skipped))
        {
            Log.Collect.Info("Skipped calibration for all devices.");
            return;
        }

        // This is reached only when at least one result is not Skipped. A mix of skipped and other
        // results passes only if every result reports IsSuccess.
        if (results.All(r => r.IsSuccess))
        {
            Log.Collect.Info("All calibrations succesful:");
            foreach (var result in results)
            {
                Log.Collect.Debug($"Calibration result success: {result}");
            }
        }
        else
        {
            // A measured load blocks the calibration; the dedicated exception reports it
            // instead of a generic failure.
            foreach (var result in results)
            {
                // A detected load takes priority over a tare residual: if one device reports a
                // load and another a residual, this exception wins. Only the first matching result
                // is logged, but the exception carries all results.
                if (result.ResultType == ZeroSetResultType.FailedLoadDetectedByConstraints)
                {
                    Log.Collect.Warn($"Load detected: {result}");
                    throw new AutoAbortedLoadDetectedException(results, null);
                }
            }

            // A hardware tare that completed yet left a residual load — name the real cause
            // instead of the generic failure.
            foreach (var result in results)
            {
                // This check runs only when no result reported a detected load.
                if (result.ResultType == ZeroSetResultType.FailedTareResidualExceedsTolerance)
                {
                    Log.Collect.Warn($"Hardware tare did not zero the plate: {result}");
                    throw new TareResidualExceedsToleranceException(results);
                }
            }

            Log.Collect.Warn("Calibration failed for one or more devices:");
            foreach (var result in results)
            {
                Log.Collect.Debug($"Calibration result failed: {result}");
            }

            // For example, two devices give "Failed with statuses:" followed by each result's
            // ToString text on its own line.
            var exceptionMessage = "Failed with statuses:\n" + statuses;

            // This is reached when at least one result failed for some other reason, such as a
            // device error produced by RunCalibrationTaskAsync.
            throw new CalibrationFailedException(results, exceptionMessage);
        }
    }
}
