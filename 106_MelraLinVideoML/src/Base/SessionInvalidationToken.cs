namespace MelraLin.Video.ML.Base;

/// <summary>
/// Flags when a session has been invalidated.
/// </summary>
public sealed class SessionInvalidationToken
{
    /// <summary>
    /// The field is volatile, so a flag set on one thread is seen by readers on others without a
    /// lock.
    /// </summary>
    public volatile bool IsInvalidated;
}
