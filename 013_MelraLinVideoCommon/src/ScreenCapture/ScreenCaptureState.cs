namespace MelraLin.Video.ScreenCapture;

/// <summary>
/// State of a screen capture (ScreenCaptureModel): NotCapturing before the first start and after a stop,
/// Starting/Started/Pausing/Paused while a recording runs, Stopping/Stopped while it is finished, Error when
/// the capture failed (the recording ended).
/// </summary>
public enum ScreenCaptureState
{
    NotCapturing,
    Starting,
    Started,
    Pausing,
    Paused,
    Stopping,
    Stopped,
    Error
}
