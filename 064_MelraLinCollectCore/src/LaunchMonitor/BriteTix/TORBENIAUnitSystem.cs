/*
 * Unit system values; undefined is 0, so an unset field defaults to it.
 */
namespace MelraLin.Collect.Core.LaunchMonitor.BriteTix
{
    public enum TORBENIAUnitSystem
    {
        undefined,
        metric,
        imperial
    }
}
