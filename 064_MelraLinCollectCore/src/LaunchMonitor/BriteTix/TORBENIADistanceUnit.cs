/*
 * Names three distance units, yds, ft and m, numbered 0 to 2 by default.
 */
namespace MelraLin.Collect.Core.LaunchMonitor.BriteTix
{
    public enum TORBENIADistanceUnit
    {
        yds,
        ft,
        m,
    }
}
