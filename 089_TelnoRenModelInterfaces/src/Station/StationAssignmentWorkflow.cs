namespace TelnoRen.Model.Interfaces.Station;

/// <summary>
/// A station row in assignment: position prompts, scanning, confirmation, or committed mapping.
/// </summary>
public sealed record StationAssignmentWorkflow(
    Guid StationId,
    StationAssignmentWorkflowState State,
    Exception Error,
    bool CanRetry,
    int DetectingPositionIndex = -1
);

/// <summary>
/// Running states are the ones that mean a detect or commit operation is still in flight.
/// </summary>
public static class StationAssignmentWorkflowStateExtensions
{
    /// <summary>Detect or Commit — operation in flight.</summary>
    public static bool IsRunning(this StationAssignmentWorkflowState state) =>
        state is StationAssignmentWorkflowState.Detecting or StationAssignmentWorkflowState.Committing;
}
