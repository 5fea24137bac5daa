using System.Collections.Immutable;

namespace TelnoRen.Model.Interfaces.Station;

/// <summary>
/// Aggregated setup-readiness status for a single station.
/// </summary>
public sealed record StationSetupStatus(
    Guid StationId,
    int FpAssigned,
    int FpExpected,
    int PpAssigned,
    int PpExpected,
    SlotPositionResolution FpResolution,
    SlotPositionResolution PpResolution,
    bool IsFullyAssigned,
    bool IsCaptureReady);
