namespace TelnoRen.ViewModel.Interfaces.Capture;

/// <summary>
/// Traffic light levels, from Green to Red.
/// </summary>
public enum TrafficLightStateEnum
{
    Green,
    Orange,
    Red
}
