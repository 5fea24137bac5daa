/*
 * Runs zero-level calibration for every device calibration task factory in an observable list and
 * turns the combined results into either a result object or an exception. CalibrateZeroLevelAsync
 * asks each factory for a task and logs the tasks. Unless forcing, it stops when any task needs
 * user consent. It then starts all tasks concurrently and waits for all of them.
 * ThrowIfAnyCalibrationsFailed sorts the results: all skipped or all successful returns normally,
 * any detected load throws its own exception, and anything else throws a general failure. A
 * precision clock times the run for the completion log and is released on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DynamicData;
using MelraLin.Collect.Core.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;
using MelraLin.Win32.Time;
using TelnoRen.Services.Logging;

namespace MelraLin.Collect.SensorPlate
{
    public class DeviceCalibrationTaskFactoryAggregatorModel : IDeviceCalibrationTaskFactoryAggregatorModel
    {
        private readonly IObservableList<IDeviceCalibrationTaskFactory> _calibrationTaskFactoryList;

        /// <summary>
        /// Not readonly because Dispose disposes it and then sets it to null.
        /// </summary>
        private PrecisionClockTickCount _clock;

        public DeviceCalibrationTaskFactoryAggregatorModel(
            IObservableList<IDeviceCalibrationTaskFactory> calibrationTaskFactoryList)
        {
            _calibrationTaskFactoryList = calibrationTaskFactoryList ??
                                          throw new ArgumentNullException(nameof(calibrationTaskFactoryList));
            _clock = new PrecisionClockTickCount();
        }

        public async Task<CalibrateZeroLevelResult> CalibrateZeroLevelAsync(bool forced = false, CancellationToken ct = default)
        {
            Log.Collect.Info(
                $"{nameof(DeviceCalibrationTaskFactoryAggregatorModel)}.{nameof(CalibrateZeroLevelAsync)}(): Starting calibration of sensor plate. Is forced: [{forced}]");
            var startTime = _clock.GetTimeSpan();
            // Takes a snapshot of the factories present at this moment, and each factory receives
            // the forced flag when it builds its task.
            var calibratableDevices = _calibrationTaskFactoryList.Items
                .Select(v => v.GetCalibrationTask(forced))
                .ToList();

            LogCalibrationTasks(calibratableDevices);

            // Without forcing, a single task with the forced-retry strategy aborts the whole run
            // before any task starts. With forced true, this check is skipped.
            if (!forced)
            {
                if (calibratableDevices.Any(t => t.Strategy == CalibrationStrategy.PerformAutoBlockedRetryWithForcedCalibration))
                {
                    Log.Collect.Warn($"{nameof(DeviceCalibrationTaskFactoryAggregatorModel)}.{nameof(CalibrateZeroLevelAsync)}(): " +
                                "Aborting, at least one task requires user consent to continue.");
                    throw new AutoAbortedUnableToDetectLoadException(ForcedCalibrationUserConsentType.UnableToDetectLoad);
                }
            }

            // WhenAll keeps the results in task order. If any task throws, the exception surfaces
            // here and the result checks below never run.
            var results =
                await Task.WhenAll(calibratableDevices.Select(t => t.StartAsync(ct)))
                    .ConfigureAwait(false);

            // Throws on failure, so the elapsed-time log and the returned result only follow a
            // passing or fully skipped run.
            ThrowIfAnyCalibrationsFailed(results);

            var elapsed = _clock.GetTimeSpan() - startTime;
            Log.Collect.Info(
                $"{nameof(DeviceCalibrationTaskFactoryAggregatorModel)}.{nameof(CalibrateZeroLevelAsync)}(): Completed calibration of sensor plate in [{elapsed.TotalSeconds:0.##} s].");

            return new CalibrateZeroLevelResult(results);
        }

        public void Dispose()
        {
            _clock?.Dispose();
            _clock = null;
        }

        private void LogCalibrationTasks(IEnumerable<CalibrationTask> calibrationTasks)
        {
            Log.Collect.Debug($"{nameof(DeviceCalibrationTaskFactoryAggregatorModel)}.{nameof(LogCalibrationTasks)}(): Calibration tasks to be run:");
            var taskCounter = 1;

            foreach (var calibrateZeroSensorsTask in calibrationTasks)
            {
                Log.Collect.Debug($"{nameof(DeviceCalibrationTaskFactoryAggregatorModel)}.{nameof(LogCalibrationTasks)}(): #{taskCounter++}: {calibrateZeroSensorsTask}");
            }
        }

        private void ThrowIfAnyCalibrationsFailed(IReadOnlyList<ICalibrationResult> results)
        {
            // Built up front but only used in the message of the general failure exception.
            var failureStatusList = string.Join("\n", results.Select(r => r.ToString()));

            // Checked before success, so a run where every device skipped returns quietly. An
            // empty result list also matches here, because All is true for no elements.
            if (results.All(r => r.ResultType == ZeroSetResultType.Skipped))
            {
                Log.Collect.Info($"{nameof(DeviceCalibrationTaskFactoryAggregatorModel)}.{nameof(ThrowIfAnyCalibrationsFailed)}(): " +
                            $"Skipped calibration for all devices.");
                return;
            }

            if (results.All(r => r.IsSuccess))
            {
                Log.Collect.Info($"{nameof(DeviceCalibrationTaskFactoryAggregatorModel)}.{nameof(ThrowIfAnyCalibrationsFailed)}(): All calibrations succesful:");
                foreach (var calibrationResult in results)
                {
                    Log.Collect.Debug($"{nameof(DeviceCalibrationTaskFactoryAggregatorModel)}.{nameof(ThrowIfAnyCalibrationsFailed)}(): " + $"{calibrationResult}");
                }

                return;
            }
            
            // Load detection outranks other failures: one such result among mixed failures throws
            // the load exception instead of CalibrationFailedException.
            if (results.Any(r => r.ResultType == ZeroSetResultType.FailedLoadDetectedByConstraints))
            {
                Log.Collect.Warn($"{nameof(DeviceCalibrationTaskFactoryAggregatorModel)}.{nameof(ThrowIfAnyCalibrationsFailed)}(): Load detected.");
                throw new AutoAbortedLoadDetectedException(results);
            }

            Log.Collect.Warn($"{nameof(DeviceCalibrationTaskFactoryAggregatorModel)}.{nameof(ThrowIfAnyCalibrationsFailed)}(): Calibration failed for one or more devices:");
            foreach (var calibrationResult in results)
            {
                Log.Collect.Warn($"{nameof(DeviceCalibrationTaskFactoryAggregatorModel)}.{nameof(ThrowIfAnyCalibrationsFailed)}(): " + $"{calibrationResult}");
            }

            var message = "Failed with statuses:\n" + failureStatusList;
            throw new CalibrationFailedException(results, message);
        }
    }
}
