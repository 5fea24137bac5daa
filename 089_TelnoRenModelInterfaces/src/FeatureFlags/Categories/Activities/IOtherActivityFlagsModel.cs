namespace TelnoRen.Model.Interfaces.FeatureFlags.Categories.Activities;

/// <summary>
/// Feature flags for the "OTHER" activity category.
/// Controls availability of miscellaneous analysis features.
/// </summary>
public interface IOtherActivityFlagsModel : IFlagsModel, IDisposable
{
    /// <summary>
    /// Enables access to the "FREE MOVEMENT" tasks.
    /// Controls visibility of;
    /// Relative COP
    /// </summary>
    IObservable<bool> IsFreeMovementEnabled { get; }
}
