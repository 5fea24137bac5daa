namespace TelnoRen.Model.Interfaces.FeatureFlags.Categories.Activities;

/// <summary>
/// Feature flags for the "JUMP" activity category.
/// Controls availability of jump-related analysis tasks.
/// </summary>
public interface IJumpActivityFlagsModel : IFlagsModel, IDisposable
{
    /// <summary>
    /// Enables access to the "COUNTERMOVEMENT JUMP" task.
    /// Controls visibility of;
    /// VerticalJump
    /// </summary>
    IObservable<bool> IsCounterMovementJumpEnabled { get; }

    /// <summary>
    /// Enables access to the "REPEATED HOPS" task.
    /// Controls visibility of;
    /// Hop
    /// </summary>
    IObservable<bool> IsRepeatedHopsEnabled { get; }

    /// <summary>
    /// Enables access to the "SQUAT JUMP" task.
    /// Controls visibility of;
    /// VerticalJump
    /// </summary>
    IObservable<bool> IsSquatJumpEnabled { get; }

    /// <summary>
    /// Enables access to the "LOADED JUMPS" task.
    /// Controls visibility of;
    /// VerticalJump
    /// </summary>
    IObservable<bool> IsLoadedJumpsEnabled { get; }

    /// <summary>
    /// Enables access to the "DROP JUMP" task.
    /// Controls visibility of;
    /// VerticalJump
    /// </summary>
    IObservable<bool> IsDropJumpEnabled { get; }

    /// <summary>
    /// Enables access to the "LATERAL BOUND ON OFF" task.
    /// Controls visibility of;
    /// LateralBound
    /// </summary>
    IObservable<bool> IsLateralBoundOnOffEnabled { get; }

    /// <summary>
    /// Enables access to the "LATERAL BOUND ON OFF ON" task.
    /// Controls visibility of;
    /// LateralBound
    /// </summary>
    IObservable<bool> IsLateralBoundOnOffOnEnabled { get; }

    /// <summary>
    /// Enables access to the "LATERAL BOUND OFF ON OFF" task.
    /// Controls visibility of;
    /// LateralBound
    /// </summary>
    IObservable<bool> IsLateralBoundOffOnOffEnabled { get; }
}
