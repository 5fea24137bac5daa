namespace TelnoRen.Model.Interfaces.Station;

/// <summary>
/// AllStationsUnhealthy here matches the obsolete directory flag of the same name.
/// </summary>
public enum StationSwitchState
{
    Idle,
    Switching,
    Failed,
    AllStationsUnhealthy,
}
