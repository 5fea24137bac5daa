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
    // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
    MissingDevice = NoDevicesDetected,
    ResolutionAmbiguous = UnresolvedPositionAssignment,
    DeviceVersionMismatch = VersionMismatch,
    UncalibratedDevice = PlateNotCalibrated,
    AutoAssignProposal = 6,
    UnverifiedDevice = 7,
}

/// <summary>
/// Tells how urgently a calibration needs redoing, in order of rising urgency.
/// </summary>
public enum CalibrationStaleness
{
    Current,
    Recommended,
    Mandatory,
    // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
    Fresh = Current,
    Due = Recommended,
    StaleButReusable = Recommended,
    Recalibrate = Mandatory,
    Uncalibrated = 3,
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
    // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
    NoActiveVersion = NoConfiguredPlateVersion,
    NoLayoutGeometry = NoDeviceLayout,
    NoConnectedDevices = NoConnectedPlates,
    SensorPlateSourceConflict = 64,
    CalibrationOverlap = 128,
}

public enum AutoAssignConfidence
{
    Full,
    StationOnly,
    None,
    // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
    Confirmed = Full,
    Exact = Full,
    High = Full,
    Confident = Full,
    NeedsAssignment = None,
    Likely = 3,
    Derived = 4,
    Identity = 5,
    SensorCount = 6,
    Proposed = 7,
    AmbiguousMultipleDevices = 8,
    TransformMatch = 9,
    Partial = 10,
}

public enum DeviceOutcomeReason
{
    Assigned,
    Ambiguous,
    Excess,
    InvalidRecall,
    ManualOverride,
    // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
    NeedsAssignment = 5,
    NoStation = 6,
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
    // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
    Confirmed = Complete,
    Detected = 6,
    Conflicted = 7,
}

public enum DeviceConnectionState
{
    Connected,
    Offline,
    Detecting,
    Unknown,
    // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
    Online = Connected,
    Connecting = Detecting,
    OsVerified = 4,
    Unassigned = 5,
}

public enum AssignmentConflictPolicy
{
    Reject,
    MoveWithWarning,
    ReplaceOldest,
}
