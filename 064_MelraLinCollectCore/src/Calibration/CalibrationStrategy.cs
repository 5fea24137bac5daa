/*
 * Lists the ways a calibration can be run or skipped; Undefined is the default value 0.
 */
namespace MelraLin.Collect.Core.Calibration {
    public enum CalibrationStrategy {
        Undefined,
        Skip,
        PerformAutoBlockedRetryWithForcedCalibration,
        PerformAutoCalibration,
        PerformForcedCalibration,
    }
}
