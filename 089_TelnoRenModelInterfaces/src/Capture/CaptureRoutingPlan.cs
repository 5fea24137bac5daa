using System;
using System.Collections.Immutable;

namespace TelnoRen.Model.Interfaces.Capture;

/// <summary>
/// Result of <c>CaptureRoutingService.Route</c>. Ordered (StationId, CaptureChannel)
/// list for deterministic tests + "station disconnected" blocking supplied by
/// CaptureBlockingPolicy in Phase 3. Phase 2 keeps it pure — no cross-station
/// UI side effects; that's Phase 3.
/// </summary>
public sealed record CaptureRoutingPlan(
    ImmutableArray<DeviceRoute> Routes,
    CaptureBlockingReason BlockingReason,
    ImmutableArray<CaptureWarning> Warnings)
{
    /// <summary>True if any Route carries StationId != Guid.Empty.</summary>
    public bool RequiresStationScopedRouting { get; init; }

    /// <summary>
    /// Shared instance with no routes, no warnings and blocking None; RequiresStationScopedRouting
    /// keeps its default of false.
    /// </summary>
    public static CaptureRoutingPlan Empty { get; } = new(
        ImmutableArray<DeviceRoute>.Empty,
        CaptureBlockingReason.None,
        ImmutableArray<CaptureWarning>.Empty);
}

/// <summary>
/// A Guid.Empty StationId marks a route that is not station-scoped.
/// </summary>
public sealed record DeviceRoute(
    string DeviceId,
    Guid StationId,
    int? CaptureChannel,       // null = single-stream (camera, IMU, SwingHMI tablet)
    Guid? LayoutPositionId,    // passthrough from layout
    Station.DeviceKind Kind);

/// <summary>
/// Count aggregates how many occurrences share one Category.
/// </summary>
public sealed record CaptureWarning(string Category, int Count);
