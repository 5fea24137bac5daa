namespace TelnoRen.Model.Interfaces.Station;

/// <summary>
/// None means not busy; the other values say which step blocks configuration.
/// </summary>
public enum StationConfigurabilityBusyReason
{
    None,
    DetectionInProgress,
    Committing,
    // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
    AutoAssignInProgress = DetectionInProgress,
    WaitingForUser = 3,
}
