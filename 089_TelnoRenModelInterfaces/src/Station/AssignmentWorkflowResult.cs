using System;

namespace TelnoRen.Model.Interfaces.Station;

/// <summary>
/// Outcome of a guarded wait inside a station assignment workflow.
/// </summary>
public abstract record AssignmentWorkflowResult
{
    /// <summary>
    /// The private constructor means only the nested records can derive from this type, so the five
    /// outcomes listed here are the complete set a caller has to handle.
    /// </summary>
    private AssignmentWorkflowResult()
    {
    }

    /// <summary>
    /// The workflow reached durable acceptance.
    /// </summary>
    public sealed record Committed : AssignmentWorkflowResult;

    /// <summary>
    /// The wait was cancelled.
    /// </summary>
    public sealed record Cancelled : AssignmentWorkflowResult;

    /// <summary>
    /// The guarded wait exceeded its timeout.
    /// </summary>
    public sealed record TimedOut : AssignmentWorkflowResult;

    /// <summary>
    /// The workflow conflicted with another station's assignment; the active
    /// station is reported.
    /// </summary>
    public sealed record WorkflowConflict(Guid ActiveStationId) : AssignmentWorkflowResult;

    /// <summary>Any other failure.</summary>
    public sealed record Failed(Exception Reason) : AssignmentWorkflowResult;
}
