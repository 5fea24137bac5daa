namespace MelraLin.Video.MVS;

public sealed partial class AcquisitionScope
{
    /// <summary>
    /// Runs on the acquisition thread when the caller gave up waiting for the start: the grabbing
    /// this thread started is stopped and the stream is closed on the camera, so the camera is not
    /// left claimed for the next open. The return codes are only logged.
    /// </summary>
    void ReleaseAbandonedStart()
    {
        var stopGrabbingRet = _camera.MV_CC_StopGrabbing_NET();
        var acquisitionStopRet = _camera.MV_CC_SetCommandValue_NET("AcquisitionStop");
        _logger.Warn($"The start was abandoned by its caller; stopped the stream the acquisition thread had started " +
                     $"(StopGrabbing=0x{stopGrabbingRet:X8}, AcquisitionStop=0x{acquisitionStopRet:X8}).");
    }
}
