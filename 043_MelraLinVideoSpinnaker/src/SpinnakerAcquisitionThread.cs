using System;
using System.Threading;
using SpinnakerNET;
using MelraLin.Video.Core;
using MelraLin.Utils.Types;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Common;
using MelraLin.Win32;
using GalaSoft.MvvmLight.Messaging;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.Spinnaker;

/// <summary>
/// Acquisition thread implementation for Spinnaker cameras (GigE and USB3).
/// </summary>
internal sealed class SpinnakerAcquisitionThread : CameraAcquisitionThread
{
    private readonly IManagedCamera _camera;
    private readonly SpinnakerTimeFromCameraTimestampStrategy _timestampStrategy;
    private readonly Func<Ref<IManagedImage>, bool, bool> _processFrameAction;
    private readonly Action _configureBuffersCallback;
    private readonly string _cameraDescription;
    private readonly SpinnakerTransportTeardown _transport = new();

    // GetNextImage timeouts, counted across the whole acquisition so that repeated ones are only
    // logged periodically.
    private readonly ConsecutiveTimeoutTracker _timeoutTracker = new(
        stopThreshold: 100,
        warnEveryNTimeouts: 10);

    /// <summary>
    /// Creates a new Spinnaker acquisition thread.
    /// </summary>
    public SpinnakerAcquisitionThread(
        IManagedCamera camera,
        SpinnakerTimeFromCameraTimestampStrategy timestampStrategy,
        Func<Ref<IManagedImage>, bool, bool> processFrameAction,
        Action configureBuffersCallback,
        string cameraDescription)
        : base($"Spinnaker Acquisition - {camera.DeviceID.Value}", ThreadPriority.AboveNormal)
    {
        ArgumentNullException.ThrowIfNull(camera);
        ArgumentNullException.ThrowIfNull(timestampStrategy);
        ArgumentNullException.ThrowIfNull(processFrameAction);
        ArgumentNullException.ThrowIfNull(configureBuffersCallback);
        ArgumentNullException.ThrowIfNull(cameraDescription);

        _camera = camera;
        _timestampStrategy = timestampStrategy;
        _processFrameAction = processFrameAction;
        _configureBuffersCallback = configureBuffersCallback;
        _cameraDescription = cameraDescription;
    }

    /// <summary>
    /// Starts acquisition by configuring buffers and beginning camera capture.
    /// </summary>
    protected override void StartAcquisition()
    {
        // Runs before the transport begins so the timestamp strategy is prepared before any frame
        // can arrive; AfterStartCapture is reached only when the whole start succeeded, because
        // every failure path rethrows.
        _timestampStrategy.BeforeStartCapture();
        try
        {
            _transport.Begin(_camera);
            try
            {
                _configureBuffersCallback();
                SignalThreadStartupSuccess();
            }
            catch
            {
                // Buffer setup or the startup signal failed after the transport began, so the
                // transport is ended here before the exception leaves; otherwise the camera would
                // stay streaming with no acquisition thread reading it.
                _transport.End(_camera);
                throw;
            }
        }
        catch (SpinnakerException ex) when (ex.ErrorCode == Error.SPINNAKER_ERR_IO)
        {
            // Only an I/O error from starting leads to the reset offer. If the user declines, the
            // rethrow below passes the original failure on; if the reset is issued,
            // OfferCameraReset throws its own failure first.
            OfferCameraReset(
                ex,
                () => _camera.DeviceReset.Execute(),
                BeginAwaitingUser);
            throw;
        }

        _timestampStrategy.AfterStartCapture();
    }

    /// <summary>
    /// Offers to reset a camera that failed to start with an I/O error.
    /// </summary>
    /// <remarks>
    /// Nothing is reset unless the user agrees. Declining raises nothing; once the reset is issued the
    /// start failure is replaced by one that tells the user the camera is restarting.
    /// </remarks>
    /// <param name="cause">The failure reported by the start request.</param>
    /// <param name="resetCamera">Issues the reset.</param>
    /// <param name="beginAwaitingUser">Registers the wait for the user's answer, and returns <c>null</c> when
    /// that wait can no longer begin because the start was abandoned or stopped; then nothing is asked.</param>
    internal static void OfferCameraReset(
        SpinnakerException cause,
        Action resetCamera,
        Func<IDisposable?> beginAwaitingUser)
    {
        var question = new TelnoRenQuestionDialogMessage(
            "Failed to start streaming",
            "There was a problem when starting the camera, do you want to try to reset the camera?\n" +
            "Resetting the camera may cause the configured IP address to be reset as well.\n" +
            "This will cause the camera to disappear from the system and it may take several seconds before it reappears",
            MessageBoxButton.YesNo,
            showAsWarning: true);

        // The wait for the user's answer stays registered only while the question is being shown,
        // and the using block ends it before the answer is read.
        using (IDisposable? awaitingUser = beginAwaitingUser.Invoke())
        {
            if (awaitingUser is null)
            {
                Log.Video.Warn($"Not asking to reset the camera after: {cause.Message}. The start was already given up on or stopped.");
                return;
            }

            Messenger.Default.Send(question);
        }

        // Anything but Yes, including a dialog that set no result, leaves the camera alone and
        // returns without throwing.
        if (question.Result != MessageBoxResult.Yes)
        {
            return;
        }

        // The reset is issued before the replacement failure is thrown, so the caller always sees
        // the restart message after a reset has actually been requested.
        resetCamera();
        throw CameraReset.ResetStartFailure(cause, LocalizedResetMessage());
    }

    /// <summary>
    /// Looks up the customer facing reset text in the localization catalogue, falling back to the English copy
    /// when the lookup fails.
    /// </summary>
    private static string LocalizedResetMessage()
    {
        try
        {
            return Loc.Service.GetString(
                "Capture.StartBufferingFailed.CameraReset",
                "The camera is restarting. It disappears for several seconds while this happens. Wait for it to " +
                "come back, then start capture again. If it does not come back, check its cable or network connection.");
        }
        catch (Exception ex)
        {
            Log.Video.Debug(ex, "Could not look up the localized text for a camera reset");
            // This English copy must stay identical to the fallback passed to GetString above, so
            // the text is the same whether or not the lookup works.
            return "The camera is restarting. It disappears for several seconds while this happens. Wait for it to " +
                "come back, then start capture again. If it does not come back, check its cable or network connection.";
        }
    }

    /// <summary>
    /// Captures a single frame from the Spinnaker camera.
    /// </summary>
    protected override bool AcquireFrame()
    {
        // Taken before the wait so the elapsed time shows whether a failed GetNextImage came back
        // early or ran its full 500 ms.
        var timestamp = TimeProvider.GetTimestamp();
        try
        {
            // The frame handle is released on every path out of this block.
            using Ref<IManagedImage> nextImage = _camera.GetNextImage(500).Own();

            // A delivered frame ends any run of consecutive timeouts.
            _timeoutTracker.RecordSuccess();

            var forceSendCameraTimestamp = _timestampStrategy.ImageEvent();

            // Share hands the frame to the processor while this method keeps its own handle, which
            // the using releases on return; the processor's result decides whether acquisition
            // goes on.
            return _processFrameAction(nextImage.Share(), forceSendCameraTimestamp);
        }
        catch (SpinnakerException ex) when (ex.ErrorCode is Error.SPINNAKER_ERR_TIMEOUT or Error.SPINNAKER_ERR_NOT_INITIALIZED)
        {
            return ContinueAfterTimeout(ex.ErrorCode, TimeProvider.GetElapsedTime(timestamp), _timeoutTracker, _cameraDescription);
        }
        catch (SpinnakerException ex) when (ex.ErrorCode is Error.SPINNAKER_ERR_ABORT or Error.SPINNAKER_ERR_IO)
        {
            // Abort and I/O errors end acquisition at once without logging here, because they are
            // expected when the camera is stopped or lost.
            return false;
        }
        catch (Exception ex)
        {
            Log.Video.Error(ex, "Error in Spinnaker frame acquisition");
            return false;
        }
    }

    /// <summary>
    /// Decides whether a failed <c>GetNextImage</c> wait lets acquisition continue, records it with the
    /// timeout tracker and logs the outcome.
    /// </summary>
    internal static bool ContinueAfterTimeout(Error errorCode, TimeSpan elapsed, ConsecutiveTimeoutTracker tracker, string cameraDescription)
    {
        // A camera that is not initialized, or a wait that came back early, counts as a genuine failure.
        var genuineTimeout =
            errorCode == Error.SPINNAKER_ERR_NOT_INITIALIZED ||
            elapsed < TimeSpan.FromMilliseconds(250);

        // FirstTimeout only logs at debug and PeriodicWarning only warns; both, and any outcome
        // not listed, return true, so only StopAcquisition ends acquisition.
        switch (tracker.RecordTimeout(genuineTimeout))
        {
            case TimeoutOutcome.FirstTimeout:
                Log.Video.Debug("First timeout in GetNextImage");
                break;

            case TimeoutOutcome.PeriodicWarning:
                Log.Video.Warn(
                    $"{tracker.ConsecutiveTimeouts} consecutive timeouts on {cameraDescription} - possible buffer starvation");
                break;

            case TimeoutOutcome.ThresholdExceeded:
                // The camera is assumed to be gone, but the wait continues in case it resumes.
                Log.Video.Error(
                    $"No frame from {cameraDescription} for {SilentSeconds(tracker):F0} s, {tracker.FramesReceived} frames received since acquisition started - waiting for the camera to resume");
                break;

            case TimeoutOutcome.StopAcquisition:
                Log.Video.Error(
                    $"Camera {cameraDescription} keeps failing at once ({errorCode}): {tracker.ConsecutiveTimeouts} consecutive failed reads, {tracker.FramesReceived} frames received since acquisition started - stopping acquisition");
                return false;
        }

        return true;
    }

    /// <summary>
    /// Assumes each timeout waited the full 500 ms passed to GetNextImage. For example, 100
    /// consecutive timeouts give 100 * 500 / 1000 = 50 s.
    /// </summary>
    private static double SilentSeconds(ConsecutiveTimeoutTracker tracker) =>
        tracker.ConsecutiveTimeouts * 500L / 1000d;

    /// <summary>
    /// Whether the transport has confirmed that the SDK teardown completed.
    /// </summary>
    public override bool SdkTeardownConfirmed => _transport.SdkTeardownConfirmed;

    /// <summary>
    /// Exposes the transport's report from ending acquisition, or null when it has none.
    /// </summary>
    internal string? EndAcquisitionResult => _transport.EndAcquisitionResult;

    /// <summary>
    /// Stops acquisition by ending camera capture and revoking buffers.
    /// </summary>
    protected override void StopAcquisition() => _transport.End(_camera);
}
