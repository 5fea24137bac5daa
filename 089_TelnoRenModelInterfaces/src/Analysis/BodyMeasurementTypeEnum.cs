namespace TelnoRen.Model.Interfaces.Analysis;

public enum BodyMeasurementTypeEnum
{
    /// <summary>
    /// Unknown is the first member and is used when no foot has been detected.
    /// </summary>
    Unknown,
    LeftFoot,
    RightFoot,
    BothFeet,

    // Names 110 DataViews/ForcePlateView, CombinedForcePlateView and Entries/DataIdealRangeHelper use.
    Undefined = Unknown,
    /// <summary>Measured on the whole force plate, not per foot.</summary>
    ForcePlate = 4,
    /// <summary>The force plate measured the person's weight.</summary>
    Weight = 5
}
