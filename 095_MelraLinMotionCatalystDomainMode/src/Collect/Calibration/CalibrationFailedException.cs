namespace MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;

/// <summary>
/// Thrown when calibration failed, e.g. when a hardware tare did not zero the plate.
/// </summary>
public class CalibrationFailedException : Exception
{
    public readonly IReadOnlyList<ICalibrationResult> Results;
    
    public CalibrationFailedException(IReadOnlyList<ICalibrationResult> results, string message)
        : base($"Calibration failed: {message}")
    {
        // Stored as given, with no copy and no null check.
        Results = results;
    }

    public CalibrationFailedException(ICalibrationResult result, string message)
        : base($"Calibration failed: {message}")
    {
        Results = new List<ICalibrationResult>() { result };
    }
}
