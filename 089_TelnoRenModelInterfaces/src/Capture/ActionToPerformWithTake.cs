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
}
