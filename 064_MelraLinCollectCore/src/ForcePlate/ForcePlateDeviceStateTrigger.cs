/*
 * Lists the triggers that can drive changes of force plate device state.
 */
namespace MelraLin.Collect.Core.ForcePlate {
    public enum ForcePlateDeviceStateTrigger {
        Initialize,
        InitializeCompleted,
        Start,
        Stop,
        ErrorOccurred,
        Initialized,
        StartMeasuring,
        StopMeasuring,
        FatalError,
    }
}
