namespace TelnoRen.Model.Interfaces.Capture;

/// <summary>
/// What the user chose to do with a take after its replay.
/// </summary>
public enum ActionToPerformWithTake
{
    None,
    Save,
    Delete,
    Open,
    // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
    Discard = Delete,
    DiscardTake = Delete,
    Cancelled = 4,
    StopCapture = 5,
    StopCaptureAndDiscardBuffer = 6,
}
