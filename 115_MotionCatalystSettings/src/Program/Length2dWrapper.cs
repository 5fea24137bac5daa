/*
 * Wraps a Length2d in a readonly struct so that both SerializationInfo-based serialization and
 * XmlSerializer can store it. Both paths write the same invariant-culture "x;y" text of the two
 * meter values and read it back through one shared parser. Implicit conversions let settings code
 * use the wrapper and Length2d interchangeably.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using MelraLin.MotionCatalyst.DomainModel.Types;
using System;
using System.Globalization;

namespace MotionCatalyst.Settings.Program;

[Serializable]
public readonly struct Length2dWrapper
    : ISerializable,
        IXmlSerializable,
        IEquatable<Length2d>
{
    public Length2dWrapper(Length2d value)
    {
        Value = value;
    }

    /// <summary>
    /// Called by the serialization runtime. A missing or malformed string is not treated as an
    /// error and leaves Value at the default Length2d.
    /// </summary>
    private Length2dWrapper(SerializationInfo info, StreamingContext context)
    {
        TryParseString(info.GetString(nameof(Value)), out var v);
        Value = v;
    }

    public Length2d Value { get; }

    #region SerializationInfo Based

    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        // Stored as the "x;y" text that the constructor above reads back as a string.
        info.AddValue(nameof(Value), ToString(Value));
    }

    #endregion SerializationInfo Based

    #region XML Based

    /// <summary>
    /// Interpolation uses the invariant culture, matching the invariant parse below.
    /// </summary>
    private static string ToString(Length2d v) => FormattableString.Invariant($"{v.X.Meters};{v.Y.Meters}");

    private static bool TryParseString(string? value, out Length2d v)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            v = default;
            return false;
        }

        // Exactly one separator is required: "1.5;0.25" splits into two parts and parses, while
        // "1.5" or "1;2;3" is rejected.
        var split = value.Split(';');
        if (split.Length != 2)
        {
            v = default;
            return false;
        }

        if (double.TryParse(split[0], NumberStyles.Number, CultureInfo.InvariantCulture, out var x) &&
            double.TryParse(split[1], NumberStyles.Number, CultureInfo.InvariantCulture, out var y))
        {
            v = new Length2d(x, y);
            return true;
        }

        v = default;
        return false;
    }

    public XmlSchema? GetSchema()
    {
        return null;
    }

    public void ReadXml(XmlReader reader)
    {
        reader.MoveToContent();
        if (TryParseString(reader.ReadElementContentAsString(), out var v))
        {
            // The struct is readonly, so the parsed value overwrites the instance being
            // deserialized through a writable reference. When parsing fails, the instance keeps
            // its previous value.
            Unsafe.AsRef(in this) = new Length2dWrapper(v);
        }
    }

    public void WriteXml(XmlWriter writer)
    {
        writer.WriteString(ToString(Value));
    }

    #endregion XML Based

    #region Equatable

    public bool Equals(Length2d other)
    {
        return Value.Equals(other);
    }

    #endregion Equatable

    /// <summary>
    /// Uses Length2d's own formatting, not the "x;y" storage form.
    /// </summary>
    public override string ToString()
    {
        return Value.ToString();
    }

    public static implicit operator Length2d(Length2dWrapper v) => v.Value;
    public static implicit operator Length2dWrapper(Length2d v) => new(v);
}
