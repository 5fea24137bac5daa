using TelnoRen.Licensing.Core;

namespace TelnoRen.Model.Interfaces.FeatureFlags.Categories
{
    /// <summary>
    /// Base interface for all feature flag models that provide reactive observables
    /// controlling feature availability and visibility throughout the application.
    ///
    /// Feature flags use reactive programming patterns to update UI elements, tabs,
    /// and other components when license permissions change.
    /// </summary>
    public interface IFlagsModel : IDisposable
    {
        /// <summary>
        /// Subscribes to feature flag observables and sets up reactive bindings
        /// that control UI visibility and feature availability based on license features.
        ///
        /// This method establishes the connection between license feature flags
        /// and various application components (tabs, menus, UI elements).
        /// </summary>
        /// <param name="license">The license object containing feature flag permissions</param>
        void SubscribeFlags(MotionCatalystLicense license);
    }
}
