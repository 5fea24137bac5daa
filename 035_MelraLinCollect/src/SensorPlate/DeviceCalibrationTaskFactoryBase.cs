/*
 * Runs zero-level calibration of a sensor plate and tracks when any calibration is in progress.
 * Subclasses supply a CalibrationTask. CalibrateZeroLevelAsync starts it, refuses a blocked
 * automatic attempt, and turns failed result types into exceptions. TrackedRun wraps a run
 * delegate so that a lock-guarded counter and a TaskCompletionSource record running calibrations,
 * which IsCalibrating and WhenNotCalibratingAsync read. CalibrateDeviceAsync is a shared helper
 * that sets up an IZeroSetHelper for a given strategy and then measures.
 */
using MelraLin.Collect.Core.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;
using MotionCatalyst.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;
using CalibrateZeroLevelResult = MelraLin.MotionCatalyst.DomainModel.Collect.Calibration.CalibrateZeroLevelResult;
using ICalibrationResult = MelraLin.MotionCatalyst.DomainModel.Collect.Calibration.ICalibrationResult;
using AutoAbortedLoadDetectedException = MelraLin.MotionCatalyst.DomainModel.Collect.Calibration.AutoAbortedLoadDetectedException;
using AutoAbortedUnableToDetectLoadException = MelraLin.MotionCatalyst.DomainModel.Collect.Calibration.AutoAbortedUnableToDetectLoadException;
using CalibrationFailedException = MelraLin.MotionCatalyst.DomainModel.Collect.Calibration.CalibrationFailedException;
using ForcedCalibrationUserConsentType = MelraLin.MotionCatalyst.DomainModel.Collect.Calibration.ForcedCalibrationUserConsentType;
using ZeroSetResultType = MelraLin.MotionCatalyst.DomainModel.Collect.Calibration.ZeroSetResultType;

namespace MelraLin.Collect.SensorPlate {
    public abstract class DeviceCalibrationTaskFactoryBase : IDeviceCalibrationTaskFactory
    {
        /// <summary>
        /// Guards _runningCount and the swap of _notCalibrating together, so a waiter never sees a
        /// source that does not match the count.
        /// </summary>
        private readonly Lock _runsLock = new();
        /// <summary>
        /// Starts already completed, so WhenNotCalibratingAsync returns at once before any run has
        /// started; it is replaced with a pending source when the count goes from 0 to 1.
        /// </summary>
        private TaskCompletionSource _notCalibrating = CreateCompletedSource();
        /// <summary>
        /// Number of tracked runs in progress; overlapping runs can push it above 1.
        /// </summary>
        private int _runningCount;

        protected DeviceCalibrationTaskFactoryBase()
        {
        }

        public abstract CalibrationTask GetCalibrationTask(bool forced);
        
        public bool IsCalibrating
        {
            get
            {
                using (_runsLock.EnterScope())
                {
                    return _runningCount > 0;
                }
            }
        }

        /// <summary>
        /// The source is read under the lock, but the wait happens outside it. The token cancels
        /// only this wait, not any calibration.
        /// </summary>
        public Task WhenNotCalibratingAsync(CancellationToken ct = default)
        {
            Task task;
            using (_runsLock.EnterScope())
            {
                task = _notCalibrating.Task;
            }

            return task.WaitAsync(ct);
        }

        /// <summary>
        /// Counting happens each time the returned delegate is invoked, not when TrackedRun itself
        /// is called.
        /// </summary>
        protected Func<CancellationToken, Task<ICalibrationResult>> TrackedRun(
            Func<CancellationToken, Task<ICalibrationResult>> run
        )
        {
            ArgumentNullException.ThrowIfNull(run);

            return async ct =>
                {
                    BeginRun();
                    // The call to run sits inside try, so EndRun runs whether the run completes,
                    // throws synchronously, faults or is cancelled; otherwise the count would
                    // never return to zero.
                    try
                    {
                        return await run(ct).ConfigureAwait(false);
                    }
                    finally
                    {
                        EndRun();
                    }
                };
        }

        private void BeginRun()
        {
            using (_runsLock.EnterScope())
            {
                // The old value is compared, so only the first of overlapping runs creates a new
                // pending source; for two overlapping runs the count goes 0 to 1 (new source),
                // then 1 to 2 (unchanged).
                if (_runningCount++ == 0)
                {
                    // Asynchronous continuations keep awaiting code from running inline on the
                    // thread that calls TrySetResult in EndRun.
                    _notCalibrating = new TaskCompletionSource(
                        TaskCreationOptions.RunContinuationsAsynchronously
                    );
                }
            }
        }

        private void EndRun()
        {
            TaskCompletionSource? completion = null;
            using (_runsLock.EnterScope())
            {
                // Only the last run to finish releases waiters; going from 2 to 1 leaves them
                // waiting.
                if (--_runningCount == 0)
                {
                    completion = _notCalibrating;
                }
            }

            // Completed outside the lock so that waiters' code never runs while the lock is held.
            completion?.TrySetResult();
        }

        private static TaskCompletionSource CreateCompletedSource()
        {
            var source = new TaskCompletionSource();
            source.SetResult();
            return source;
        }

        /// <summary>
        /// Any ZeroLevelMethod value other than Normal or Skip throws NotImplementedException.
        /// </summary>
        protected static bool IsMissingValidCalibration(
            ZeroLevelMethod zeroLevelMethod,
            bool isStoredZeroLevelValid
        )
        {
            switch (zeroLevelMethod)
            {
                case ZeroLevelMethod.Normal:
                    // A device that skips zeroing never counts as missing, whatever the stored
                    // value; normal zeroing counts as missing only when the stored level is
                    // invalid.
                    return !isStoredZeroLevelValid;
                case ZeroLevelMethod.Skip:
                    return false;
                default:
                    throw new NotImplementedException($"{nameof(ZeroLevelMethod)}: {zeroLevelMethod}");
            }
        }

        /// <summary>
        /// The Skip strategy returns at once without touching the helper, reporting Skipped with a
        /// default zero value. The auto and forced strategies set up the helper and then fall
        /// through to a single measurement.
        /// </summary>
        protected static async Task<CalibrationResultInfo<TZeroValue>> CalibrateDeviceAsync<TZeroValue>(
            IZeroSetHelper<TZeroValue> zeroSetHelper,
            TZeroValue? validZeroLevel,
            CalibrationStrategy strategy,
            CancellationToken ct
        )
        {
            switch (strategy)
            {
                case CalibrationStrategy.Skip:
                    return new CalibrationResultInfo<TZeroValue>(
                        ZeroSetResultType.Skipped,
                        default!
                    );
                case CalibrationStrategy.PerformAutoCalibration:
                {
                    // The caller must supply a non-null zero level with PerformAutoCalibration; the
                    // null-forgiving operator does not check it.
                    zeroSetHelper.Initialize(validZeroLevel!);
                    break;
                }
                case CalibrationStrategy.PerformForcedCalibration:
                    // Forced calibration starts without any stored level.
                    zeroSetHelper.InitializeWithoutInitialZeroLevel();
                    break;
                case CalibrationStrategy.PerformAutoBlockedRetryWithForcedCalibration:
                    // PerformAutoBlockedRetryWithForcedCalibration is expected to be stopped by the caller before this
                    // point, so reaching it is treated as a program error.
                    throw new InvalidOperationException($"Bug. Calibration should not be attempted when any of the devices has strategy [{strategy}]. The use case is to attempt automatic calibration, then one of the calibration tasks fails with this strategy, which aborts the calibration. The calling code should then ask the user to verify there is no load on the plate, before retrying a forced calibration.");
                default:
                    throw new NotImplementedException($"Strategy: {strategy}");
            }

            // The helper's result type and zero level are copied into the returned info unchanged.
            var result = await zeroSetHelper.PerformZeroLevelMeasurementAsync(ct).ConfigureAwait(false);
            Log.Collect.Info($"Calibration {strategy} finished, result type: {result.ResultType}, zero level: {result.ZeroLevel}");
            return new CalibrationResultInfo<TZeroValue>(result.ResultType, result.ZeroLevel);
        }

        /// <summary>
        /// The flow is: get the task, reject a blocked automatic attempt, run the task, then
        /// validate the result. The duration is logged only when validation does not throw.
        /// </summary>
        public async Task<CalibrateZeroLevelResult> CalibrateZeroLevelAsync(bool forced = false, CancellationToken ct = default)
        {
            Log.Collect.Info($"Starting calibration of sensor plate. Is forced: [{forced}]");
            var startTime = DateTime.Now;
            var task = GetCalibrationTask(forced);
            // A subclass returning null is reported as an ArgumentException rather than a null
            // dereference.
            if (task == null)
            {
                throw new ArgumentException("DeviceCalibrationTaskFactoryBase.CalibrateZeroLevelAsync(): Calibration task is null");
            }
            Log.Collect.Debug($"{task}");

            // A forced call skips this check. A non-forced call with the blocked strategy throws
            // before anything starts, naming the device so the caller can ask the user for
            // consent.
            if (!forced && task.Strategy == CalibrationStrategy.PerformAutoBlockedRetryWithForcedCalibration)
            {
                Log.Collect.Info($"Automatic calibration stopped. {task.DeviceName} has no valid stored zero level and needs the user to confirm the plate is empty before a forced calibration.");
                throw new AutoAbortedUnableToDetectLoadException(
                    ForcedCalibrationUserConsentType.UnableToDetectLoad,
                    [task.DeviceName]);
            }

            var result = await task.StartAsync(ct).ConfigureAwait(false);
            // Throws on any failure, so the completion log and the returned result occur only on
            // success or skip.
            CheckResult(result);
            var duration = (DateTime.Now - startTime).TotalSeconds;
            Log.Collect.Info($"Completed calibration of sensor plate in [{duration:0.##} s].");
            // The single task result is wrapped as a one-element array.
            return new CalibrateZeroLevelResult(
                new ICalibrationResult[] { result }
            );
        }

        /// <summary>
        /// Skipped is checked before IsSuccess, so a skipped result returns without throwing
        /// whatever IsSuccess reports.
        /// </summary>
        private static void CheckResult(ICalibrationResult result)
        {
            if (result.ResultType == ZeroSetResultType.Skipped)
            {
                Log.Collect.Info("Skipped calibration for all devices.");
                return;
            }
            if (result.IsSuccess)
            {
                Log.Collect.Info($"All calibrations succesful: {result}");
                return;
            }
            // The two recognised failure types map to their own exceptions, and every other
            // failing type becomes a CalibrationFailedException that carries the result text.
            switch (result.ResultType)
            {
                case ZeroSetResultType.FailedLoadDetectedByConstraints:
                    Log.Collect.Warn("Load detected.");
                    throw new AutoAbortedLoadDetectedException(result);
                case ZeroSetResultType.FailedTareResidualExceedsTolerance:
                    Log.Collect.Warn("Hardware tare did not zero the plate.");
                    throw new TareResidualExceedsToleranceException(result);
                default:
                    Log.Collect.Warn($"Calibration failed for one or more devices: {result}");
                    var msg = $"Failed with status:\n{result}";
                    throw new CalibrationFailedException(result, msg);
            }
        }
    }
}
