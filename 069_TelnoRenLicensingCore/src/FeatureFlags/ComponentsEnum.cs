namespace TelnoRen.Licensing.Core.FeatureFlags
{
    /// <summary>
    /// Keys for optional add-on components enabled by a license.
    /// </summary>
    public enum ComponentsEnum
    {
        [Flag("COMPONENT_KCS", "Enables the KCS component from Torbetro (provides Key Metrics).")]
        COMPONENT_KCS
    };
}
