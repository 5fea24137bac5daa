/*
 * Copies the calibration results passed in into a read-only list, which is empty when none are
 * given.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;

public sealed class CalibrateZeroLevelResult
{
    public readonly IReadOnlyList<ICalibrationResult> Results;
    
    public CalibrateZeroLevelResult(params ICalibrationResult[] results)
    {
        Results = results.ToList().AsReadOnly();
    }
}
