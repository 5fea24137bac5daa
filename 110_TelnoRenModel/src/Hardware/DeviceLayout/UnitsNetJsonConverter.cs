/*
 * Converts one UnitsNet quantity to and from a plain JSON number in a unit fixed at construction.
 * The unit itself is never stored, so reading and writing must use the same default unit. A value
 * keeps its magnitude on a round trip but comes back in that unit.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using UnitsNet;

namespace TelnoRen.Model.Hardware.DeviceLayout;

public sealed class UnitsNetJsonConverter<TQuantity, TUnit>(TUnit defaultUnit) : JsonConverter<TQuantity> where TQuantity : IQuantity
                                                                                                                where TUnit : Enum
{
    private readonly TUnit _defaultUnit = defaultUnit;

    public override TQuantity? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // Rejects any target type other than exactly TQuantity.
        if (typeToConvert != typeof(TQuantity))
            throw new InvalidOperationException($"Cannot convert to type {typeToConvert.Name}. " + $"This converter only supports {typeof(TQuantity).Name}.");

        // Only a JSON number is accepted; a null or a string such as "5 mm" falls through to the
        // exception.
        if (reader.TokenType == JsonTokenType.Number && reader.TryGetDouble(out double value))
        {
            return (TQuantity)Quantity.From(value, _defaultUnit);
        }

        throw new JsonException("Expected a numeric value to convert to " + typeof(TQuantity).Name + ".");
    }

    public override void Write(Utf8JsonWriter writer, TQuantity value, JsonSerializerOptions options)
    {
        // An Angle of 180 degrees with a radian default unit is written as about 3.14159.
        writer.WriteNumberValue(value.As(_defaultUnit));
    }
}
