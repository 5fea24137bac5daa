namespace TelnoRen.Model.Interfaces.State;

/// <summary>
/// Instant replay state as a value in a stream: IsInstantReplay is true while instant replay is active.
/// </summary>
public sealed record InstantReplayState(bool IsInstantReplay);
