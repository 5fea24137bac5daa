/*
 * Runs zero-level calibration for sensor plates. DoCalibrateAsync first tries an automatic,
 * non-forced calibration through the task factory. When that aborts because a load was detected,
 * or because no load could be detected, it either returns a failure code silently or asks
 * RequestsToCalibrate subscribers for approval and then runs a forced calibration. Every exception
 * is turned into a CalibrationResult instead of being thrown to the caller. GetCalibrationState
 * separately judges from the stored zero level's age whether a device needs calibrating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Collect.Core.Calibration;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;
using TelnoRen.Model.Interfaces;
using TelnoRen.Services.Logging;

namespace TelnoRen.Model.Collect
{
    /// <summary>
    /// This class handles the calibration procedure for MelraLin sensor plates.
    /// </summary>
    internal class SensorPlateCalibration
    {
        /// <summary>
        /// For use with automatic calibrations (no need to notify other UI components of status).
        /// </summary>
        public SensorPlateCalibration(IPleaseWaitModel pleaseWaitJobs, IDeviceCalibrationTaskFactory calibrationTaskFactory, Func<string> getDeviceType)
        {
            // On this path notify stays false and both callbacks stay null, so Notify returns
            // without calling anything.
            _pleaseWaitJobs = pleaseWaitJobs;
            _calibrationTaskFactory = calibrationTaskFactory;
            _getDeviceType = getDeviceType;
        }

        /// <summary>
        /// For use with manual calibrations (notifies other UI components of status).
        /// </summary>
        public SensorPlateCalibration(IPleaseWaitModel pleaseWaitJobs, IDeviceCalibrationTaskFactory calibrationTaskFactory, Action<CalibrationEndedResult> calibrationEnded, Action calibrationChanged, Func<string> getDeviceType)
            : this(pleaseWaitJobs, calibrationTaskFactory, getDeviceType)
        {
            _calibrationEnded = calibrationEnded;
            _calibrationChanged = calibrationChanged;
            // Only this constructor sets the flag, which is the only way Notify will invoke the
            // two callbacks.
            notify = true;
        }

        /// <summary>
        /// Subscribers receive calls to their async event handlers when clients are waiting to calibrate
        /// (e.g. from video capture after trigger). When this event has subscribers, the calibration system will wait
        /// for the subscribers to approve the request to calibrate (to cancel an idle warmup). If any one subscriber
        /// has denied the request, the calibration is abandoned. Otherwise, it's approved.
        /// </summary>
        public event RequestsToCalibrateEventHandler RequestsToCalibrate;

        /// <summary>
        /// Public, static and writable, so it is shared by every instance. With the default of 30
        /// days, a zero level last edited 31 days ago counts as expired and one edited 29 days ago
        /// counts as recent.
        /// </summary>
        public static TimeSpan CalibrationTimeLimit = TimeSpan.FromDays(30);

        private readonly Action _calibrationChanged;

        private readonly Action<CalibrationEndedResult> _calibrationEnded;

        private readonly IDeviceCalibrationTaskFactory _calibrationTaskFactory;

        private readonly Func<string> _getDeviceType;

        private readonly IPleaseWaitModel _pleaseWaitJobs;

        /// <summary>
        /// Gate for Notify: true only when the manual-calibration callbacks were supplied.
        /// </summary>
        private readonly bool notify;

        /// <summary>
        /// silentAutoCalibration both keeps the automatic run out of the please-wait queue and
        /// makes either abort return a failure code without asking anyone. When it is false, an
        /// abort leads to the approval request and a forced run.
        /// </summary>
        public async Task<CalibrationResult> DoCalibrateAsync(CancellationTokenSource cts, bool silentAutoCalibration)
        {
            CalibrationResult model;

            try
            {
                // The nested try matters: an exception thrown by the forced calibration inside the
                // inner catch blocks, such as CalibrationFailedException or a cancellation, is not
                // caught by a sibling catch of the same try. It reaches the outer catches instead.
                try
                {
                    model = await RunAutoCalibrationAsync(cts, silentAutoCalibration).ConfigureAwait(continueOnCapturedContext: false);
                }
                catch (AutoAbortedUnableToDetectLoadException e)
                {
                    if (silentAutoCalibration)
                    {
                        Log.Collect.Warn("SensorPlateCalibration.DoCalibrateAsync(): Unable to detect load, failing silently.");

                        // In silent mode a failure to detect load is still reported with a
                        // non-failure code, while a detected load is reported as
                        // FailedInvalidWeightReading.
                        model = new CalibrationResult(CalibrationEndedResult.AutoCalibratedButUserSkippedWarmupPeriod, e.Results);
                    }
                    else
                    {
                        // The consent type tells the approving subscribers which situation
                        // triggered the request: here the automatic run failed to detect load.
                        model = await AskUserThenRunForcedCalibrationAsync(cts, ForcedCalibrationUserConsentType.BeginForcedAfterAutoFailure)
                            .ConfigureAwait(continueOnCapturedContext: false);
                    }
                }
                catch (AutoAbortedLoadDetectedException loadDetectedException)
                {
                    if (silentAutoCalibration)
                    {
                        Log.Collect.Warn("SensorPlateCalibration.DoCalibrateAsync(): Load was detected, failing silently.");

                        model = new CalibrationResult(CalibrationEndedResult.FailedInvalidWeightReading, loadDetectedException.Results);
                    }
                    else
                    {
                        // Only the load-detected branch reports FailedInvalidWeightReading to the
                        // manual-mode callbacks, and it does so before the approval request.
                        Notify();

                        model = await AskUserThenRunForcedCalibrationAsync(cts, ForcedCalibrationUserConsentType.BeginForcedImmediately)
                            .ConfigureAwait(continueOnCapturedContext: false);
                    }
                }
            }
            catch (CalibrationFailedException calibrationFailedException)
            {
                model = GetCalibrationFailedResult(calibrationFailedException);
            }
            catch (OperationCanceledException)
            {
                Log.Collect.Warn("SensorPlateCalibration.DoCalibrateAsync(): Calibration canceled.");

                // A cancelled run, whether during the automatic or the forced step, carries no
                // per-device results.
                model = new CalibrationResult(CalibrationEndedResult.Canceled, new List<ICalibrationResult>());
            }
            catch (Exception exception)
            {
                Log.Collect.Error(exception, "SensorPlateCalibration.DoCalibrateAsync(): Exception.");

                // Any other unexpected exception is logged and mapped to a state that needs a
                // manual restart, with an empty result list.
                model = new CalibrationResult(CalibrationEndedResult.FailedNeedsManualRestart, new List<ICalibrationResult>());
            }
            return model;
        }

        /// <summary>
        /// Three outcomes: devices with a fixed zero level are always Calibrated; a device with no
        /// stored zero level is NotCalibrated; a stored level older than CalibrationTimeLimit is
        /// NotCalibratedZeroLevelExpired.
        /// </summary>
        internal static HardwareDeviceCalibrationState GetCalibrationState(IHardwareDeviceCalibrate device)
        {
            // If calibrating to a fixed zero level, call that good.

            if (device.ZeroLevelMethod == ZeroLevelMethod.FixedLevel)
            {
                return HardwareDeviceCalibrationState.Calibrated;
            }

            // Not a fixed level device, so dig up some zero level info.

            var zeroLevelInfo = device.TryGetStoredZeroLevel();

            // If no zero level was retrieved, flag device for immediate calibration.

            if (zeroLevelInfo == null)
            {
                return HardwareDeviceCalibrationState.NotCalibrated;
            }

            // Ok, we found a zero level. Is it recent?

            var zeroLevelIsRecent = IsStoredZeroLevelRecent(zeroLevelInfo);

            // If the calibration was done too long ago, recalibrate.

            if (!zeroLevelIsRecent)
            {
                return HardwareDeviceCalibrationState.NotCalibratedZeroLevelExpired;
            }

            return HardwareDeviceCalibrationState.Calibrated;
        }

        private static CalibrationResult GetCalibrationFailedResult(CalibrationFailedException e)
        {
            var calibrationResults = e.Results;

            // A single timed-out device is enough to report FailedDeviceTimedOut, even if other
            // devices failed in other ways. Any other failure becomes FailedNeedsManualRestart.
            // Both keep the exception's per-device results.
            if (e.Results.Any(r => r.ResultType == ZeroSetResultType.TimedOut))
            {
                Log.Collect.Warn("SensorPlateCalibration.GetCalibrationFailedResult(): One or more devices timed out waiting for data.");

                return new CalibrationResult(CalibrationEndedResult.FailedDeviceTimedOut, calibrationResults);
            }

            Log.Collect.Error(e, "SensorPlateCalibration.GetCalibrationFailedResult(): Failed to calibrate for unknown reason.");

            return new CalibrationResult(CalibrationEndedResult.FailedNeedsManualRestart, calibrationResults);
        }

        private static bool IsStoredZeroLevelRecent(IZeroLevelInfo zeroLevelInfo)
        {
            if (zeroLevelInfo == null)
            {
                throw new ArgumentNullException("zeroLevelInfo");
            }

            // Strictly less than: a level exactly CalibrationTimeLimit old is treated as expired.
            return (DateTime.UtcNow - zeroLevelInfo.LastEditedUtc) < CalibrationTimeLimit;
        }

        private void AddToPleaseWaitJobQueue(CancellationTokenSource cts, Task calibrateTask)
        {
            // Without a queue nothing is displayed, but the calibration still runs, because the
            // caller has already started the task.
            if (_pleaseWaitJobs == null)
            {
                return;
            }

            var deviceType = _getDeviceType();

            // The device type is read through the delegate at this moment, so the job text
            // reflects its current value.
            var job = new PleaseWaitJob("Calibrating " + deviceType,
                "Make sure nothing is on top of the " + deviceType + ".",
                calibrateTask,
                cts: cts);

            _pleaseWaitJobs.Add(job);
        }

        private async Task<CalibrationResult> AskUserThenRunForcedCalibrationAsync(CancellationTokenSource cts, ForcedCalibrationUserConsentType consentType)
        {
            Log.Collect.Debug(
                "SensorPlateCalibration.AskUserThenRunForcedCalibration(): Silent calibration failed. Requires user consent to retry.");

            // This await has no ConfigureAwait(false), so the continuation resumes on the captured
            // context, if there is one, where subscribers may have interacted with the user.
            var hasUserRequestedForce = await RequestApprovalToCalibrateAsync(consentType);

            if (!hasUserRequestedForce)
            {
                // On denial no forced calibration is started, and the result has an empty list.
                return new CalibrationResult(CalibrationEndedResult.RequestToForceDeniedByUser,
                    new List<ICalibrationResult>());
            }

            // The task is started before it is queued so the please-wait job tracks the
            // calibration that is already running and shares its token source.
            var task = RunForcedCalibrationAsync(cts.Token);

            AddToPleaseWaitJobQueue(cts, task);

            return await task.ConfigureAwait(continueOnCapturedContext : false);
        }

        private void Notify()
        {
            if (!notify)
            {
                return;
            }

            _calibrationEnded(CalibrationEndedResult.FailedInvalidWeightReading);
            _calibrationChanged();
        }

        private async Task<bool> RequestApprovalToCalibrateAsync(ForcedCalibrationUserConsentType consentType)
        {
            Log.Collect.Info("SensorPlateCalibration.RequestApprovalToCalibrateAsync(): Requesting approval from user to calibrate.");

            // With no subscribers there is nobody to ask, so the request is approved
            // automatically.
            if (RequestsToCalibrate == null || !RequestsToCalibrate.GetInvocationList().Any())
            {
                Log.Collect.Warn("SensorPlateCalibration.RequestApprovalToCalibrateAsync(): No event handlers registered for RequestsToCalibrate event. Approving the request by default.");

                return true;
            }

            // Subscribers add a denial to this list when they reject the request.
            var results = new List<RequestToCalibrateDenied>();

            // Subscribers deny the request by adding entries to the shared list passed in the
            // event args. The list is only checked after the handler's task completes.
            var handler = RequestsToCalibrate;
            if (handler != null)
            {
                await handler(new RequestsToCalibrateEventHandlerArgs(results, consentType));
            }

            // Approval means the list is still empty; a single entry from any subscriber denies
            // the request.
            var status = !results.Any();

            if (status)
            {
                Log.Collect.Info("SensorPlateCalibration.RequestApprovalToCalibrateAsync(): Request to calibrate approved by user.");
            }
            else
            {
                Log.Collect.Warn("SensorPlateCalibration.RequestApprovalToCalibrateAsync(): Request to calibrated denied by user.");
            }

            return status;
        }

        /// <summary>
        /// skipNotificationEvents is the silent flag passed through by DoCalibrateAsync. When it is
        /// set, the running task is not shown in the please-wait queue.
        /// </summary>
        private async Task<CalibrationResult> RunAutoCalibrationAsync(CancellationTokenSource cts, bool skipNotificationEvents)
        {
            var task = _calibrationTaskFactory.CalibrateZeroLevelAsync(forced: false, ct: cts.Token);

            if (!skipNotificationEvents)
            {
                AddToPleaseWaitJobQueue(cts, task);
            }

            var calibrationResult = await task.ConfigureAwait(continueOnCapturedContext : false);

            // Every device must report Skipped for the run to count as skipped. All returns true
            // for an empty list, so an empty result list also lands here.
            if (calibrationResult.Results.All(r => r.ResultType == ZeroSetResultType.Skipped))
            {
                Log.Collect.Info("SensorPlateCalibration.RunAutoCalibration(): Calibration skipped.");

                return new CalibrationResult(CalibrationEndedResult.SkippedBecauseZeroLevelAlreadyWasStored,
                    calibrationResult.Results);
            }

            Log.Collect.Info("SensorPlateCalibration.RunAutoCalibration(): Calibrated successfully.");

            // Any other mix of results is reported as Success. Aborts and failures reach
            // DoCalibrateAsync as exceptions, not as result codes.
            return new CalibrationResult(CalibrationEndedResult.Success, calibrationResult.Results);
        }

        /// <summary>
        /// forced: true asks the factory to calibrate even though a load was detected or could not
        /// be detected. Any exception propagates to DoCalibrateAsync's outer catches.
        /// </summary>
        private async Task<CalibrationResult> RunForcedCalibrationAsync(CancellationToken ct = default(CancellationToken))
        {
            Log.Collect.Info("SensorPlateCalibration.RunForcedCalibration(): User approved. Running forced calibration assuming no load.");

            var calibrationResult = await _calibrationTaskFactory.CalibrateZeroLevelAsync(forced: true, ct: ct)
                .ConfigureAwait(false);

            Log.Collect.Info("SensorPlateCalibration.RunForcedCalibration(): Forced calibration was successful.");

            // The per-device results are passed through without inspection: reaching this line
            // without an exception is treated as success.
            return new CalibrationResult(CalibrationEndedResult.Success, calibrationResult.Results);
        }
    }
}
