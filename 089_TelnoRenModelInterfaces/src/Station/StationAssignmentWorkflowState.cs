namespace TelnoRen.Model.Interfaces.Station;

/// <summary>
/// Steps of a station assignment run, from Idle through detection to commit.
/// </summary>
public enum StationAssignmentWorkflowState
{
    Idle,
    Detecting,
    TimedOut,
    Failed,
    Cancelled,
    Committing,
    Committed,
}
