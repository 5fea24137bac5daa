namespace TelnoRen.Model.Interfaces.Wrappers;

/// <summary>
///     Describes a single device data file that could not be loaded into memory
///     for a Take. Exposed via <see cref="TakeData.LoadFailures"/> so callers can
///     distinguish a clean load from one that silently degraded (for example, a
///     corrupt pressure capture that fell back to null and would otherwise leave
///     downstream sync/fatigue/coherence operating on null inputs).
/// </summary>
public sealed record TakeDataLoadFailure(
    TakeDataFileKind Kind,
    TakeDataLoadFailureReason Reason,
    string FilePath);
