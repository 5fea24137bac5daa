namespace TelnoRen.Licensing.Core.FeatureFlags
{
    /// <summary>
    /// Keys for general startup and testing behaviour.
    /// </summary>
    public enum FlagLicenseEnum
    {
        [Flag("SKIP_USER_SELECTION", "Skip user selection and select the first one.")]
        SkipUserSelection,
        [Flag("AUTO_START_BUFFERING", "Auto start buffering when entering in Analysis.")]
        AutoStartBuffering,
        [Flag("ASSESSMENT_TEST", "Enable Assessment test.")]
        AssessmentTest,

        // Names the current FeatureFlags models use; each alias carries its member's key, so
        // AsFlag finds the key whichever name Enum.GetName returns.
        [Flag("AUTO_START_BUFFERING", "Auto start buffering when entering in Analysis.")]
        IsAutoStartBuffer = AutoStartBuffering,
    };
}
