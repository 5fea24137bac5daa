/*
 * A single ski jump activity flag, separate from the ski jump branding key.
 */
namespace TelnoRen.Licensing.Core.FeatureFlags
{
    public enum FlagSkiActivityEnum
    {
        [Flag("ACTIVITY_SKI_JUMP", "Allows user to use ski jump activity.")]
        SkiJump
    };
}
