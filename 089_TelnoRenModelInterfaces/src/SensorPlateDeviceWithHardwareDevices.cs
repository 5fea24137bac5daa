/*
 * Pairs a sensor plate device with the data device models found for it and a version detected from
 * them, and gives the pair value equality. Equality checks the plate, the detected version and the
 * devices, with devices compared in order by SequenceEqual. So the same devices listed in a
 * different order make two instances unequal. The display name uses the detected version's name
 * when there is one and otherwise the plate's own name.
 */
using System.Collections.Generic;
using System.Linq;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Utils;
using MelraLin.Utils.Extensions;

namespace TelnoRen.Model.Interfaces;

/// <summary>
///     Combination of IDataDeviceModel classes needed to know how to assemble a Hardware Device
/// </summary>
public sealed class SensorPlateDeviceWithHardwareDevices(
    ISensorPlateDevice device,
    ISensorPlateVersion detectedSensorPlateVersion, IReadOnlyCollection<IDataDeviceModel> devices)
    : IEquatable<SensorPlateDeviceWithHardwareDevices>
{
    public ISensorPlateDevice SensorPlateDevice { get; } =
        device ?? throw new ArgumentNullException(nameof(device));

    public IReadOnlyCollection<IDataDeviceModel> Devices { get; } =
        devices ?? throw new ArgumentNullException(nameof(devices));

    /// <summary>
    ///     Detected DeviceInstruction based on found DataDevices. This should be very close to SensorPlateDevice.DeviceInstruction
    ///     but is hardware/DataDevice-derived.
    /// </summary>
    public ISensorPlateVersion? SensorPlateVersionDetected { get; } = detectedSensorPlateVersion;

    /// <summary>
    /// Warnings come only from the plate device, not from the data devices. The plate's null check
    /// above runs first.
    /// </summary>
    public IReadOnlyCollection<Warning> Warnings { get; } = device.Warnings;

    public override bool Equals(object? obj)
    {
        if (obj is null) return false;
        if (ReferenceEquals(this, obj)) return true;
        // The class is sealed, so this exact type check only rejects objects of other types.
        if (obj.GetType() != GetType()) return false;
        return Equals((SensorPlateDeviceWithHardwareDevices)obj);
    }

    /// <summary>
    /// Each field is multiplied by 397 and XORed in turn. Device hashes are combined by
    /// GetHashCodeAggregate seeded with 17, and a null detected version adds 0.
    /// </summary>
    public override int GetHashCode() =>
        (SensorPlateDevice.GetHashCode() * 397 ^ Devices.GetHashCodeAggregate(17)) * 397 ^
        (SensorPlateVersionDetected is not null ? SensorPlateVersionDetected.GetHashCode() : 0);

    public bool Equals(SensorPlateDeviceWithHardwareDevices? other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;
        return Equals(SensorPlateDevice, other.SensorPlateDevice) &&
               Equals(SensorPlateVersionDetected, other.SensorPlateVersionDetected) &&
               Devices.SequenceEqual(other.Devices);
    }

    public override string ToString() =>
        $"{GetName()}, {SensorPlateDevice}, {string.Join(", ", Devices)}";

    public string GetName() => SensorPlateVersionDetected?.Name ?? SensorPlateDevice.GetName();
}
