namespace MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;

/// <summary>
/// Thrown by the automatic calibration when a load was detected on the plate.
/// </summary>
public sealed class AutoAbortedLoadDetectedException : CalibrationFailedException
{
    /// <summary>
    /// Used when the caller gives no message.
    /// </summary>
    private const string ErrorMessage = "Load detected.";

    public AutoAbortedLoadDetectedException(IReadOnlyList<ICalibrationResult> results, string? message = null)
        : base(results, message ?? ErrorMessage)
    {
    }

    public AutoAbortedLoadDetectedException(ICalibrationResult result, string? message = null)
        : base(result, message ?? ErrorMessage)
    {
    }
}
