using System.Collections.Immutable;

using MelraLin.Collect.Core.SensorPlate.Versions;
using MotionCatalyst.Settings.Program;


#nullable enable

namespace TelnoRen.Model.Interfaces.Station;

/// <summary>
/// Read-only per-station readiness composite: whether capturing can start, the resolved sensor
/// plate version and device layout, the number of connected force plates and the
/// <see cref="AssignmentBlockers"/> that apply.
/// </summary>
public sealed record StationAssignmentReadiness(
        Guid StationId,
        bool CanStart,
        ISensorPlateVersion? ResolvedVersion,
        DeviceLayoutSetting? ResolvedLayout,
        int ConnectedForcePlateCount,
        AssignmentBlockers Blockers);
