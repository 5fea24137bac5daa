/*
 * Commands that change stations: the switch mode, multi-station use, whole configurations, the
 * active station, adding and removing stations, and the players on them. Devices are assigned by
 * kind, force plate or pressure pad. Each kind has a void call and a WithResult call that returns
 * an AssignmentResult, and layout position ids are optional in both. SaveStations is a separate
 * call. The last group of methods feeds in auto-assignment, distribution, calibration,
 * participation and configuration-source changes.
 */
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MotionCatalyst.Settings.Program;

namespace TelnoRen.Model.Interfaces.Station;

public interface IStationCommands
{
    void SetSwitchMode(StationSwitchMode mode);
    void SetMultiStationUserEnabled(bool enabled);
    void ApplyConfiguration(StationConfiguration configuration);

    void SetActiveStation(Guid stationId);
    void SwitchStation(StationSwitchReason reason, Guid? targetId = null);

    IStation AddStation(string? name = null);
    void RemoveStation(Guid stationId);
    void AssignPlayerToStation(Guid stationId, Student player);
    void ClearStationPlayer(Guid stationId);
    void RotatePlayerOnStation(Guid stationId);
    void SwapPlayersBetweenStations(Guid stationA, Guid stationB);

    [Obsolete("Use AssignForcePlateToStation or AssignPressurePadToStation")]
    void AssignPlateToStation(Guid stationId, string forcePlateIdentifier);
    [Obsolete("Use UnassignDeviceFromStation")]
    void RemovePlateFromStation(Guid stationId, string forcePlateIdentifier);
    [Obsolete("Use ClearStationDeviceAssignments")]
    void ClearStationPlates(Guid stationId);

    void AssignForcePlateToStation(Guid stationId, string deviceId, Guid? layoutPositionId = null);
    /// <summary>
    /// Leaving out conflictPolicy applies MoveWithWarning, the same default as the pressure-pad
    /// variant below.
    /// </summary>
    AssignmentResult AssignForcePlateToStationWithResult(Guid stationId, string deviceId, Guid? layoutPositionId = null, AssignmentConflictPolicy conflictPolicy = AssignmentConflictPolicy.MoveWithWarning);
    void AssignPressurePadToStation(Guid stationId, string deviceId, Guid? layoutPositionId = null);
    AssignmentResult AssignPressurePadToStationWithResult(Guid stationId, string deviceId, Guid? layoutPositionId = null, AssignmentConflictPolicy conflictPolicy = AssignmentConflictPolicy.MoveWithWarning);
    void UnassignDeviceFromStation(Guid stationId, string deviceIdentifier);
    void ClearStationDeviceAssignments(Guid stationId);
    void ReplaceStationSlots(Guid stationId, IReadOnlyList<PlateSlotAssignment> fpSlots, IReadOnlyList<PlateSlotAssignment> ppSlots);

    void SaveStations();

    /// <summary>
    /// Returns an auto-assignment result for one station from a sensor plate version and a
    /// collection of connected force plate devices.
    /// </summary>
    PlateAutoAssignmentResult TryAutoAssign(Guid stationId, ISensorPlateVersion version, IReadOnlyCollection<IForcePlateDevice> connectedDevices);
    void ApplyDistribution(PlateDistributionResult result);
    void NotifyCalibrationChanged();
    void SetSensorPlateParticipation(SensorPlateParticipation participation);
    void SetPlateConfigurationSource(ConfigurationSource source);
}
