namespace MelraLin.Collect.Core.ForcePlate;

using MelraLin.Collect.Core.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;
using TelnoRen.Collect.HardwareVersions;
using DeviceType = MelraLin.MotionCatalyst.DomainModel.Collect.DeviceType; // ICalibrationResult.DeviceGroup is the DomainModel device kind

/// <summary>
/// Extended Results for a calculation on a ForcePlate Calibration
/// </summary>
/// <inheritdoc cref="CalibrationResultBase{string, ForcePlateDeviceType}" />
public sealed class CalibrationResultForcePlate
    : CalibrationResultBase<string, ForcePlateDeviceType>
{
    /// <summary>
    /// Raw zero frame captured during calibration; a public readonly field, fixed at construction.
    /// </summary>
    public readonly RawForceZeroFrame MeasuredZeroLevel;

    /// <summary>Net tare residual in kilograms.</summary>
    public double? TareResidualKilograms { get; init; }

    /// <summary>
    /// Initializes a new instance of the <see cref="CalibrationResultForcePlate"/> class.
    /// </summary>
    /// <param name="deviceId">The device identifier.</param>
    /// <param name="resultType">Type of the result.</param>
    /// <param name="measuredZeroLevel">The measured zero level.</param>
    public CalibrationResultForcePlate(ForcePlateIdentifier deviceId, ZeroSetResultType resultType, RawForceZeroFrame measuredZeroLevel)
        : base(deviceId.Type.ToString(), deviceId, resultType, DeviceType.ForcePlate)
    {
        MeasuredZeroLevel = measuredZeroLevel;
    }

    /// <inheritdoc />
    public override string ToString()
    {
        // Leaves out the measured zero level and the tare residual. Log them separately if needed.
        return $"Group: [{DeviceGroup}], type: [{DeviceTypeName}], id: [{DeviceId}], state: [{ResultType}]";
    }
}
