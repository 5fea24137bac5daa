namespace TelnoRen.Model.Interfaces.FeatureFlags.Categories.Activities;

/// <summary>
/// Feature flags for the "GOLF" activity category.
/// Controls availability of golf-related analysis features including swing, putt, and drill analysis.
/// </summary>
public interface IGolfActivityFlagsModel : IFlagsModel, IDisposable
{
    /// <summary>
    /// Enables access to the "GOLF SWING" task.
    /// Controls visibility of;
    /// Swing
    /// Weight Shift
    /// Rotational Ball Flight
    /// </summary>
    IObservable<bool> IsGolfSwingEnabled { get; }

    /// <summary>
    /// Enables access to the "GOLF PUTT" task.
    /// Controls visibility of;
    /// Alignment
    /// Posture
    /// </summary>
    IObservable<bool> IsGolfPuttEnabled { get; }

    /// <summary>
    /// Enables access to the "GOLF DRILL" task.
    /// Controls  visibility of;
    /// Litigation
    /// </summary>
    IObservable<bool> IsGolfDrillEnabled { get; }
}
