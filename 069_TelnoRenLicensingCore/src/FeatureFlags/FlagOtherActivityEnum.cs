/*
 * A single free movement activity flag with value 0.
 */
namespace TelnoRen.Licensing.Core.FeatureFlags
{
    public enum FlagOtherActivityEnum
    {
        [Flag("ACTIVITY_FREE_MOVEMENT", "Allows user to use free movement activity.")]
        FreeMovement
    };
}
