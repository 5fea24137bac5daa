using System.Collections.Immutable;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Protocol;

namespace TelnoRen.Model.Interfaces.Station;

/// <summary>
/// Immutable UI-facing snapshot of a station's current
/// membership / version / identification state.
/// </summary>
/// <param name="StationId">The DB Guid for this station row.</param>
/// <param name="Name">User-typed name from the StationList screen.</param>
/// <param name="SensorPlateVersion">
/// The <c>ISensorPlateVersion.VersionNumber</c> matching this station's
/// DeviceLayout.
/// </param>
/// <param name="DeviceLayoutId">
/// The DB <c>DeviceLayout.Id</c> this station is bound to.
/// </param>
/// <param name="Handedness">
/// Operator-designated handedness for <see cref="Student"/>; null when no
/// player is active.
/// </param>
/// <param name="Readiness">Aggregate readiness — see <see cref="StationReadiness"/>.</param>
/// <param name="ActivePlayer">
/// Currently-identified <see cref="Student"/>, or null when no one has been
/// signed in to this station.
/// </param>
/// <param name="ForcePlateSlots">
/// Ordered force-plate slot collection: SlotIndex 0 = left, 1 = right, 2..∞ extras.
/// </param>
/// <param name="PressurePadSlots">
/// Ordered pressure-pad slot collection: SlotIndex 0 = left, 1 = right, 2..∞ extras.
/// </param>
/// <param name="ForcePlateIdentifiers">
/// All force-plate canonical-lowercase serial identifiers in this station,
/// regardless of whether they've been bucketed into a slot.
/// </param>
/// <param name="PressurePadIdentifiers">
/// Same contract as <see cref="ForcePlateIdentifiers"/> for pressure pads.
/// </param>
public sealed record StationSnapshot(
    Guid StationId,
    string Name,
    int SensorPlateVersion,
    Guid DeviceLayoutId,
    Handedness? Handedness,
    StationReadiness Readiness,
    Student? ActivePlayer,
    ImmutableArray<PlateSlotAssignment> ForcePlateSlots,
    ImmutableArray<PlateSlotAssignment> PressurePadSlots,
    ImmutableArray<string> ForcePlateIdentifiers,
    ImmutableArray<string> PressurePadIdentifiers);
