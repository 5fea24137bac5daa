namespace MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;

/// <summary>
/// Thrown when a hardware tare did not zero the plate.
/// </summary>
public sealed class TareResidualExceedsToleranceException : CalibrationFailedException
{
    /// <summary>
    /// Fixed message; these constructors take no custom text.
    /// </summary>
    private const string ErrorMessage = "Hardware tare did not zero the plate.";

    public TareResidualExceedsToleranceException(IReadOnlyList<ICalibrationResult> results)
        : base(results, ErrorMessage)
    {
    }

    public TareResidualExceedsToleranceException(ICalibrationResult result)
        : base(result, ErrorMessage)
    {
    }
}
