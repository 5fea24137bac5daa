/*
 * Lists force plate error kinds; OK is 0, and NoError is another name for it, so the two compare
 * equal.
 */
namespace MelraLin.Collect.Core.ForcePlate {
    public enum ForcePlateErrorType {
        OK,
        Unknown,
        DeviceLost,
        ZeroSetFailed,
        // 021 Dialogs/SensorPlateConfiguration/ForcePlateStatusVM's name (alias).
        NoError = OK,
    }
}
