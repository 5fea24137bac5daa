using MelraLin.MotionCatalyst.DomainModel.Collect;

namespace MelraLin.MotionCatalyst.DomainModel.Capture
{    
    /// <summary>
    /// The possible state of the CaptureModel
    /// Stopped       -> No capturing, no buffering devices should be prepared/stopped and not delivering data
    /// Buffering     -> capturing devices should be prepared or started in being ready to capture state only delivering data to tell they are ready.
    /// Capture       -> Starting Device capture -> Video should be captured, Devices should be capturing (not delivering any data)
    /// </summary>
    public enum CaptureModelState
    {
        Stopped,
        Buffering_NotReadyToCapture,
        Buffering_ReadyToCapture,
        Capture,
        // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
        Buffering = Buffering_NotReadyToCapture,
        FullBufferReached = Buffering_ReadyToCapture,
        ReadyToCapture = Buffering_ReadyToCapture,
        Ready = Buffering_ReadyToCapture,
        CaptureRunning = Capture,
        Capturing = Capture,
        Busy = Capture,
        // Names 021 Analysis/MultiViewVM uses: a capture starting or running, and no capture or buffering at all.
        CaptureStarting = Capture,
        CaptureStarted = Capture,
        Idle = Stopped,
    }

    /// <summary>
    /// Triggers that drive the CaptureModelState transitions.
    /// </summary>
    public enum CaptureModelTrigger
    {
        StopBuffering,
        StartBuffering,
        NotReadyToCapture,
        ReadyToCapture,
        StartCapture,
        CaptureFinished,
        // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
        BufferingReady = NotReadyToCapture,
        FullBufferReached = ReadyToCapture,
        RestartBuffering = CaptureFinished,
    }

}
