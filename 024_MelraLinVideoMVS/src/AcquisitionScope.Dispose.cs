using MotionCatalyst.Logging;

namespace MelraLin.Video.MVS;

public sealed partial class AcquisitionScope
{
    /// <summary>
    /// Stops the grab loop (it notices the flag within one 100 ms wait), waits for the thread, then
    /// stops the grabbing on the camera and releases the timestamp strategy, the clock and the
    /// pool reference. A thread that does not end in time is logged; its stream is then left to it.
    /// </summary>
    public void Dispose()
    {
        using (_syncRoot.EnterScope())
        {
            if (_isDisposed)
                return;
            _isDisposed = true;
            _stopThread = true;
        }

        var threadEnded = _acquisitionThread is null
                          || !_acquisitionThread.IsAlive
                          || _acquisitionThread.Join(AbandonedThreadJoinTimeout);
        if (!threadEnded)
            _logger.Error("Acquisition thread did not end; it stops the stream itself when the SDK call returns");
        else
        {
            var ret = _camera.MV_CC_StopGrabbing_NET();
            if (ret != MvCamCtrl.NET.MyCamera.MV_OK)
                _logger.Debug($"MV_CC_StopGrabbing_NET returned 0x{ret:X8} on dispose");
        }

        try
        {
            _timestampStrategy?.Dispose();
        }
        catch (Exception e)
        {
            Log.Video.Warn(e, "Disposing the timestamp strategy failed");
        }

        _clock.Dispose();
        _videoBufferPoolRef.Dispose();
    }
}
