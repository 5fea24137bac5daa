namespace TelnoRen.ViewModel.Interfaces.Settings.Hardware;

/// <summary>
/// A single hardware slot (FP or PP position) with its current device selection state.
/// </summary>
/// <param name="LayoutPositionId">The layout slot ID.</param>
/// <param name="PositionName">Display name of the slot (e.g. "Left Plate", "Left Pad").</param>
/// <param name="SelectedDeviceId">Currently assigned device ID, or null if the slot is empty.</param>
/// <param name="AvailableDeviceIds">Pre-filtered list of device IDs allowed for this slot type.</param>
/// <param name="IsPressurePad">Whether this is a pressure pad slot (vs. force plate).</param>
public sealed record SlotDeviceOption(
    Guid LayoutPositionId,
    string PositionName,
    string? SelectedDeviceId,
    IReadOnlyList<string> AvailableDeviceIds,
    bool IsPressurePad = false);
