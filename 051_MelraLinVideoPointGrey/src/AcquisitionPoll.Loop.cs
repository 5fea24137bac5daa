using System;
using System.Threading;
using MelraLin.Video.PointGrey.Error;
using MelraLin.Video.PointGrey.Interop;
using static MelraLin.Video.PointGrey.Interop.FlyCapture2_C;
using Log = MotionCatalyst.Logging.Log;

namespace MelraLin.Video.PointGrey;

internal sealed partial class AcquisitionPoll
{
    /// <summary>
    /// Runs on the retrieve thread: starts the capture, reports the result to Start through
    /// _startRet, then retrieves images until cancelled. A failed retrieve is logged (throttled)
    /// and the loop goes on.
    /// </summary>
    void RetrieveImageLoop()
    {
        fc2Error startError;
        try
        {
            _timestampStrategy.BeforeStartCapture();
            startError = fc2StartCapture(_pContext);
            _startTime = _clock.Value.GetTimeSpan();
        }
        catch (Exception e)
        {
            Log.Video.Error(e, "fc2StartCapture failed");
            startError = fc2Error.FC2_ERROR_FAILED;
        }

        _startRet.SetValue(startError);
        PointGreyError.ThrowExceptionForError(startError);

        while (!_retrieveCts.IsCancellationRequested)
        {
            lock (_retrieveLock)
            {
                if (_retrieveCts.IsCancellationRequested)
                    break;

                try
                {
                    RetrieveImage();
                }
                catch (Exception e) when (!_retrieveCts.IsCancellationRequested)
                {
                    _logThrottler.Throttle(() => Log.Video.Warn(e, "Retrieving an image failed"));
                }
                catch (Exception)
                {
                    // Stopping the capture makes the blocked retrieve fail; that is the way out.
                }
            }
        }
    }

    /// <summary>
    /// Cancels the loop and stops the capture, which releases a retrieve that is blocked waiting for
    /// a frame, then waits for the loop to end. Only an explicit Dispose releases the scheduler, the
    /// shared clock and the cancellation source.
    /// </summary>
    void Dispose(bool disposing)
    {
        if (_isDisposed)
            return;
        _isDisposed = true;

        _retrieveCts.Cancel();

        if (!_pContext.IsInvalid && !_pContext.IsClosed)
        {
            try
            {
                PointGreyError.ThrowExceptionForError(fc2StopCapture(_pContext));
            }
            catch (Exception e)
            {
                Log.Video.Warn(e, "fc2StopCapture failed");
            }
        }

        if (!disposing)
            return;

        try
        {
            _retrieveTask?.Wait(TimeSpan.FromSeconds(5));
        }
        catch (Exception e)
        {
            Log.Video.Warn(e, "Image loop ended with an error");
        }

        _retrieveTaskScheduler.Dispose();
        _clock.Dispose();
        _retrieveCts.Dispose();
    }
}
