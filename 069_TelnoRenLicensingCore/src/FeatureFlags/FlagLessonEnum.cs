namespace TelnoRen.Licensing.Core.FeatureFlags
{
    /// <summary>
    /// Key that shows or hides the lesson recording button.
    /// </summary>
    public enum FlagLessonEnum
    {
        [Flag("LESSON_RECORD", "Hide lesson recording button when set to false.")]
        Record,

        // Names the current FeatureFlags models use; each alias carries its member's key, so
        // AsFlag finds the key whichever name Enum.GetName returns.
        [Flag("LESSON_RECORD", "Hide lesson recording button when set to false.")]
        IsRecordVisible = Record,
    };
}
