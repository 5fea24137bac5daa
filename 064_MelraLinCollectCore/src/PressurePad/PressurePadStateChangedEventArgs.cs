namespace MelraLin.Collect.Core.PressurePad;

/// <summary>
/// Carries the state a pressure pad device has just entered.
/// </summary>
public class PressurePadStateChangedEventArgs : EventArgs
{
    public PressurePadStateChangedEventArgs(PPDeviceState state)
    {
        State = state;
    }

    public PPDeviceState State { get; }
}
