using MelraLin.Utils.Rx;

namespace TelnoRen.Model.Interfaces.FeatureFlags.Categories;

/// <summary>
/// Feature flags for license and user management features.
/// Controls access to user limits, company management, and licensing-related functionality.
/// </summary>
public interface ILicenseFlagsModel : IFlagsModel, IDisposable
{
    /// <summary>
    /// Skips the user selection screen and loads users directly based on the location ID.
    /// </summary>
    IObservableProperty<bool> SkipUserSelection { get; }
    /// <summary>
    /// Allows the user to choose a sport.
    /// </summary>
    IObservableProperty<bool> CanSelectSport { get; }
    
    /// <summary>
    /// Auto starts the capture buffering when the app starts.
    /// </summary>
    IObservableProperty<bool> AutoStartBuffering { get; }
    /// <summary>
    /// Turns on the assessment test mode.
    /// </summary>
    IObservableProperty<bool> AssessmentTest { get; }
}
