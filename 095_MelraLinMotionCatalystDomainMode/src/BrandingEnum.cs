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
    PelviRa,
    // The program's own title (110 Analysis/Entries/AnalysisEntryBase default).
    MotionCatalyst = 6
}
