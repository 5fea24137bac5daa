using TelnoRen.Licensing.Core;

namespace TelnoRen.Model.Interfaces.FeatureFlags.Categories.Activities;

/// <summary>
/// Feature flags for the "SOFTBALL" activity category.
/// Controls availability of softball analysis tasks.
/// </summary>
public interface ISoftballActivityFlagsModel : IFlagsModel, IDisposable
{
    /// <summary>
    /// Enables access to the "SOFTBALL BATTING" task.
    /// Controls visibility of the softball batting analysis team item and tasks.
    /// </summary>
    IObservable<bool> IsSoftballBattingEnabled { get; }

    /// <summary>
    /// Enables access to the "SOFTBALL PITCHING" task.
    /// Controls visibility of the softball pitching analysis team item and tasks.
    /// </summary>
    IObservable<bool> IsSoftballPitchingEnabled { get; }
}
