using MelraLin.Utils.Rx;

namespace TelnoRen.Model.Interfaces.FeatureFlags.Categories;

/// <summary>
/// Feature flags for analysis features.
/// </summary>
public interface IAnalysisFlagsModel : IFlagsModel, IDisposable
{
    /// <summary>
    /// Enables force vectors analysis.
    /// </summary>
    IObservableProperty<bool> IsForceVectorsEnabled { get; }

    /// <summary>
    /// Enables motion capture analysis.
    /// </summary>
    IObservableProperty<bool> IsMotionCaptureEnabled { get; }

    /// <summary>
    /// Enables shaft fitting analysis.
    /// </summary>
    IObservableProperty<bool> IsShaftFittingPelviRaEnabled { get; }
}
