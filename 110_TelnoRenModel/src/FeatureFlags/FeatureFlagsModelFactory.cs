/*
 * Assembles the feature flag model for a product by building one flag model per category and
 * handing them all to a single FeatureFlagsModel. Only the license and key-metrics categories
 * receive the product model; the activity categories are first gathered into one activity model by
 * CreateActivityFlags.
 */
using TelnoRen.Model.FeatureFlags.Categories;
using TelnoRen.Model.FeatureFlags.Categories.Activities;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.FeatureFlags;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories.Activities;

namespace TelnoRen.Model.FeatureFlags;

public static class FeatureFlagsModelFactory {

    /// <summary>
    /// Each call builds new instances of every category model, so separate calls never share flag
    /// state.
    /// </summary>
    public static IFeatureFlagsModel Create( IProductModel productModel ) {
        var drawingModel  = new DrawingToolFlagsModel();

        var licenseFeatures     = new LicenseFlagsModel( productModel );
        var lesson              = new LessonFlagsModel();
        var hardware            = new HardwareFlagsModel();
        var users               = new UsersFlagsModel();
        var branding            = new BrandingFlagsModel();
        var launchMonitorModel  = new LaunchMonitorFlagsModel();
        var keyMetricsFlagsModel = new KeyMetricsFlagsModel( productModel );
        var analysisFlagsModel = new AnalysisFlagsModel();

        var activities = CreateActivityFlags();
        var dataBoxLayoutFlagsModel = new DataBoxLayoutFlagsModel();

        // The arguments are positional, so their order must match the FeatureFlagsModel
        // constructor parameters.
        var singleFeatureFlagsModel = new FeatureFlagsModel( drawingModel, licenseFeatures, lesson, hardware, users, branding, launchMonitorModel, keyMetricsFlagsModel, analysisFlagsModel, activities, dataBoxLayoutFlagsModel, new DataSharingFlagsModel(), new ComponentFlagsModel() );
        return singleFeatureFlagsModel;
    }

    /// <summary>
    /// Public, so callers can build the activity flags by themselves; each call returns fresh
    /// models.
    /// </summary>
    public static IActivityFlagsModel CreateActivityFlags() {
        var activityFlagsModel  = new ActivityFlagsModel(
            new GolfActivityFlagsModel(),
            new BaseballFlagsModel(),
            new SoftballFlagsModel(),
            new BalanceActivityFlagsModel(),
            new JumpActivityFlagsModel(),
            new OtherActivityFlagsModel(),
            new SkiActivityFlagsModel(),
            new StrengthActivityFlagsModel() );
        return activityFlagsModel;
    }

}
