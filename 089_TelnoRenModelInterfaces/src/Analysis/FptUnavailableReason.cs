namespace TelnoRen.Model.Interfaces.Analysis;

public enum FptUnavailableReason
{
    /// <summary>
    /// None means the data is available.
    /// </summary>
    None,
    NoFaceOnCalibration,
    NoMocapData,
}
