namespace TelnoRen.Model.Interfaces.Analytics.Collect;

/// <summary>
/// Broad area a feature belongs to; Undefined is the default value zero.
/// </summary>
public enum FeatureUsageCategoryEnum
{
    Undefined,
    Analysis,
    DataSharing,
    Product,
    Layout,
    Capture,
    Hardware,

}

/// <summary>
/// Individual features tracked; Undefined is the default value zero.
/// </summary>
public enum FeatureUsageEnum
{
    Undefined,

    Mocap,
    FavoriteLayout,
    DataSharing,
    Onboarding,
    Activity,
    AmplifierDetected,
    AmplifierPlateSelected,
}

/// <summary>
/// What the user did with a feature; None is the default value zero.
/// </summary>
public enum FeatureUsageActionEnum
{
    None,
    Used,
    Viewed,
    Started,
    Completed,
    Canceled,
    Added,
    Deleted,
    Applied,
    Saved,
    Consented,
    Revoked,
    Extracted,
    Uploaded,
    Downloaded,
    Opened,
    Selected,
    Shown,
    Dismissed,

}
