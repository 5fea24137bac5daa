namespace MotionCatalyst.Logging;

/// <summary>
/// Well known tags that can be applied when reporting errors
/// </summary>
public abstract class ErrorReportingTags
{
    /// <summary>
    /// These strings are emitted as tag values, so renaming one splits reports from earlier events.
    /// </summary>
    public const string TagCrash = "crash";
    public const string TagDev = "dev";
    public const string TagExitingApp = "Exiting";
}
