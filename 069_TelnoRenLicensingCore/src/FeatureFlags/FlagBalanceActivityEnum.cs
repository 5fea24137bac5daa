/*
 * Balance activities a license can enable, each member tagged with the flag key AsFlag returns.
 * Values run from 0 to 3 in declaration order. Each Include alias shares its original's value and
 * key, so either name yields the same key.
 */
namespace TelnoRen.Licensing.Core.FeatureFlags
{
    public enum FlagBalanceActivityEnum
    {
        [Flag("ACTIVITY_STATIC_BALANCE", "Allows user to use static balance activity.")]
        StaticBalance,
        [Flag("ACTIVITY_UPPER_BODY_PLANK", "Allows user to use upper body plank activity.")]
        UpperBodyPlank,
        [Flag("ACTIVITY_DYNAMIC_BALANCE", "Allows user to use dynamic balance activity.")]
        DynamicBalance,
        [Flag("ACTIVITY_DROP_LANDING", "Allows user to use drop landing activity.")]
        DropLanding,

        // Names the current FeatureFlags models use; each alias carries its member's key, so
        // AsFlag finds the key whichever name Enum.GetName returns.
        [Flag("ACTIVITY_STATIC_BALANCE", "Allows user to use static balance activity.")]
        IncludeStaticBalance = StaticBalance,
        [Flag("ACTIVITY_UPPER_BODY_PLANK", "Allows user to use upper body plank activity.")]
        IncludeUpperBodyPlank = UpperBodyPlank,
        [Flag("ACTIVITY_DYNAMIC_BALANCE", "Allows user to use dynamic balance activity.")]
        IncludeDynamicBalance = DynamicBalance,
        /// <summary>
        /// This last alias equals DropLanding (3), so a member appended after it without an
        /// explicit value takes 4 and stays distinct.
        /// </summary>
        [Flag("ACTIVITY_DROP_LANDING", "Allows user to use drop landing activity.")]
        IncludeDropLanding = DropLanding,
    };
}
