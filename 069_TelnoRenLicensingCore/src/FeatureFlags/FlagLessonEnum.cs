namespace TelnoRen.Licensing.Core.FeatureFlags
{
    /// <summary>
    /// Key that shows or hides the lesson recording button.
    /// </summary>
    public enum FlagLessonEnum
    {
        [Flag("LESSON_RECORD", "Hide lesson recording button when set to false.")]
        Record
    };
}
