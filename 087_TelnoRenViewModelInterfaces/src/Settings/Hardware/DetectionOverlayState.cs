using TelnoRen.Model.Interfaces.Station;

namespace TelnoRen.ViewModel.Interfaces.Settings.Hardware;

/// <summary>
/// Snapshot bound to the detection overlay banner on the sensor plate config page.
/// </summary>
public sealed record DetectionOverlayState(
    DetectionOverlayPhase Phase,
    StatusSeverity Severity,
    string HeadlineText,
    string? DetailText,
    OverlayAction PrimaryAction,
    OverlayAction? SecondaryAction,
    bool ShowProgress,
    int? CurrentPositionIndex,
    int? TotalPositions);
