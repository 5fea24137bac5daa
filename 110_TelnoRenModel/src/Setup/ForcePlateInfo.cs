/*
 * Describes one force plate as placed in a layout: its identity, address, hardware version,
 * position, anchor, rotation, orientation and name. It is built either from explicit values or
 * from layout settings plus device settings, and can be turned back into layout settings or
 * rebuilt for a connected device. Equality covers placement and identity only, so infos with
 * different Ids, names or versions can still compare equal.
 */
using System.Diagnostics;
using MelraLin.Collect.Core.ForcePlate;
using MelraLin.Collect.Core.ForcePlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Settings.Program;
using UnitsNet;
using static UnitsNet.NumberExtensions.NumberToAngle.NumberToAngleExtensions;

namespace TelnoRen.Model.Setup;

[DebuggerDisplay("ForcePlateInfo Identifier: {Identifier}")]
public sealed class ForcePlateInfo : SensorPlateInfoBase<ForcePlateIdentifier, ForcePlateAddress, IForcePlateVersion>
    , IEquatable<ForcePlateInfo>
{
    public ForcePlateInfo(ForcePlateIdentifier identifier, ForcePlateAddress address, IForcePlateVersion forcePlateVersion, Length2d centerPosition, Length2d anchor, Angle rotationCcw, Angle orientation, string name, Guid? id = default, Guid? layoutDeviceId = default)
    {
        this.Id = id ?? Guid.NewGuid();

        CenterPosition = centerPosition;
        Anchor = anchor;

        Identifier = identifier ?? throw new ArgumentNullException(nameof(identifier));
        Address = address;
        Version = forcePlateVersion ?? throw new ArgumentNullException(nameof(forcePlateVersion));
        RotationCcw = rotationCcw;
        Orientation = orientation;
        Name = name ?? throw new ArgumentNullException(nameof(name));
        this.LayoutDeviceId = layoutDeviceId ?? Guid.Empty;
    }

    public ForcePlateInfo(ForcePlateIdentifier identifier, ForcePlateAddress address, IForcePlateVersion forcePlateVersion, ForcePlateSettings layoutSettings, ForcePlateDeviceSettings deviceSettings, Guid? id = default)
    {
        Identifier = identifier ?? throw new ArgumentNullException(nameof(identifier));
        Address = address;
        Version = forcePlateVersion ?? throw new ArgumentNullException(nameof(forcePlateVersion));
        this.Id = id ?? Guid.NewGuid();

        // A null layoutSettings gives zero position, anchor and orientation, an empty name and an
        // empty layout id; deviceSettings is read without a check and must not be null.
        CenterPosition = layoutSettings?.CenterPosition ?? Length2d.Zero;
        Anchor = layoutSettings?.Anchor ?? Length2d.Zero;
        // The stored rotation is a plain number of degrees, so a RotateCcw of 90 becomes an Angle
        // of 90 degrees.
        RotationCcw = deviceSettings.RotateCcw.Degrees();
        Orientation = layoutSettings?.Orientation ?? Angle.Zero;
        Name = layoutSettings?.Name ?? string.Empty;
        LayoutDeviceId = layoutSettings?.LayoutDeviceId ?? Guid.Empty;
    }

    public override ForcePlateAddress Address { get; }
    public override Length2d Anchor { get; }
    public override Length2d CenterPosition { get; }
    public override Guid Id { get; }
    public override ForcePlateIdentifier Identifier { get; }
    public override Guid LayoutDeviceId { get; }
    public override string Name { get; }
    public override Angle Orientation { get; }
    public override Angle RotationCcw { get; }
    public override IForcePlateVersion Version { get; }

    public bool Equals(ForcePlateInfo? other)
    {
        if (other == null)
            return false;
        // The class does not overload ==, so this is a reference check.
        if (this == other)
            return true;
        // Angles are compared with zero tolerance; Id, Name and Version are left out, and
        // GetHashCode combines the same seven fields so equal infos hash alike.
        return Address.Equals(other.Address) && CenterPosition.Equals(other.CenterPosition) && Anchor.Equals(other.Anchor) && Identifier.Equals(other.Identifier) && RotationCcw.Equals(other.RotationCcw, Angle.Zero) && Orientation.Equals(other.Orientation, Angle.Zero) && LayoutDeviceId.Equals(other.LayoutDeviceId);
    }

    public override bool Equals(object? obj)
    {
        if (obj == null)
            return false;

        if (ReferenceEquals(this, obj))
            return true;

        return obj.GetType() == this.GetType() && Equals((ForcePlateInfo)obj);
    }

    public override int GetHashCode() =>
        HashCode.Combine(Address, CenterPosition, Anchor, Identifier, RotationCcw, Orientation, LayoutDeviceId);
}

public static class ForcePlateInfoExtensionMethods
{
    extension(ForcePlateInfo info)
    {
        // Name, rotation, version and Id are not written to the settings; the device type is taken
        // from the identifier.
        public ForcePlateSettings ToForcePlateSettings() =>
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

    extension(Tuple<IForcePlateDevice, ForcePlateInfo> forcePlateTuple)
    {
        // Identifier and address come from the connected device, while anchor, orientation, name
        // and layout id come from the existing info; center position and rotation are reset to
        // zero and a new Id is made.
        public ForcePlateInfo ToForcePlateInfo(IForcePlateVersion forcePlateVersion) =>
            new(
                forcePlateTuple.Item1.Identifier,
                forcePlateTuple.Item1.Address,
                forcePlateVersion,
                Length2d.Zero,
                forcePlateTuple.Item2.Anchor,
                Angle.Zero,
                forcePlateTuple.Item2.Orientation,
                forcePlateTuple.Item2.Name,
                layoutDeviceId: forcePlateTuple.Item2.LayoutDeviceId
            );
    }
}
