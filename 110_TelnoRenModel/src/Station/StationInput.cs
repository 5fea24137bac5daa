using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.SensorPlate.Versions;

namespace TelnoRen.Model.Station;

/// <summary>
/// Immutable input payload for station negotiation use cases.
/// Groups parameters that are always passed together to StationNegotiator
/// and StationNegotiationService methods.
/// </summary>
/// <param name="StationId">Station identifier.</param>
/// <param name="Name">Station display name (used in UI status messages).</param>
/// <param name="Positions">
/// The full discovered sensor complement from the Collect layer.
/// This is the superset the negotiator searches across — it determines
/// which plate configuration wins in the scoring algorithm.
/// Never treat this list as the active configuration; always go through the negotiator.
/// </param>
/// <param name="PreviousAssignments">
/// Plate slot assignments from the previous negotiation run, used as a
/// sticky pre-order during hill-climbing. Empty on first activation or
/// after explicit reset.
/// </param>
/// <param name="PreviousPressurePadAssignments">
/// Pressure pad slot assignments from the previous negotiation run. Empty
/// on first activation or after explicit reset.
/// </param>
/// <param name="PpPositions">
/// Pressure pads discovered on this station's sensor complement. Empty for stations
/// without pressure pads (FP2-style). When non-empty, the negotiator picks a single
/// active PP from this list after plate scoring and surfaces it on
/// <see cref="StationConfiguration.SelectedPressurePad"/>.
/// </param>
public sealed record StationInput(
    Guid StationId,
    string Name,
    IReadOnlyList<ForcePlateDescriptor> Positions,
    IReadOnlyList<TelnoRen.Model.Interfaces.Station.PlateSlotAssignment> PreviousAssignments,
    IReadOnlyList<TelnoRen.Model.Interfaces.Station.PlateSlotAssignment> PreviousPressurePadAssignments,
    IReadOnlyList<PressurePadDescriptor> PpPositions)
{
    /// <summary>
    /// Four-argument form for plate-only callers: both pressure pad lists default to empty arrays,
    /// so a station built this way has no pressure pads and no prior pad choices, and consumers
    /// never see null for those properties.
    /// </summary>
    public StationInput(
        Guid StationId,
        string Name,
        IReadOnlyList<ForcePlateDescriptor> Positions,
        IReadOnlyList<TelnoRen.Model.Interfaces.Station.PlateSlotAssignment> PreviousAssignments)
        : this(StationId, Name, Positions, PreviousAssignments, Array.Empty<TelnoRen.Model.Interfaces.Station.PlateSlotAssignment>(), Array.Empty<PressurePadDescriptor>()) { }

    /// <summary>
    /// Five-argument form keeps prior pressure pad slot assignments but still sets PpPositions to
    /// an empty array. Prior pad choices can therefore arrive with no discovered pads to match them
    /// against, so consumers must not assume the two pad lists are non-empty together.
    /// </summary>
    public StationInput(
        Guid StationId,
        string Name,
        IReadOnlyList<ForcePlateDescriptor> Positions,
        IReadOnlyList<TelnoRen.Model.Interfaces.Station.PlateSlotAssignment> PreviousAssignments,
        IReadOnlyList<TelnoRen.Model.Interfaces.Station.PlateSlotAssignment> PreviousPressurePadAssignments)
        : this(StationId, Name, Positions, PreviousAssignments, PreviousPressurePadAssignments, Array.Empty<PressurePadDescriptor>()) { }
}
