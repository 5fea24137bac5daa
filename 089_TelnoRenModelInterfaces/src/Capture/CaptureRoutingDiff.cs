namespace TelnoRen.Model.Interfaces.Capture;

/// <summary>
/// Phase 2 shadow-diff record produced by <c>CaptureRoutingService.Diagnose</c>
/// comparing the new station-scoped capture path against the legacy
/// global-pool path. Emitted to Diagnostics for post-deploy verification;
/// no behavioral effect in Phase 2.
/// </summary>
public sealed record CaptureRoutingDiff(
    int LegacyDeviceCount,
    int NewDeviceCount,
    bool DeviceSetMatches,
    string LegacyOutcome,
    string NewOutcome);
