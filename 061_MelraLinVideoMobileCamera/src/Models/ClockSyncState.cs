namespace MelraLin.Video.MobileCamera.Models;

/// <summary>
/// Per-device clock sync state.
/// </summary>
public enum ClockSyncState
{
    /// <summary>No sync data has arrived from this device.</summary>
    Unsynced,

    /// <summary>Clock offset fresh and within tolerance.</summary>
    Locked,

    /// <summary>Clock offset stale but still within tolerance.</summary>
    Holdover,

    /// <summary>Clock offset out of range.</summary>
    Stale,
}
