/*
 * Strength activities a license can enable, each tied to a flag key. There are seven members and
 * no aliases, with values 0 to 6 in order. PlyoPushUp and PushUp are separate flags with separate
 * keys.
 */
namespace TelnoRen.Licensing.Core.FeatureFlags
{
    public enum FlagStrengthActivityEnum
    {
        [Flag("ACTIVITY_ISOMETRIC_MID_THIGH_PULL", "Allows user to use isometric mid-thigh pull activity.")]
        IsometricMidThighPull,
        [Flag("ACTIVITY_PLYO_PUSH_UP", "Allows user to use plyo-push up activity.")]
        PlyoPushUp,
        [Flag("ACTIVITY_PUSH_UP", "Allows user to use push up activity.")]
        PushUp,
        [Flag("ACTIVITY_SQUAT", "Allows user to use squat activity.")]
        Squat,
        [Flag("ACTIVITY_DEADLIFT", "Allows user to use deadlift activity.")]
        Deadlift,
        [Flag("ACTIVITY_CLEAN", "Allows user to use clean activity.")]
        Clean,
        [Flag("ACTIVITY_SNATCH", "Allows user to use snatch activity.")]
        Snatch
    };
}
