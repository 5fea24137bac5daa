/*
 * Exception with the three usual constructors (none, a message, or a message with an inner
 * exception); CalibrationFailedOnPlateException derives from it.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;

[Serializable]
public class CalibrationCouldNotStartException : Exception
{
    public CalibrationCouldNotStartException()
    {
    }

    public CalibrationCouldNotStartException(string? message) : base(message)
    {
    }

    public CalibrationCouldNotStartException(string? message, Exception? innerException) : base(message,
        innerException)
    {
    }
}
