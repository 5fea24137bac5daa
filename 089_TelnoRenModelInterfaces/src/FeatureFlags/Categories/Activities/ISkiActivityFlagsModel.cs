namespace TelnoRen.Model.Interfaces.FeatureFlags.Categories.Activities;

/// <summary>
/// Feature flags for the "SKI" activity category.
/// Controls availability of ski-related analysis features.
/// </summary>
public interface ISkiActivityFlagsModel : IFlagsModel, IDisposable
{
    /// <summary>
    /// Enables access to the "SKI JUMP" task.
    /// Controls visibility of;
    /// SkiJump
    /// </summary>
    IObservable<bool> IsSkiJumpEnabled { get; }
}
