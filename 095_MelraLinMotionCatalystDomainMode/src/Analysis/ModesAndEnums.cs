namespace MelraLin.MotionCatalyst.DomainModel.Analysis
{
    /// <summary>
    /// Top-level application mode. Initialized is value 0 and the default.
    /// </summary>
    public enum SystemStateEnum
    {
        Initialized,
        Playback,
        Capture,
    }

    public enum ViewPort { A, B }

    /// <summary>
    /// Zoom behaviour of the video view. SubjectFocus follows the subject instead of a fixed fit or
    /// fill.
    /// </summary>
    public enum VideoZoomModeEnum //this is the centralized source of truth
    {
        ZoomFill,
        ZoomFit,
        ZoomFree,
        ZoomMouse,
        SubjectFocus // focus on the subject's location
    }

    public enum PersonDetectModelEnum
    {
        Medium,
        Nano
    }
}
