using TelnoRen.Model.Interfaces.FeatureFlags.Categories;
using TelnoRen.Licensing.Core;
using DynamicData;

namespace TelnoRen.Model.Interfaces.FeatureFlags;

/// <summary>
/// Central feature flags model that manages feature availability based on license permissions.
/// Provides reactive observables that control UI visibility, tab availability, and feature access.
///
/// This model implements a hierarchical structure where license features are grouped by category
/// and exposed through specialized models. The design allows for fine-grained control over
/// individual features while maintaining clean separation of concerns.
///
/// All feature flags use reactive programming patterns to automatically update UI elements
/// when license permissions change, ensuring consistent feature availability throughout the application.
/// </summary>
public interface IFeatureFlagsModel : IDisposable
{
    /// <summary>
    /// Gets the drawing tools feature flags model that controls visibility of all drawing tool menu options.
    /// </summary>
    IDrawingToolFlagsModel DrawingTools { get; }

    /// <summary>
    /// Gets the licenses feature flags model that controls visibility of various license features
    /// </summary>
    ILicenseFlagsModel Licenses { get; }

    /// <summary>
    /// Gets the lesson feature flags model that controls visibility of lesson-related features
    /// </summary>
    ILessonFlagsModel Lessons { get; }

    /// <summary>
    /// Gets the hardware feature flags model that controls visibility of hardware features
    /// </summary>
    IHardwareFlagsModel Hardware { get; }

    /// <summary>
    /// Gets the users feature flags model that controls visibility of user management features
    /// </summary>
    IUsersFlagsModel Users { get; }

    /// <summary>
    /// Gets the branding feature flags model that controls visibility of branding features
    /// </summary>
    IBrandingFlagsModel Branding { get; }

    /// <summary>
    /// Gets the launch monitors feature flags model that controls visibility of various launch monitors
    /// </summary>
    ILaunchMonitorFlagsModel LaunchMonitors { get; }

    /// <summary>
    /// Gets the KeyMetrics feature flags model that controls visibility of KeyMetrics
    /// features in data box analysis and export functionality.
    /// </summary>
    IKeyMetricsFlagsModel KeyMetrics { get; }

    /// <summary>
    /// Gets the analysis feature flags model that controls visibility of analysis
    /// features in data box analysis.
    /// </summary>
    IAnalysisFlagsModel Analysis { get; }

    /// <summary>
    /// Gets the data box layout feature flags model that controls visibility of data box layout
    /// features in data box analysis.
    /// </summary>
    Categories.Activities.IDataBoxLayoutFlagsModel DataBoxLayout { get; }

    /// <summary>
    /// Gets the activity feature flags model that controls visibility of activities
    /// in data box analysis.
    /// </summary>
    Categories.Activities.IActivityFlagsModel Activities { get; }

    /// <summary>
    /// Gets the data sharing feature flags model that controls visibility of data sharing features.
    /// </summary>
    IDataSharingFlagsModel DataSharing { get; }

    /// <summary>
    /// Flags for licensed software components; like the other categories, they update whenever
    /// UpdateFeatures is called with a new license.
    /// </summary>
    IComponentFlagsModel ComponentFlagsModel { get; }

    /// <summary>
    /// Gets the list of licensed features as reactive feature flag items.
    /// </summary>
    IObservableList<MelraLin.MotionCatalyst.DomainModel.FeatureFlags.FeatureFlagItem> Flags { get; }

    /// <summary>
    /// Updates all feature flag models based on the provided license features.
    /// This method should be called whenever the license changes to ensure
    /// all feature flags reflect the current permissions.
    /// </summary>
    /// <param name="license">The license containing current feature permissions</param>
    void UpdateFeatures(MotionCatalystLicense license);
}
