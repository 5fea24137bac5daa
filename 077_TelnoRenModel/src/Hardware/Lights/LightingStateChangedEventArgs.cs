using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Hardware.Lights;

/// <summary>
/// Event args for lighting state changed events, containing the new state.
/// </summary>
public sealed class LightingStateChangedEventArgs(LightingState state) : EventArgs
{
    /// <summary>
    /// Public field, not a property, so handlers can reassign it.
    /// </summary>
    public LightingState State = state;
}
