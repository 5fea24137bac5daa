/*
 * Kinds of pressure pad failure, from connection and read errors to missing drivers or
 * configuration.
 */
namespace TelnoRen.Collect.Interfaces.Structures
{
    public enum PPErrorType
    {
        Unknown,
        CouldNotConnect,
        LostConnectionDuringRead,
        ErrorReadingData,
        DriversNotInstalled,
        ConfigurationFailed
    }
}
