namespace TelnoRen.Model.Interfaces.Analysis;

public enum BodyMeasurementTypeEnum
{
    /// <summary>
    /// Unknown is the first member and is used when no foot has been detected.
    /// </summary>
    Unknown,
    LeftFoot,
    RightFoot,
    BothFeet
}
