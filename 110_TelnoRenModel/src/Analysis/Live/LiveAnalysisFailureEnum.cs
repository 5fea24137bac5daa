namespace TelnoRen.Model.Analysis.Live;

public enum LiveAnalysisFailureEnum
{
    DeviceNotConnected,
    DeviceLayoutConfigurationProblem,
    SensorPlateNotReady,
    CheckFailed,
    // 021 Dialogs/SensorPlateConfiguration/SensorPlateConfigurationDialogVM: the sensor plate did not
    // start capturing (timed out / failed its poll), i.e. it is not ready (aliases).
    SensorPlateStartCaptureTimeoutFailure = SensorPlateNotReady,
    SensorPlateStartCapturePoll = SensorPlateNotReady
}
