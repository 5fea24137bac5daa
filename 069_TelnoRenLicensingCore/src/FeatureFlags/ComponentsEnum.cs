namespace TelnoRen.Licensing.Core.FeatureFlags
{
    /// <summary>
    /// Keys for optional add-on components enabled by a license.
    /// </summary>
    public enum ComponentsEnum
    {
        [Flag("COMPONENT_KCS", "Enables the KCS component from Torbetro (provides Key Metrics).")]
        COMPONENT_KCS,

        // Names the current FeatureFlags models use; each alias carries its member's key, so
        // AsFlag finds the key whichever name Enum.GetName returns.
        [Flag("COMPONENT_KCS", "Enables the KCS component from Torbetro (provides Key Metrics).")]
        KCSEnabled = COMPONENT_KCS,
    };
}
