namespace TelnoRen.ViewModel.Interfaces;

/// <summary>
/// Values are fixed explicitly, so keep them stable if they are stored or compared as integers.
/// </summary>
public enum LaunchMonitorFilterType
{
    Carry = 0,
    SpinRate = 1,
    SmashFactor = 2,
    // Names the present views use (aliases).
    Spin = SpinRate,
    Smash = SmashFactor,
    // 071 General/SearchFilterLaunchMonitor filters the carry distance under this name.
    Distance = Carry,
}
