/*
 * Runs zero-level calibration of a force or sensor plate through a task factory and turns every
 * outcome into a CalibrationResult instead of letting exceptions escape. DoCalibrateAsync first
 * tries an automatic run; if that aborts because a load is present or cannot be ruled out, it
 * either returns quietly (silent mode) or asks RequestsToCalibrate handlers for consent and then
 * runs a forced calibration. Progress is shown through an optional please-wait queue, and
 * GetCalibrationState independently rates a device by the age of its stored zero level.
 */
using MelraLin.Collect.Core.Calibration;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Collect.SensorPlate;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Station;

namespace TelnoRen.Model.Collect;

internal sealed class HardwareDeviceCalibration
{
    private readonly IDeviceCalibrationTaskFactory _calibrationTaskFactory;
    private readonly Func<string> _getDeviceType;
    private readonly IPleaseWaitModel _pleaseWaitJobs;
    /// <summary>
    /// Shared by every instance; a stored zero level edited at least this long ago rates as
    /// CalibrationOld.
    /// </summary>
    public static TimeSpan CalibrationTimeLimit = CalibrationConstants.FreshnessThreshold;

    public HardwareDeviceCalibration(
        IPleaseWaitModel pleaseWaitJobs,
        IDeviceCalibrationTaskFactory calibrationTaskFactory,
        Func<string> getDeviceType)
    {
        _pleaseWaitJobs = pleaseWaitJobs;
        _calibrationTaskFactory = calibrationTaskFactory;
        _getDeviceType = getDeviceType;
    }

    public event RequestsToCalibrateEventHandler RequestsToCalibrate;
    public event Action CalibrationChanged;
    public event Action<CalibrationEndedResult> CalibrationEnded;

    /// <summary>
    /// The inner catches handle only the two abort exceptions from the automatic run. Anything
    /// thrown inside those catch blocks, including from the forced run, is not caught by the
    /// sibling catches and falls through to the outer handlers.
    /// </summary>
    public async Task<CalibrationResult> DoCalibrateAsync(
        CancellationTokenSource cts,
        bool silentAutoCalibration)
    {
        try
        {
            try
            {
                return await RunAutoCalibrationAsync(cts, silentAutoCalibration).ConfigureAwait(false);
            }
            catch (AutoAbortedUnableToDetectLoadException ex)
            {
                // Silent mode never prompts; the abort is reported with the per-device results
                // carried by the exception.
                if (silentAutoCalibration)
                {
                    Log.Collect.Info(
                        $"Silent calibration skipped. Devices that need the user to confirm the plate is empty: [{string.Join(", ", ex.DevicesNeedingConsent)}]. The user is asked when capture starts.");
                    return new CalibrationResult(CalibrationEndedResult.UnableToDetectLoad, ex.Results);
                }

                return await AskUserThenRunForcedCalibrationAsync(
                    cts,
                    ForcedCalibrationUserConsentType.PlateNotEmpty).ConfigureAwait(false);
            }
            catch (AutoAbortedLoadDetectedException ex)
            {
                if (silentAutoCalibration)
                {
                    Log.Collect.Warn("Load was detected, failing silently.");
                    return new CalibrationResult(CalibrationEndedResult.AbortedBecauseLoadWasDetected, ex.Results);
                }

                // Fires CalibrationEnded and CalibrationChanged before the user is asked, so
                // listeners see the aborted state while the prompt is open.
                Notify();
                return await AskUserThenRunForcedCalibrationAsync(
                        cts,
                        ForcedCalibrationUserConsentType.LoadDetectedDuringAutoCalibration)
                    .ConfigureAwait(false);
            }
        }
        catch (CalibrationFailedException ex)
        {
            return GetCalibrationFailedResult(ex);
        }
        catch (OperationCanceledException)
        {
            Log.Collect.Warn("Calibration canceled.");
            return new CalibrationResult(CalibrationEndedResult.CancelledByTheUser, []);
        }
        catch (Exception ex)
        {
            Log.Collect.Error(ex, "Exception.");
            return new CalibrationResult(CalibrationEndedResult.Completed_WithErrors, []);
        }
    }

    /// <summary>
    /// Hardware zeroing counts as calibrated without any stored data. Otherwise, if the limit were
    /// 8 hours, a level edited 9 hours ago gives CalibrationOld and one edited 2 hours ago gives
    /// Calibrated.
    /// </summary>
    internal static HardwareDeviceCalibrationState GetCalibrationState(IHardwareDeviceCalibrate device)
    {
        if (device.ZeroLevelMethod == ZeroLevelMethod.Hardware)
        {
            return HardwareDeviceCalibrationState.Calibrated;
        }

        var zeroLevelInfo = device.TryGetStoredZeroLevel();

        if (zeroLevelInfo is null)
        {
            return HardwareDeviceCalibrationState.NotCalibrated;
        }

        if (!IsStoredZeroLevelRecent(zeroLevelInfo))
        {
            return HardwareDeviceCalibrationState.CalibrationOld;
        }

        return HardwareDeviceCalibrationState.Calibrated;
    }

    /// <summary>
    /// The order of checks sets precedence: a timeout on any single device wins over the exception
    /// type, so a load-detected failure with one timed-out device reports TimedOutWaitingForData.
    /// </summary>
    private static CalibrationResult GetCalibrationFailedResult(CalibrationFailedException e)
    {
        var results = e.Results;

        if (e.Results.Any(r => r.ResultType == ZeroSetResultType.TimedOutWaitingForData))
        {
            Log.Collect.Warn("One or more devices timed out waiting for data.");
            return new CalibrationResult(
                CalibrationEndedResult.TimedOutWaitingForData,
                results);
        }

        if (e is AutoAbortedLoadDetectedException)
        {
            Log.Collect.Warn("Load was still detected after the user confirmed the plate was empty.");
            return new CalibrationResult(
                CalibrationEndedResult.PlateNotEmptyAfterConsent,
                results);
        }

        if (e is TareResidualExceedsToleranceException)
        {
            Log.Collect.Warn("Hardware tare did not zero the plate.");
            return new CalibrationResult(
                CalibrationEndedResult.TareResidualExceedsTolerance,
                results);
        }

        Log.Collect.Error(e, "Failed to calibrate for unknown reason.");
        return new CalibrationResult(CalibrationEndedResult.Completed_WithErrors, results);
    }

    private static bool IsStoredZeroLevelRecent(IZeroLevelInfo zeroLevelInfo)
    {
        ArgumentNullException.ThrowIfNull(zeroLevelInfo);

        // The comparison is strict, so an age exactly equal to the limit already counts as not
        // recent.
        return (DateTime.UtcNow - zeroLevelInfo.LastEditedUtc) < CalibrationTimeLimit;
    }

    /// <summary>
    /// With no queue supplied, no job is added and the task runs unobserved here. The job is given
    /// the same CancellationTokenSource that the calibration task uses.
    /// </summary>
    private void AddToPleaseWaitJobQueue(CancellationTokenSource cts, Task calibrateTask)
    {
        if (_pleaseWaitJobs == null) return;

        var deviceType = _getDeviceType();
        var job = new PleaseWaitJob($"Calibrating {deviceType}",
                                    $"Make sure nothing is on top of the {deviceType}.",
                                    calibrateTask,
                                    null,
                                    cts);

        _pleaseWaitJobs.Add(job);
    }

    private async Task<CalibrationResult> AskUserThenRunForcedCalibrationAsync(
        CancellationTokenSource cts,
        ForcedCalibrationUserConsentType consentType)
    {
        Log.Collect.Debug("Silent calibration failed. Requires user consent to retry.");


        // A denial returns before any forced run starts, so no please-wait job is queued in that
        // case.
        if (!await RequestApprovalToCalibrateAsync(consentType))
        {
            return new CalibrationResult(CalibrationEndedResult.DeniedByUser, []);
        }

        // The task is started before it is queued so that the please-wait job wraps the running
        // calibration that is awaited below.
        var forcedCalibratingTask = RunForcedCalibrationAsync(cts.Token);
        AddToPleaseWaitJobQueue(cts, forcedCalibratingTask);

        return await forcedCalibratingTask.ConfigureAwait(false);
    }

    private void Notify()
    {
        CalibrationEnded?.Invoke(CalibrationEndedResult.AbortedBecauseLoadWasDetected);
        CalibrationChanged?.Invoke();
    }

    private async Task<bool> RequestApprovalToCalibrateAsync(ForcedCalibrationUserConsentType consentType)
    {
        Log.Collect.Info("Requesting approval from user to calibrate.");

        // Having no subscribers means consent is assumed and the forced calibration proceeds.
        if (RequestsToCalibrate is null || RequestsToCalibrate.GetInvocationList().Length == 0)
        {
            Log.Collect.Warn(
                "No event handlers registered for RequestsToCalibrate event. Approving the request by default.");
            return true;
        }

        // Handlers signal denial by adding entries to this shared list; consent means that no
        // handler added anything.
        var results = new List<RequestToCalibrateDenied>();
        if (RequestsToCalibrate is not null)
        {
            await RequestsToCalibrate(new RequestsToCalibrateEventHandlerArgs(results, consentType));
        }

        // The number of denials does not matter, and one entry is enough to deny.
        var approved = results.Count == 0;

        if (approved)
        {
            Log.Collect.Info("Request to calibrate approved by user.");
        }
        else
        {
            Log.Collect.Warn("Request to calibrated denied by user.");
        }

        return approved;
    }

    /// <summary>
    /// The skipNotificationEvents flag receives the silent flag, so silent runs show no please-wait
    /// job.
    /// </summary>
    private async Task<CalibrationResult> RunAutoCalibrationAsync(
        CancellationTokenSource cts,
        bool skipNotificationEvents)
    {
        // forced: false lets the factory abort on load, which surfaces as the abort exceptions
        // caught in DoCalibrateAsync.
        var calibrateTask = _calibrationTaskFactory.CalibrateZeroLevelAsync(forced: false, cts.Token);

        if (!skipNotificationEvents)
        {
            AddToPleaseWaitJobQueue(cts, calibrateTask);
        }

        var result = await calibrateTask.ConfigureAwait(false);

        // All returns true for an empty result list, so a run that reports no devices is treated
        // as skipped rather than completed.
        if (result.Results.All(r => r.ResultType == ZeroSetResultType.AlreadyCalibrated))
        {
            Log.Collect.Info("Calibration skipped.");
            return new CalibrationResult(CalibrationEndedResult.SkippedBecauseAlreadyCalibrated, result.Results);
        }

        Log.Collect.Info("Calibrated successfully.");
        return new CalibrationResult(CalibrationEndedResult.Completed_Successfully, result.Results);
    }

    private async Task<CalibrationResult> RunForcedCalibrationAsync(
        CancellationToken ct = default)
    {
        // Reached only after approval; forced makes the factory ignore the load check that
        // aborted the automatic run.
        Log.Collect.Info("User approved. Running forced calibration assuming no load.");

        var result = await _calibrationTaskFactory.CalibrateZeroLevelAsync(forced: true, ct)
            .ConfigureAwait(false);

        Log.Collect.Info("Forced calibration was successful.");
        // Success is reported whenever the factory returns; failures reach the caller only as
        // exceptions from the awaited call.
        return new CalibrationResult(CalibrationEndedResult.Completed_Successfully, result.Results);
    }
}
