namespace TelnoRen.ViewModel.Interfaces.Settings.Hardware;

/// <summary>
/// A station's complete set of hardware slots and their selection state.
/// One entry per station, containing all FP and PP dropdowns needed to populate the station column.
/// </summary>
/// <param name="StationId">The station ID.</param>
/// <param name="StationName">Station display name (e.g. "Station 1").</param>
/// <param name="ForcePlateOptions">Force plate slots and their device selections.</param>
/// <param name="PressurePadOptions">Pressure pad slots and their device selections.</param>
/// <param name="AreAllSlotsFilled">Whether every slot in this station has a device assigned.</param>
public sealed record StationSlotGroup(
    Guid StationId,
    string StationName,
    IReadOnlyList<SlotDeviceOption> ForcePlateOptions,
    IReadOnlyList<SlotDeviceOption> PressurePadOptions,
    bool AreAllSlotsFilled)
{
    /// <summary>Whether this station has any FP or PP slots defined in the layout.</summary>
    public bool HasAnyOptions => ForcePlateOptions.Count > 0 || PressurePadOptions.Count > 0;
}
