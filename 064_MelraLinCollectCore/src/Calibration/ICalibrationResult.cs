/*
 * Read-only view of one device's calibration outcome: type name, device group, success flag and
 * zero-set result.
 */
namespace MelraLin.Collect.Core.Calibration
{
    /// <summary>
    /// Calibration result object
    /// </summary>
    public interface ICalibrationResult
    {
        string DeviceTypeName { get; }
        DeviceType DeviceGroup { get; }
        bool IsSuccess { get; }
        ZeroSetResultType ResultType { get; }
    }
}
