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
    // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
    Unhealthy = AllStationsUnhealthy,
    Pending = 4,
}
