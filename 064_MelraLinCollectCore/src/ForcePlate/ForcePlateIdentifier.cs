using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using TelnoRen.Collect.HardwareVersions;


namespace MelraLin.Collect.Core.ForcePlate;


[Serializable]
[DebuggerDisplay("{Type} {Identifier}")]
public class ForcePlateIdentifier :
    IHardwareDeviceIdentifier<string, ForcePlateDeviceType>,
    IEquatable<IHardwareDeviceIdentifier<string, ForcePlateDeviceType>>,
    IEquatable<ForcePlateIdentifier>,
    ISerializable
{
    #region Class Constants




    public const string IdentifierNotSet = nameof(ForcePlateIdentifier) + "-NotSet";
    #endregion



    #region Constructors
    public ForcePlateIdentifier()
    {

        Identifier = string.Empty;
        Type = ForcePlateDeviceType.None;
    }


    public ForcePlateIdentifier(string identifier, ForcePlateDeviceType type)
    {
        if (string.IsNullOrWhiteSpace(identifier))
        {
            throw new ArgumentNullException(nameof(identifier));
        }

        Identifier = identifier;
        Type = type;
    }
    #endregion



    #region ISerializable related
    public ForcePlateIdentifier(SerializationInfo info, StreamingContext context)
    {
        // A null stored value falls back to the marker, so Identifier is never null and
        // GetHashCode cannot fail.
        Identifier = (string?)info.GetValue("identifier", typeof(string)) ?? IdentifierNotSet;
        Type = (ForcePlateDeviceType?)(int?)info.GetValue("type", typeof(int)) ?? ForcePlateDeviceType.None;
    }
    #endregion



    #region Properties
    public string Identifier { get; }


    public ForcePlateDeviceType Type { get; }
    #endregion



    #region Methods
    /// <summary>
    /// Convert a string ID to a <see cref="ForcePlateIdentifier"/>.
    /// </summary>
    /// <remarks>
    /// This is a format designed for in-memory serialization and shorthand usage in UI
    /// (after providing full IDs e.g. LiDARIdentifier etc in parent context).
    ///
    /// The value of <paramref name="stringId"/> should be obtained with <see cref="ToStringId"/> on
    /// some earlier instance. If <paramref name="stringId"/> is not valid for some reason, an exception will
    /// be thrown.
    /// </remarks>
    public static ForcePlateIdentifier? FromStringId(string stringId)
    {
        if (string.IsNullOrWhiteSpace(stringId))
        {
            return null;
        }

        // Splits at the first dot only, so the identifier may itself contain dots: "3.AB.12" gives
        // type 3 and identifier "AB.12".
        var parts = stringId.Split(['.'], 2);
        if (parts.Length != 2)
        {
            throw new ArgumentException("Unable to parse as identifier", nameof(stringId));

        }

        // int.Parse throws on a non-numeric prefix. The cast does not check that the number is a
        // defined device type.
        var deviceType = (ForcePlateDeviceType)int.Parse(parts[0]);
        // An empty identifier after the dot, as in "3.", is rejected by the constructor.
        return new ForcePlateIdentifier(parts[1], deviceType);

    }


    public bool Equals(IHardwareDeviceIdentifier<string, ForcePlateDeviceType>? other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        // Ordinal, case-sensitive comparison. Any interface implementation with the same values
        // counts as equal.
        return string.Equals(Identifier, other.Identifier) &&
               Type == other.Type;
    }


    public virtual bool Equals(ForcePlateIdentifier? other)
    {
        return Equals(other as IHardwareDeviceIdentifier<string, ForcePlateDeviceType>);
    }


    public override bool Equals(object? other)
    {
        return Equals(other as IHardwareDeviceIdentifier<string, ForcePlateDeviceType>);
    }


    public override int GetHashCode()
    {
        // Uses the same two fields as Equals, so equal identifiers get equal hashes.
        return (Identifier.GetHashCode() * 397) ^ (int)Type;
    }






    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        info.AddValue("identifier", Identifier);
        // Stored as an int, matching the int read in the deserializing constructor.
        info.AddValue("type", (int)Type);
    }


    public override string ToString()
    {
        return $"{nameof(ForcePlateIdentifier)}: {Type} {Identifier}";
    }


    /// <summary>
    /// Generate a string ID for a given <see cref="ForcePlateIdentifier"/>.
    /// </summary>
    /// <remarks>
    /// This is a format designed for in-memory serialization and shorthand usage in UI
    /// (after providing full IDs e.g. LiDARIdentifier etc in parent context).
    /// </remarks>
    public string ToStringId()
    {
        // The numeric type comes first because FromStringId splits at the first dot, and an
        // integer has no dot.
        return $"{(int)Type}.{Identifier}";
    }


    #endregion
}
