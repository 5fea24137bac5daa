/*
 * Event payload that carries the new lighting state to the handlers of a state change.
 */
namespace TelnoRen.Model.Hardware.Lights;

public sealed class LightingStateChangedEventArgs : EventArgs {
    public Interfaces.LightingState State;
    public LightingStateChangedEventArgs(Interfaces.LightingState state) => State = state;
}
