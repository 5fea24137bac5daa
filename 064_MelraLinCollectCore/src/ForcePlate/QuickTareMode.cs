/*
 * Lists the two quick tare modes; Opportunistic is the default value 0.
 */
namespace MelraLin.Collect.Core.ForcePlate {
    public enum QuickTareMode {
        Opportunistic,
        BiasRecovery,
    }
}
