namespace TelnoRen.Model.Interfaces.Station;

/// <summary>
/// Reasons that capture is blocked for a station.
/// </summary>
public enum CaptureBlockReason
{
    AllDevicesOffline,
    NoDevicesDetected,
    UnresolvedPositionAssignment,
    VersionMismatch,
    PartialStepOnDetection,
    PlateNotCalibrated,
}

/// <summary>
/// Tells how urgently a calibration needs redoing, in order of rising urgency.
/// </summary>
public enum CalibrationStaleness
{
    Current,
    Recommended,
    Mandatory,
}

/// <summary>
/// Each blocker is its own bit, so several can be reported at once. None (0) means nothing blocks
/// assignment.
/// </summary>
[Flags]
public enum AssignmentBlockers
{
    None = 0,
    NoConfiguredPlateVersion = 1 << 0,
    NoDeviceLayout = 1 << 1,
    NoConnectedPlates = 1 << 2,
    StationNotFound = 1 << 3,
    SensorPlateParticipationDisabled = 1 << 4,
    Busy = 1 << 5,
}

public enum AutoAssignConfidence
{
    Full,
    StationOnly,
    None,
}

public enum DeviceOutcomeReason
{
    Assigned,
    Ambiguous,
    Excess,
    InvalidRecall,
    ManualOverride,
}

public enum DeviceKind
{
    /// <summary>
    /// Values are explicit, so they stay stable if members are reordered.
    /// </summary>
    ForcePlate = 0,
    PressurePad = 1,
}

public enum AssignDetectPhase
{
    Idle,
    Detecting,
    Assigned,
    TimedOut,
    Failed,
    Complete,
}

public enum DeviceConnectionState
{
    Connected,
    Offline,
    Detecting,
    Unknown,
}

public enum AssignmentConflictPolicy
{
    Reject,
    MoveWithWarning,
    ReplaceOldest,
}
