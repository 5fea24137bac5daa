/*
 * Identifies a pressure pad connection by an address string together with its device type, and
 * treats two addresses as equal only when both parts match.
 */
using System.Diagnostics;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using TelnoRen.Collect.HardwareVersions;


namespace MelraLin.Collect.Core.PressurePad;

/// <summary>
/// Provides hardware connection information for the pressure pad
/// </summary>
[DebuggerDisplay("{Type} {Address}")]
public readonly struct PressurePadAddress : IHardwareDeviceAddress<string, PressurePadDeviceType>, IEquatable<PressurePadAddress>
{
    public PressurePadAddress(string address, PressurePadDeviceType type)
    {
        Address = address;
        Type = type;
    }

    public string Address { get; }

    /// <summary>
    /// Device type of the pressure pad
    /// </summary>
    public PressurePadDeviceType Type { get; }

    /// <inheritdoc />
    public bool Equals(PressurePadAddress other)
    {
        return string.Equals(Address, other.Address)
               && Type == other.Type;
    }

    /// <inheritdoc />
    public bool Equals(IHardwareDeviceAddress<string, PressurePadDeviceType>? other)
    {
        // When other is null, Type is compared against a null nullable, which is false, so the
        // result is false even if Address is also null.
        return string.Equals(Address, other?.Address)
               && Type == other?.Type;
    }

    /// <inheritdoc />
    public override bool Equals(object? obj)
    {
        if (obj is null)
            return false;

        // Only boxed PressurePadAddress values can be equal here, not other implementations of the
        // interface.
        return obj is PressurePadAddress address && Equals(address);
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // A null Address hashes as 0, and the 397 factor spreads the address hash before the type
        // is XORed in.
        return ((Address?.GetHashCode() ?? 0) * 397) ^ (int) Type;
    }

    /// <inheritdoc />
    public override string ToString()
    {
        return $"{Type} - {Address}";
    }
}
