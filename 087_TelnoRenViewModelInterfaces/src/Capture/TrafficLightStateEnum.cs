namespace TelnoRen.ViewModel.Interfaces.Capture;

/// <summary>
/// Traffic light levels, from Green to Red.
/// </summary>
public enum TrafficLightStateEnum
{
    Green,
    Orange,
    Red,
    // Names the present views use (aliases).
    Ready = Green,
    Buffering = Orange,
    Error = Red
}
