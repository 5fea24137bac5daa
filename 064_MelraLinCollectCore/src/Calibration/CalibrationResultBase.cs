using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Collect.Calibration;

namespace MelraLin.Collect.Core.Calibration;
using DeviceType = MelraLin.MotionCatalyst.DomainModel.Collect.DeviceType; // ICalibrationResult.DeviceGroup is the DomainModel device kind

#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

/// <summary>
/// Generic base class for calibration results that carry a typed <see cref="DeviceId"/>.
/// </summary>
/// <typeparam name="TIdentifier">Identifier type (e.g., <c>string</c> for NI cDAQ serial, <c>int</c> for scale index).</typeparam>
/// <typeparam name="THardwareType">Hardware type enum (e.g., <c>NICDAQModule</c>, <c>ForcePlateSerialDeviceType</c>).</typeparam>
public abstract class CalibrationResultBase<TIdentifier, THardwareType> : ICalibrationResult
{
    /// <summary>
    /// DeviceId is the only member that carries the typed identifier. Other results are seen only
    /// through the shared interface.
    /// </summary>
    public readonly IHardwareDeviceIdentifier<TIdentifier, THardwareType> DeviceId; 
    public string DeviceTypeName { get; }
    public DeviceType DeviceGroup { get; }

    public bool IsSuccess { get; }

    public ZeroSetResultType ResultType { get; }

    protected CalibrationResultBase(
        string deviceTypeName, 
        IHardwareDeviceIdentifier<TIdentifier, THardwareType> deviceId, 
        ZeroSetResultType resultType, 
        DeviceType deviceGroup)
    {
        // A null type name becomes "N/A".
        DeviceTypeName = deviceTypeName ?? "N/A";
        DeviceId = deviceId;
        ResultType = resultType;
        DeviceGroup = deviceGroup;
        IsSuccess = ResultType == ZeroSetResultType.OK;        
    }
}

#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
