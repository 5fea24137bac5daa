/*
 * Outcome of one device calibration: device group and type name, success flag and zero-set result.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Collect.Calibration
{
    public interface ICalibrationResult
    {
        DeviceType DeviceGroup { get; }
        string DeviceTypeName { get; }

        bool IsSuccess { get; }
        ZeroSetResultType ResultType { get; }
    }
}
