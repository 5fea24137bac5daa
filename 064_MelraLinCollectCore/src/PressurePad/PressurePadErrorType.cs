namespace MelraLin.Collect.Core.PressurePad;

/// <summary>
/// OK is first, so a default value reads as no error.
/// </summary>
public enum PressurePadErrorType
{
    //Enum OKType added to denote instances of IPressurePadDevice that is not in an error state.
    OK,
    Unknown,
    CouldNotConnect,
    LostConnectionDuringRead,
    ErrorReadingData,
    DriversNotInstalled,
    ConfigurationFailed
}
