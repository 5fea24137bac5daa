namespace MelraLin.DomainModel.Core;

/// <summary>
/// The kind of golf club a take was recorded with.
/// </summary>
public enum ClubTypeEnum
{
    Unknown = 0,
    Driver,
    Wood,
    Hybrid,
    Iron,
    Wedge,
    Putter,
    Other,

    // Further club kinds callers name.
    DriverClubs,
    custom,
    individual,
    Pitching,
    SwedgeLobLob,
    GenericFake,

    // Other spellings that callers use for the members above.
    None = Unknown,
    FairwayWood = Wood
}
