/*
 * Binds one device's calibration, held as a delegate that is not run at construction, to the
 * strategy, device group, type name and id that describe it. StartAsync invokes the delegate on
 * each call and hands back its task unchanged.
 */
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;

namespace MelraLin.Collect.Core.Calibration;
using DeviceType = MelraLin.MotionCatalyst.DomainModel.Collect.DeviceType; // ICalibrationResult.DeviceGroup is the DomainModel device kind
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

public sealed class CalibrationTask(
    CalibrationStrategy strategy,
    DeviceType deviceGroup,
    string deviceType,
    string deviceId,
    Func<CancellationToken, Task<ICalibrationResult>> runCalibrationTask)
{
    /// <summary>
    /// Kept private; it appears only in DeviceName and ToString.
    /// </summary>
    private readonly string _deviceId = deviceId;

    public DeviceType DeviceGroup { get; } = deviceGroup;
    public string DeviceTypeName { get; } = deviceType;
    public readonly CalibrationStrategy Strategy = strategy;

    private readonly Func<CancellationToken, Task<ICalibrationResult>> _runCalibrationTask = runCalibrationTask;

    public string DeviceName
    {
        get { return $"{DeviceGroup} {DeviceTypeName} [{_deviceId}]"; }
    }

    public Task<ICalibrationResult> StartAsync(CancellationToken ct = default)
    {
        // This is not an async method, so an exception thrown synchronously by the delegate
        // escapes here instead of faulting the returned task.
        return _runCalibrationTask(ct);
    }


    public override string ToString()
    {
        return $"Strategy: [{Strategy}], group: [{DeviceGroup}], type: [{DeviceTypeName}], id: [{_deviceId}]]";
    }
}

#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
