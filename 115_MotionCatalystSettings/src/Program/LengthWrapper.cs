/*
 * Wraps a UnitsNet Length in a readonly struct that both SerializationInfo-based serialization and
 * XmlSerializer store as a plain invariant-culture number of meters, parsed back as a meter
 * Length. For example, 250 centimeters is written as "2.5" and reads back as 2.5 meters, so the
 * original unit is not kept.
 */
using System.Xml.Serialization;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using UnitsNet;
using UnitsNet.Units;
using System.Globalization;

namespace MotionCatalyst.Settings.Program;

[Serializable]
public readonly struct LengthWrapper
    : ISerializable,
        IXmlSerializable,
        IEquatable<Length>
{
    public LengthWrapper(Length value)
    {
        Value = value;
    }

    /// <summary>
    /// A missing, blank or unparseable string is not an error; Value becomes the default Length.
    /// </summary>
    private LengthWrapper(SerializationInfo info, StreamingContext context)
    {
        TryParseString(info.GetString(nameof(Value)), out var v);
        Value = v;
    }

    public Length Value { get; }

    #region SerializationInfo Based

    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        info.AddValue(nameof(Value), ToString(Value));
    }

    #endregion SerializationInfo Based

    #region XML Based

    /// <summary>
    /// Formats with invariant culture, matching the culture used when parsing.
    /// </summary>
    private static string ToString(Length v) => v.Meters.ToString(CultureInfo.InvariantCulture);

    private static bool TryParseString(string? value, out Length v)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            v = default;
            return false;
        }

        if (double.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out var newV))
        {
            v = new Length(newV, LengthUnit.Meter);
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
            // Value has no setter in this readonly struct, so the parsed length overwrites the
            // instance in place. On failure the instance is left unchanged.
            Unsafe.AsRef(in this) = new LengthWrapper(v);
        }
    }

    public void WriteXml(XmlWriter writer)
    {
        writer.WriteString(ToString(Value));
    }

    #endregion XML Based

    #region Equatable

    /// <summary>
    /// Compares with a zero tolerance, so only an exact match counts as equal.
    /// </summary>
    public bool Equals(Length other)
    {
        return Value.Equals(other, Length.Zero);
    }

    #endregion Equatable

    public override string ToString()
    {
        // Uses UnitsNet's formatting, not the stored meter number.
        return Value.ToString();
    }

    public static implicit operator Length(LengthWrapper v) => v.Value;
    public static implicit operator LengthWrapper(Length v) => new(v);
}
