namespace TelnoRen.Model.Interfaces.FeatureFlags.Categories.Activities;

/// <summary>
/// Feature flags for the "BALANCE" activity category.
/// Controls availability of balance-related analysis tasks including static and dynamic balance tests.
/// </summary>
public interface IBalanceActivityFlagsModel : IFlagsModel, IDisposable
{
    /// <summary>
    /// Enables access to the "STATIC BALANCE" task.
    /// Controls visibility of;
    /// Loadway,
    /// Balance
    /// </summary>
    IObservable<bool> IsStaticBalanceEnabled { get; }

    /// <summary>
    /// Enables access to the "UPPER BODY PLANK" task.
    /// Controls visibility of;
    /// Balance
    /// </summary>
    IObservable<bool> IsUpperBodyPlankEnabled { get; }

    /// <summary>
    /// Enables access to the "DYNAMIC BALANCE" task.
    /// Controls visibility of;
    /// Equilibrium
    /// </summary>
    IObservable<bool> IsDynamicBalanceEnabled { get; }

    /// <summary>
    /// Enables access to the "DROP LANDING" tasks.
    /// Controls visibility of;
    /// Landings
    /// </summary>
    IObservable<bool> IsDropLandingEnabled { get; }
}
