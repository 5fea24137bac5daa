namespace TelnoRen.Model.Interfaces;

/// <summary>
/// One exit handler's answer to an exit request: who answered, whether the exit may go ahead, and
/// why not when it may not. The application collects the responses that do not approve.
/// </summary>
public sealed record ApplicationExitResponse
{
    public ApplicationExitResponse(string source, bool isApproved, bool isForced, string reason)
    {
        Source = source;
        IsApproved = isApproved;
        IsForced = isForced;
        Reason = reason;
    }

    public string Source { get; }

    public bool IsApproved { get; }

    public bool IsForced { get; }

    public string Reason { get; }
}
