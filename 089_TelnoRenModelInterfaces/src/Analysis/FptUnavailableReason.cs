namespace TelnoRen.Model.Interfaces.Analysis;

public enum FptUnavailableReason
{
    /// <summary>
    /// None means the data is available.
    /// </summary>
    None,
    NoFaceOnCalibration,
    NoMocapData,

    // Names 110 TakeAnalysis and Helpers/FptUnavailableWarningsEntry use. ToString may print an alias.
    Available = None,
    NoCalibration = NoFaceOnCalibration,
    MissingVisualsCalibration = NoFaceOnCalibration,
    MissingMotionCapture = NoMocapData,
}
