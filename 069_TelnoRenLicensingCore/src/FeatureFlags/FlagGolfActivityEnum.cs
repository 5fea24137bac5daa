namespace TelnoRen.Licensing.Core.FeatureFlags
{
    /// <summary>
    /// Keys for the golf activities a license can enable.
    /// </summary>
    public enum FlagGolfActivityEnum
    {
        [Flag("ACTIVITY_GOLF_SWING", "Allows user to use golf swing activity.")]
        GolfSwing,
        [Flag("ACTIVITY_GOLF_PUTTING", "Allows user to use golf putting activity.")]
        GolfPutting,
        [Flag("ACTIVITY_GOLF_DRILL", "Allows user to use golf drill activity.")]
        GolfDrill,

        // Names the current FeatureFlags models use; each alias carries its member's key, so
        // AsFlag finds the key whichever name Enum.GetName returns.
        [Flag("ACTIVITY_GOLF_SWING", "Allows user to use golf swing activity.")]
        IncludeSwing = GolfSwing,
        [Flag("ACTIVITY_GOLF_PUTTING", "Allows user to use golf putting activity.")]
        IncludePutts = GolfPutting,
        [Flag("ACTIVITY_GOLF_DRILL", "Allows user to use golf drill activity.")]
        IncludeDrill = GolfDrill,
    };
}
