/*
 * A calibration result for a device that failed as a whole: it holds only the device group and
 * type name and always reports failure with FailedDeviceError, without the device identifier that
 * CalibrationResultBase carries.
 */
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;

namespace MelraLin.Collect.Core.Calibration;
using DeviceType = MelraLin.MotionCatalyst.DomainModel.Collect.DeviceType; // ICalibrationResult.DeviceGroup is the DomainModel device kind
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

public sealed class CalibrationResultDeviceError(DeviceType deviceGroup, string deviceTypeName) : ICalibrationResult
{
    public DeviceType DeviceGroup { get; } = deviceGroup;
    /// <summary>
    /// A null name is stored as "N/A", as in CalibrationResultBase.
    /// </summary>
    public string DeviceTypeName { get; } = deviceTypeName ?? "N/A";
    public bool IsSuccess => false;
    public ZeroSetResultType ResultType => ZeroSetResultType.FailedDeviceError;

    public override string ToString()
    {
        return $"{DeviceGroup} {DeviceTypeName}: {ResultType}";
    }
}

#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
