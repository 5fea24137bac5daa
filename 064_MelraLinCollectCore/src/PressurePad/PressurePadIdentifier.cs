/*
 * Identifies a pressure pad by a non-blank string plus a device type. It gives the pair value
 * equality, hashing, ISerializable support and a compact "type.identifier" text form that
 * ToStringId writes and FromStringId reads back.
 */
#region using ...

using MelraLin.MotionCatalyst.DomainModel.Collect;
using TelnoRen.Collect.HardwareVersions;
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

#endregion

namespace MelraLin.Collect.Core.PressurePad;

[DebuggerDisplay("{Type} {Identifier}")]
[Serializable]
public class PressurePadIdentifier : IHardwareDeviceIdentifier<string, PressurePadDeviceType>, ISerializable, IEquatable<PressurePadIdentifier>
{
    /// <summary>
    /// Used by the deserializing constructor when the stored identifier is null.
    /// </summary>
    public const string IdentifierNotSet = "PressurePadIdentifier-NotSet";
    /// <summary>
    /// Leaves Identifier empty, which the two-argument constructor would refuse.
    /// </summary>
    public PressurePadIdentifier()
    {
        Identifier = string.Empty;
        Type = PressurePadDeviceType.Tactilus;
    }

    public PressurePadIdentifier(string identifier, PressurePadDeviceType type)
    {
        if (string.IsNullOrWhiteSpace(identifier)) 
            throw new ArgumentNullException(nameof(identifier));

        Identifier = identifier;
        Type = type;
    }

    public PressurePadIdentifier(SerializationInfo info, StreamingContext context)
    {
        // A null stored value becomes IdentifierNotSet, so Identifier is never null after
        // deserializing.
        Identifier = info.GetValue("identifier", typeof(string)) as string ?? IdentifierNotSet;
        Type = (PressurePadDeviceType)(int)(info.GetValue("type", typeof(int)) ?? PressurePadDeviceType.Undefined);
    }

    public string Identifier { get; }
    public PressurePadDeviceType Type { get; }

    public static PressurePadIdentifier? FromStringId(string? stringId)
    {
        if (string.IsNullOrWhiteSpace(stringId))
            return null;

        // Splits only at the first dot, so "3.A.B" gives type 3 and identifier "A.B". A string
        // without a dot throws here, a non-numeric prefix makes int.Parse throw, and "3." reaches
        // the constructor with an empty identifier and throws ArgumentNullException.
        var toplevel = stringId.Split(['.'], 2);
        if (toplevel.Length != 2)
            throw new ArgumentException("Unable to parse as identifier", nameof(stringId));

        var type = (PressurePadDeviceType)int.Parse(toplevel[0]);
        return new PressurePadIdentifier(toplevel[1], type);
    }

    /// <summary>
    /// Accepts any implementation of the interface and compares the identifier text ordinally and
    /// case-sensitively, plus the type.
    /// </summary>
    public bool Equals(IHardwareDeviceIdentifier<string, PressurePadDeviceType>? other)
    {
        if (other is null)
            return false;

        if (ReferenceEquals(this, other))
            return true;

        return string.Equals(Identifier, other.Identifier) && Type == other.Type;
    }

    public bool Equals(PressurePadIdentifier? other) => Equals(other as IHardwareDeviceIdentifier<string, PressurePadDeviceType>);
    public override bool Equals(object? other) => Equals(other as IHardwareDeviceIdentifier<string, PressurePadDeviceType>);

    public override int GetHashCode()
    {
        unchecked
        {
            // Unchecked lets the multiply by 397 wrap on overflow instead of throwing when checked
            // arithmetic is on.
            return (Identifier.GetHashCode() * 397) ^ (int)Type;
        }
    }

    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        info.AddValue("identifier", Identifier);
        info.AddValue("type", (int)Type);
    }

    public override string ToString()
    {
        return $"{nameof(PressurePadIdentifier)}: {Type} {Identifier}";
    }

    public string ToStringId()
    {
        return $"{(int)Type}.{Identifier}";
    }
}
