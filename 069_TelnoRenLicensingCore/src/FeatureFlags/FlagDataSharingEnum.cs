namespace TelnoRen.Licensing.Core.FeatureFlags
{
    /// <summary>
    /// Key for the data sharing opt-in choice.
    /// </summary>
    public enum FlagDataSharingEnum
    {
        [Flag("DATA_SHARING_ENABLED", "Allows the user to choose whether to share data with Northwind Labs.")]
        Enabled,

        // Names the current FeatureFlags models use; each alias carries its member's key, so
        // AsFlag finds the key whichever name Enum.GetName returns.
        [Flag("DATA_SHARING_ENABLED", "Allows the user to choose whether to share data with Northwind Labs.")]
        IsEnabled = Enabled,
    };
}
