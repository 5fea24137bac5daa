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
    // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
    System = 7,
    User_Interface = 8,
    // 110 Onboarding/OnboardingGuideModel, Layout/LayoutFavoritesModel. ToString may print an alias.
    Ui = User_Interface,
    Widgets = Layout,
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
    // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
    Hardware = 8,
    UiControl_PressureParameters = 9,
    // 110 Onboarding/OnboardingGuideModel, State/SportActivityModel, Layout/LayoutFavoritesModel.
    OnboardingGuide = Onboarding,
    ActivitySport = Activity,
    CustomLayout = FavoriteLayout,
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
    // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
    HardwareAmplifierPromptShown = 19,
    FeatureUsageAction_AmplifierPlateSelected = 20,
    // 110 Onboarding/OnboardingGuideModel, State/SportActivityModel, Layout/LayoutFavoritesModel.
    OpenSlideShow = Opened,
    ViewSlide = Viewed,
    Add = Added,
    LayoutAdded = Added,
    LayoutApplied = Applied,
    LayoutDeleted = Deleted,
}
