/*
 * Models one station with a read-only id, an editable name, a sensor plate version, a device
 * layout id, handedness and an active player, plus a read-only readiness. Force plates and
 * pressure pads are held in two forms: plain identifier lists, and slot assignments that are
 * removed by layout position id. Each form has its own assign, unassign and clear methods.
 * ReplaceSlots swaps both slot lists in one call, and ToSetting converts the station into a
 * StationSetting.
 */
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Protocol;
using MotionCatalyst.Settings.Program;

namespace TelnoRen.Model.Interfaces.Station;

public interface IStation
{
    Guid Id { get; }
    string Name { get; set; }

    int SensorPlateVersion { get; set; }
    Guid DeviceLayoutId { get; set; }

    IReadOnlyList<string> ForcePlateIdentifiers { get; }

    IReadOnlyList<PlateSlotAssignment> ForcePlateSlots { get; }
    IReadOnlyList<PlateSlotAssignment> PressurePadSlots { get; }

    IReadOnlyList<string> PressurePadIdentifiers { get; }

    Handedness? Handedness { get; set; }
    Student? ActivePlayer { get; set; }

    StationReadiness Readiness { get; }

    void AssignForcePlate(string identifier);
    void UnassignForcePlate(string identifier);
    void ClearForcePlates();
    void AssignForcePlateToSlot(PlateSlotAssignment assignment);
    void UnassignForcePlateSlot(Guid layoutPositionId);
    void ClearForcePlateSlots();

    void AssignPressurePad(string identifier);
    void AssignPressurePadToSlot(PlateSlotAssignment assignment);
    void UnassignPressurePad(string identifier);
    void UnassignPressurePadSlot(Guid layoutPositionId);
    void ClearPressurePads();
    void ClearPressurePadSlots();

    void ReplaceSlots(IReadOnlyList<PlateSlotAssignment> fpSlots, IReadOnlyList<PlateSlotAssignment> ppSlots);

    StationSetting ToSetting();
}
