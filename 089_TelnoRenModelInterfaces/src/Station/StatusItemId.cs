/*
 * Identifies each status item a station can report. Members take values from 0 upward in
 * declaration order and have no aliases, so inserting a member in the middle renumbers every later
 * member and changes any value already stored as a number.
 */
namespace TelnoRen.Model.Interfaces.Station;

public enum StatusItemId
{
    AllDevicesReady,
    CalibrationCurrent,
    CalibrationRecommended,
    CalibrationFileRequired,
    CalibrationMandatory,
    CalibrationNotDone,
    AllDevicesConnected,
    DeviceOffline,
    AllDevicesOffline,
    NoDevicesDetected,
    DevicesDetectedNotAssigned,
    AllPositionsAssigned,
    PositionsNotSet,
    UnassignedPositions,
    ExcessDevicesDetected,
    AmplifierConflictWithSelfDescribing,
    PlatesDisabledForSession,
    VersionMismatch,
    DeviceTypeMismatch,
    WildcardTransformInUse,
    SetupIncomplete,
    DetectionInProgress,
    PlateNotCalibrated,
}
