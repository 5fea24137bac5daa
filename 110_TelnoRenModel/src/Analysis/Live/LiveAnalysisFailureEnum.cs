namespace TelnoRen.Model.Analysis.Live;

public enum LiveAnalysisFailureEnum
{
    DeviceNotConnected,
    DeviceLayoutConfigurationProblem,
    SensorPlateNotReady,
    CheckFailed
}
