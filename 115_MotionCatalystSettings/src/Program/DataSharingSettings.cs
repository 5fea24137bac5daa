namespace MotionCatalyst.Settings.Program;

/// <summary>
/// User consent for opt-in anonymous ML dataset contribution.
/// </summary>
public sealed class DataSharingSettings
{
    /// <summary>
    /// Last observed consent answer. <see langword="null"/> = not yet asked (default). <see langword="true"/> = opted in.
    /// <see langword="false"/> = opted out.
    /// </summary>
    public bool? Consented { get; set; }
}
