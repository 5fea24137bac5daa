namespace TelnoRen.Model.Interfaces.State;

/// <summary>
/// Holds the runtime state of the capture instant replay feature and
/// coordinates cooldown so that the feature never auto-triggers capture immediately
/// after starting.
/// </summary>
public interface IInstantReplayStateModel : IDisposable
{
    /// <summary>
    /// Emits true while instant replay mode is active.
    /// </summary>
    IObservable<bool> IsActive { get; }

    /// <summary>
    /// Sets the active state and starts / restarts the cooldown window.
    /// The feature is eligible to trigger capture only after the cooldown
    /// window has elapsed.
    /// </summary>
    void SetActive(bool value);
}
