namespace MelraLin.Video.ScreenCapture;

/// <summary>
/// Whether the captured screen can be read right now: Unavailable while it cannot (e.g. the desktop is
/// locked or a secure desktop is shown), so the recording gets no new image until it is Available again.
/// </summary>
public enum ScreenCaptureAvailability
{
    Available,
    Unavailable
}
