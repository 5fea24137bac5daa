/*
 * Softball batting (0) and pitching (1) activity flags; there are no aliases, so each value has
 * one name.
 */
namespace TelnoRen.Licensing.Core.FeatureFlags
{
    public enum FlagSoftballActivityEnum
    {
        [Flag("ACTIVITY_SOFTBALL_BATTING", "Allows user to use softball batting activity.")]
        SoftballBatting,
        [Flag("ACTIVITY_SOFTBALL_PITCHING", "Allows user to use the softball pitching activity.")]
        SoftballPitching
    };
}
