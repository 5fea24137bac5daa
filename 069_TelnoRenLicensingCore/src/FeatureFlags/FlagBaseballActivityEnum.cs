namespace TelnoRen.Licensing.Core.FeatureFlags
{
    /// <summary>
    /// Keys for the baseball activities a license can enable.
    /// </summary>
    public enum FlagBaseballActivityEnum
    {
        [Flag("ACTIVITY_BASEBALL_BATTING", "Allows user to use baseball batting activity.")]
        BaseballBatting,
        [Flag("ACTIVITY_BASEBALL_PITCHING", "Allows user to use the baseball pitching activity.")]
        BaseballPitching,

        // Names the current FeatureFlags models use; each alias carries its member's key, so
        // AsFlag finds the key whichever name Enum.GetName returns.
        [Flag("ACTIVITY_BASEBALL_BATTING", "Allows user to use baseball batting activity.")]
        IncludeBatting = BaseballBatting,
        [Flag("ACTIVITY_BASEBALL_PITCHING", "Allows user to use the baseball pitching activity.")]
        IncludePitching = BaseballPitching,
    };
}
