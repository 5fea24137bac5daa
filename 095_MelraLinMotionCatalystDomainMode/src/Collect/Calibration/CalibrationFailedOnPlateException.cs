/*
 * Carries the CalibrationEndedResult that stopped the start, which is also written into the
 * message, along with the calibration results.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;

public sealed class CalibrationFailedOnPlateException : CalibrationCouldNotStartException
{
    public CalibrationEndedResult Reason { get; }
    public IReadOnlyList<ICalibrationResult> Results { get; }

    public CalibrationFailedOnPlateException(
        CalibrationEndedResult reason,
        IReadOnlyList<ICalibrationResult>? results)
        : base($"Can't start, calibration failed [{reason}].")
    {
        Reason = reason;
        // A null results argument becomes an empty array, so Results is never null.
        Results = results ?? Array.Empty<ICalibrationResult>();
    }
}
