/*
 * Handedness values; Undefined is 0, so a default-initialised value reads as Undefined.
 */
namespace MelraLin.Collect.Core.LaunchMonitor.BriteTix
{
    public enum TORBENIAHandedness
    {
        Undefined,
        Right,
        Left
    }
}
