/*
 * Lists the states of a force plate device; Uninitialized is the default value 0.
 */
namespace MelraLin.Collect.Core.ForcePlate {
    public enum ForcePlateDeviceState {
        Uninitialized,
        Initializing,
        Idle,
        Measuring,
        ZeroSetting,
        Error,
        Stopped,
        FatalError,
    }
}
