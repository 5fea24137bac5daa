/*
 * Launch monitor brands a license can support, each tied to a flag key through FlagAttribute. Five
 * members take values 0 to 4. Each Supported alias repeats its member's value and key, so either
 * name yields the same key from AsFlag. These HW_LM_ keys are separate from the HW_ keys in
 * FlagHardwareEnum.
 */
namespace TelnoRen.Licensing.Core.FeatureFlags
{
    public enum FlagLaunchMonitorEnum
    {
        [Flag("HW_LM_TRACKMAN", "Supports the use of TrackMan launch monitors.")]
        TrackMan,
        [Flag("HW_LM_GALDARIO", "Supports the use of GaldaRio launch monitors.")]
        GaldaRio,
        [Flag("HW_LM_TRUGOLF_E6", "Supports the use of TruGolf E6 launch monitors.")]
        TruGolfE6,
        /// <summary>
        /// Foresight here is 3, unlike FlagBrandingEnum.Foresight, which is 0 with a BRANDING_ key.
        /// </summary>
        [Flag("HW_LM_FORESIGHT", "Supports the use of Foresight launch monitors.")]
        Foresight,
        [Flag("HW_LM_SKYTRAK", "Supports the use of SkyTrak launch monitors.")]
        SkyTrak,

        // Names the current FeatureFlags models use; each alias carries its member's key, so
        // AsFlag finds the key whichever name Enum.GetName returns.
        [Flag("HW_LM_TRACKMAN", "Supports the use of TrackMan launch monitors.")]
        TrackManSupported = TrackMan,
        [Flag("HW_LM_GALDARIO", "Supports the use of GaldaRio launch monitors.")]
        GaldaRioSupported = GaldaRio,
        [Flag("HW_LM_TRUGOLF_E6", "Supports the use of TruGolf E6 launch monitors.")]
        TruGolfE6Supported = TruGolfE6,
        [Flag("HW_LM_FORESIGHT", "Supports the use of Foresight launch monitors.")]
        ForesightSupported = Foresight,
        [Flag("HW_LM_SKYTRAK", "Supports the use of SkyTrak launch monitors.")]
        SkyTrakSupported = SkyTrak,
    };
}
