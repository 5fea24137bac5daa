/*
 * Branding options and one promotion switch, each tied to a flag key through FlagAttribute. The
 * first nine members take values 0 to 8. ForeSight and PromoteMcInSC are aliases that share 0 and
 * 8, and the members after them carry explicit values from 9. ForeSight differs from Foresight
 * only in letter case.
 */
namespace TelnoRen.Licensing.Core.FeatureFlags
{
    public enum FlagBrandingEnum
    {
        [Flag("BRANDING_FORESIGHT", "Controls the display of the ForeSight branding throughout the application.")]
        Foresight,
        [Flag("BRANDING_BRITETIX", "Controls the display of the BriteTix branding throughout the application.")]
        BriteTix,
        [Flag("BRANDING_GALDARIO", "Controls the display of the GaldaRio branding throughout the application.")]
        GaldaRio,
        [Flag("BRANDING_NICKLAUS", "Controls the display of the Nicklaus Academy branding throughout the application.")]
        Nicklaus,
        [Flag("BRANDING_HOME_EDITION", "Controls the display of the Home Edition branding throughout the application.")]
        HomeEdition,
        [Flag("BRANDING_BASEBALL", "Controls the display of the Baseball branding throughout the application.")]
        Baseball,
        [Flag("BRANDING_SOFTBALL", "Controls the display of the Softball branding throughout the application.")]
        Softball,
        [Flag("BRANDING_SKIJUMP", "Controls the display of the Ski Jump branding throughout the application.")]
        SkiJump,
        /// <summary>
        /// This is the only key here without the BRANDING_ prefix.
        /// </summary>
        [Flag("MOTION_CATALYST_PROMOTION", "Promote Motion Catalyst Activities in TelnoRen.")]
        PromoteMotionCatalystInTelnoRen,

        // Names the current FeatureFlags models use; each alias carries its member's key, so
        // AsFlag finds the key whichever name Enum.GetName returns.
        [Flag("BRANDING_FORESIGHT", "Controls the display of the ForeSight branding throughout the application.")]
        ForeSight = Foresight,
        [Flag("MOTION_CATALYST_PROMOTION", "Promote Motion Catalyst Activities in TelnoRen.")]
        PromoteMcInSC = PromoteMotionCatalystInTelnoRen,
        /// <summary>
        /// With the value written out, this member does not depend on its position. An implicit
        /// value continues from the alias just above (8 + 1 = 9). Placed right after ForeSight = 0,
        /// an implicit value would be 1 and clash with BriteTix.
        /// </summary>
        [Flag("BRANDING_EVRORIX", "Controls the display of the Evrorix branding throughout the application.")]
        Evrorix = 9,
        [Flag("BRANDING_MOTION", "Controls the display of the Motion branding throughout the application.")]
        MotionPlatform = 10,
        [Flag("BRANDING_MOUND", "Controls the display of the Mound branding throughout the application.")]
        Mound = 11,
    };
}
