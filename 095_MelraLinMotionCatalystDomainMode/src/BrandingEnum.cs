namespace MelraLin.MotionCatalyst.DomainModel;

/// <summary>
/// Values are implicit positions, so inserting before the end shifts stored numbers.
/// </summary>
public enum BrandingEnum
{
    None,
    SensorEdge,
    Foresight,
    SkyTrak,
    TrackMan,
    PelviRa
}
