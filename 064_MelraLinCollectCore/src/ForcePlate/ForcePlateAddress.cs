/*
 * Identifies a force plate connection by an address string plus a device type. Equality and
 * hashing cover both parts, so instances can serve as dictionary or set keys. The debugger view
 * and ToString both show the type first, then the address.
 */
using System.Diagnostics;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using TelnoRen.Collect.HardwareVersions;

namespace MelraLin.Collect.Core.ForcePlate;

[DebuggerDisplay("{Type} {Address}")]
public readonly struct ForcePlateAddress : IHardwareDeviceAddress<string, ForcePlateDeviceType>, IEquatable<ForcePlateAddress>
{
    public const string NotSet = "ForcePlateAddress-NotSet";

    public ForcePlateAddress(string address, ForcePlateDeviceType type)
    {
        Address = address;
        Type = type;
    }

    public string Address { get; }

    public ForcePlateDeviceType Type { get; }

    public bool Equals(ForcePlateAddress other)
    {
        // Two addresses with the same string but different device types are not equal.
        return string.Equals(Address, other.Address) && Type == other.Type;
    }

    public bool Equals(IHardwareDeviceAddress<string, ForcePlateDeviceType>? other)
    {
        // A null other yields false, because Type is then compared with a null nullable value.
        return string.Equals(Address, other?.Address) && Type == other?.Type;
    }

    public override bool Equals(object? obj)
    {
        if (ReferenceEquals(null, obj))
        {
            return false;
        }
        return obj is ForcePlateAddress address && Equals(address);
    }

    public override int GetHashCode()
    {
        // A null Address hashes as 0, which keeps the hash consistent with Equals, where two null
        // addresses compare equal.
        return ((Address?.GetHashCode() ?? 0) * 397) ^ (int)Type;
    }

    public override string ToString()
    {
        return $"{Type} - {Address}";
    }
}
