/*
 * Gives the reason a launch monitor link ended; Unknown is the default value 0.
 */
namespace MelraLin.Collect.Core.LaunchMonitor {
    public enum DisconnectReasonEnum {
        Unknown,
        ConnectionLost,
        DisconnectByUser
    }
}
