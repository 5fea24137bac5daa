/*
 * Carries the outcome of a pressure-pad zero-set calibration. It passes the identifier's Type as
 * text, the identifier, the result type and the fixed PressurePad device group to the base result,
 * and keeps the measured zero frame alongside them.
 */
using MelraLin.Collect.Core.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using TelnoRen.Collect.HardwareVersions;

namespace MelraLin.Collect.Core.PressurePad;
using DeviceType = MelraLin.MotionCatalyst.DomainModel.Collect.DeviceType; // ICalibrationResult.DeviceGroup is the DomainModel device kind

public sealed class CalibrationResultPressurePad(
    PressurePadIdentifier deviceId,
    ZeroSetResultType resultType,
    PressurePadZeroFrame measuredZeroLevel)
    : CalibrationResultBase<string, PressurePadDeviceType>(
        deviceId.Type.ToString(), deviceId, resultType, DeviceType.PressurePad)
{
    public readonly PressurePadZeroFrame MeasuredZeroLevel = measuredZeroLevel;

    public override string ToString()
    {
        // The summary leaves out MeasuredZeroLevel and prints only the base identity and result
        // state.
        return $"Group: [{DeviceGroup}], type: [{DeviceTypeName}], id: [{DeviceId}], state: [{ResultType}]";
    }
}
