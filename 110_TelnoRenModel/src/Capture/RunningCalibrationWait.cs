using MelraLin.Collect.Core.Calibration;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Platform;
using MotionCatalyst.Logging;

namespace TelnoRen.Model.Capture;

/// <summary>
/// Keeps a launch monitor (or a sensor) that was already calibrating from triggering, so a stroke
/// is not detected while its baseline is still being measured.
///
/// When the device was still calibrating at trigger time, capture starts once its calibration
/// finishes.
/// </summary>
internal static class RunningCalibrationWait
{
    /// <summary>English fallback title for the progress job, e.g. "Calibrating Mevo".</summary>
    internal const string JobTitleKey = "Capture.WaitForCalibration.Title";
    internal const string JobTitleEnglish = "Calibrating {0}";

    /// <summary>English fallback description for the progress job, e.g. "Capture starts when the Mevo has calibrated.".</summary>
    internal const string JobDescriptionKey = "Capture.WaitForCalibration.Description";
    internal const string JobDescriptionEnglish = "Capture starts when the {0} has calibrated. Make sure nothing is on top of the {0}.";

    /// <summary>
    /// Longest a session waits for a calibrating device before giving up.
    ///
    /// This bound exists so a device that never finishes cannot hang the caller.
    /// </summary>
    internal static readonly TimeSpan MaxWait = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Waits while the device is calibrating, so capture does not start on a stale baseline.
    ///
    /// Returns at once when the device is not calibrating. Otherwise trigger detection stays off
    /// until calibration finishes; the "Capture starts when the ... has calibrated" job is shown
    /// for the duration.
    /// </summary>
    /// <exception cref="CaptureModelException">
    /// The device was still calibrating after <see cref="MaxWait"/>, so capture did not start.
    /// </exception>
    public static async Task UntilFinishedAsync(
        IDeviceCalibrationTaskFactory calibration,
        string deviceName,
        string deviceKind,
        IPleaseWaitModel pleaseWaitModel,
        CancellationToken ct,
        TimeProvider timeProvider = null)
    {
        // A null factory counts as not calibrating, so capture starts at once.
        if (calibration is not { IsCalibrating: true })
            return;

        Log.Collect.Info($"{deviceName} is calibrating. Capture starts when the calibration finishes.");

        // The wait ends with TimeoutException after MaxWait, or with cancellation through ct; a
        // supplied time provider lets tests advance the clock.
        var wait = calibration.WhenNotCalibratingAsync(ct)
            .WaitAsync(MaxWait, timeProvider ?? TimeProvider.System, ct);

        // Observe the outcome without acting on it here, so a fault handed to the progress job is
        // not reported as unobserved. The caller below still awaits `wait` and sees any exception.
        var observed = wait.ContinueWith(_ => { },
            CancellationToken.None,
            TaskContinuationOptions.ExecuteSynchronously,
            TaskScheduler.Default);

        // The progress job is optional; with no model the wait still runs and still throws on
        // timeout.
        pleaseWaitModel?.Add<object>(
            new PleaseWaitJob(
                jobName: Loc.Service.GetFormattedStringOrDefault(JobTitleKey, JobTitleEnglish, deviceKind),
                description: Loc.Service.GetFormattedStringOrDefault(JobDescriptionKey, JobDescriptionEnglish, deviceKind),
                task: observed));

        try
        {
            await wait.ConfigureAwait(false);
        }
        catch (TimeoutException)
        {
            Log.Collect.Info($"{deviceName} was still calibrating after {MaxWait.TotalSeconds:0} s, so capture did not start.");
            // The timeout is turned into a capture error; cancellation is not caught and reaches
            // the caller unchanged.
            throw CaptureModelExceptionType.DeviceStillCalibrating(deviceName);
        }

        // Reached only when calibration finished within MaxWait.
        Log.Collect.Info($"{deviceName} finished calibrating. Starting capture.");
    }
}
