namespace TelnoRen.Model.Interfaces.Capture;

/// <summary>
/// Why a capture cannot start right now; None is the only value that allows it.
/// </summary>
public enum CaptureBlockingReason
{
    None,             // Can capture
    NoActiveStation,  // No session or no active station
    RequiresIdentification, // Multiple students, task not applicable to any
    NoConnectedDevices, // No devices connected at all
    AmbiguousAssignment, // Multiple capture sources match — user must choose
    InternalError,    // Transient or unexpected system state,
    // Names the TelnoRen.Model code uses: aliases of the members above, then new values.
    Ready = None,
    EmptyDeviceList = NoConnectedDevices,
    NeedsUserInput = RequiresIdentification,
    RequiresReview = AmbiguousAssignment,
    ProjectionFailed = InternalError,
    Unassigned = 6,
    DuplicateStationAssignment = 7,
}
