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
    // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
    DetectingDevices = Detecting,
    CommittingAssignments = Committing,
    Complete = Committed,
    WaitingForInput = 7,
}
