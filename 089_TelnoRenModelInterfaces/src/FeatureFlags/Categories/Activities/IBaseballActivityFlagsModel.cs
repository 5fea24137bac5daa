using TelnoRen.Licensing.Core;

namespace TelnoRen.Model.Interfaces.FeatureFlags.Categories.Activities;

/// <summary>
/// Feature flags for the "BASEBALL" activity category.
/// Controls availability of baseball analysis tasks.
/// </summary>
public interface IBaseballActivityFlagsModel : IFlagsModel, IDisposable
{
    /// <summary>
    /// Enables access to the "BASEBALL BATTING" task.
    /// Controls visibility of the baseball batting analysis team item and tasks.
    /// </summary>
    IObservable<bool> IsBaseballBattingEnabled { get; }

    /// <summary>
    /// Enables access to the "BASEBALL PITCHING" task.
    /// Controls visibility of the baseball pitching analysis team item and tasks.
    /// </summary>
    IObservable<bool> IsBaseBallPitchingEnabled { get; }
}
