/*
 * Describes one pressure pad as placed in a layout, built like the force plate info either from
 * explicit values or from layout and device settings. Unlike the force plate, it also carries Flip
 * and Mirror, which only the settings constructor fills; the explicit constructor leaves both
 * false. Equality uses address, center, anchor, identifier, rotation and layout id, leaving out
 * orientation as well as Id, name, version, Flip and Mirror.
 */
using System.Diagnostics;
using MelraLin.Collect.Core.PressurePad;
using MelraLin.Collect.Core.PressurePad.Versions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Settings.Program;
using UnitsNet;
using static UnitsNet.NumberExtensions.NumberToAngle.NumberToAngleExtensions;

namespace TelnoRen.Model.Setup;

[DebuggerDisplay("PressurePadInfo Identifier: {Identifier}")]
public sealed class PressurePadInfo : SensorPlateInfoBase<PressurePadIdentifier, PressurePadAddress, PressurePadVersion>
    , IEquatable<PressurePadInfo>
{
    public PressurePadInfo(PressurePadIdentifier identifier, PressurePadAddress address, PressurePadVersion pressurePadVersion, Length2d centerPosition, Length2d anchor, Angle rotationCcw, Angle orientation, string name, Guid? id = default, Guid? layoutDeviceId = default)
    {
        this.Id = id ?? Guid.NewGuid();

        CenterPosition = centerPosition;
        Anchor = anchor;

        Identifier = identifier ?? throw new ArgumentNullException(nameof(identifier));
        Address = address;
        Version = pressurePadVersion ?? throw new ArgumentNullException(nameof(pressurePadVersion));
        RotationCcw = rotationCcw;
        Orientation = orientation;
        Name = name ?? throw new ArgumentNullException(nameof(name));
        this.LayoutDeviceId = layoutDeviceId ?? Guid.Empty;
    }

    public PressurePadInfo(PressurePadIdentifier identifier, PressurePadAddress address, PressurePadVersion pressurePadVersion, PressurePadSettings layoutSettings, PressurePadDeviceSettings deviceSettings, Guid? id = default)
    {
        Identifier = identifier ?? throw new ArgumentNullException(nameof(identifier));
        Address = address;
        Version = pressurePadVersion ?? throw new ArgumentNullException(nameof(pressurePadVersion));
        this.Id = id ?? Guid.NewGuid();

        // A null layoutSettings gives zero position, anchor and orientation, an empty name and an
        // empty layout id; deviceSettings is read without a check and must not be null.
        CenterPosition = layoutSettings?.CenterPosition ?? Length2d.Zero;
        Anchor = layoutSettings?.Anchor ?? Length2d.Zero;
        // Rotation is always zero from settings; the device settings contribute only Flip and
        // Mirror.
        RotationCcw = Angle.Zero;
        Flip = deviceSettings.Flip;
        Mirror = deviceSettings.Mirror;

        Orientation = layoutSettings?.Orientation ?? Angle.Zero;
        Name = layoutSettings?.Name ?? string.Empty;
        LayoutDeviceId = layoutSettings?.LayoutDeviceId ?? Guid.Empty;
    }

    public override PressurePadAddress Address { get; }
    public override Length2d Anchor { get; }
    public override Length2d CenterPosition { get; }
    public bool Flip { get; }
    public override Guid Id { get; }
    public override PressurePadIdentifier Identifier { get; }
    public override Guid LayoutDeviceId { get; }
    public bool Mirror { get; }
    public override string Name { get; }
    public override Angle Orientation { get; }
    public override Angle RotationCcw { get; }
    public override PressurePadVersion Version { get; }

    public bool Equals(PressurePadInfo? other)
    {
        if (other == null)
            return false;
        // The class does not overload ==, so this is a reference check.
        if (this == other)
            return true;

        // Two pads that differ only in orientation, flip or mirror compare equal, and GetHashCode
        // hashes the same six fields to stay consistent with that.
        return Address.Equals(other.Address) && CenterPosition.Equals(other.CenterPosition) && Anchor.Equals(other.Anchor) && Identifier.Equals(other.Identifier) && RotationCcw.Equals(other.RotationCcw, Angle.Zero) && LayoutDeviceId.Equals(other.LayoutDeviceId);
    }

    public override bool Equals(object? obj)
    {
        if (obj == null)
            return false;

        if (ReferenceEquals(this, obj))
            return true;

        return obj.GetType() == this.GetType() && Equals((PressurePadInfo)obj);
    }

    public override int GetHashCode() =>
        HashCode.Combine(Address, CenterPosition, Anchor, Identifier, RotationCcw, LayoutDeviceId);
}

public static class PressurePadInfoExtensionMethods
{
    extension(PressurePadInfo info)
    {
        // Name, rotation, flip, mirror, version and Id are not written to the settings; the device
        // type is taken from the identifier.
        public PressurePadSettings ToPressurePadSettings() =>
            new()
            {
                DeviceType = info.Identifier.Type,
                Identifier = info.Identifier,
                Address = info.Address,
                CenterPosition = info.CenterPosition,
                Anchor = info.Anchor,
                Orientation = info.Orientation,
                LayoutDeviceId = info.LayoutDeviceId
            };
    }

    extension(Tuple<IPressurePadDevice, PressurePadInfo> pressurePadTuple)
    {
        // Identifier and address come from the connected device and orientation, name and layout
        // id from the existing info; both center position and anchor are reset to zero, unlike the
        // force plate version which keeps the anchor, and Flip and Mirror come back false.
        public PressurePadInfo ToPressurePadInfo(PressurePadVersion pressurePadVersion) =>
            new(
                pressurePadTuple.Item1.Identifier,
                pressurePadTuple.Item1.Address,
                pressurePadVersion,
                Length2d.Zero,
                Length2d.Zero,
                Angle.Zero,
                pressurePadTuple.Item2.Orientation,
                pressurePadTuple.Item2.Name,
                layoutDeviceId: pressurePadTuple.Item2.LayoutDeviceId
            );
    }
}
