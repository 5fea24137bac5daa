/*
 * Converts arrays of UnitsNet quantities to and from JSON arrays of plain numbers, all in one unit
 * fixed at construction, so no unit is written. Reading walks tokens from the opening bracket to
 * the closing one and builds each element with Quantity.From. Writing converts each element with
 * As.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using UnitsNet;

namespace TelnoRen.Model.Hardware.DeviceLayout;

public sealed class UnitsNetArrayJsonConverter<TQuantity, TUnit>(TUnit defaultUnit) : JsonConverter<TQuantity[]> where TQuantity : IQuantity
                                                                                                                 where TUnit : Enum
{
    private readonly TUnit _defaultUnit = defaultUnit;

    public override TQuantity[]? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // The reader must already sit on the opening bracket; a JSON null or a single number here
        // throws.
        if (reader.TokenType != JsonTokenType.StartArray)
            throw new JsonException("Expected array for " + typeof(TQuantity).Name + "[].");

        var list = new List<TQuantity>();
        while (reader.Read())
        {
            // An empty array [] returns here at once as a zero-length array.
            if (reader.TokenType == JsonTokenType.EndArray)
                return list.ToArray();

            // With a default unit of millimetres, [1.5, 2] gives 1.5 mm and 2 mm; a null or string
            // element throws.
            if (reader.TokenType == JsonTokenType.Number && reader.TryGetDouble(out double value))
                list.Add((TQuantity)Quantity.From(value, _defaultUnit));
            else
                throw new JsonException("Expected numeric value in " + typeof(TQuantity).Name + "[] array.");
        }

        // Reached only when the input ends before the closing bracket.
        throw new JsonException("Unexpected end of JSON while reading array.");
    }

    public override void Write(Utf8JsonWriter writer, TQuantity[] values, JsonSerializerOptions options)
    {
        writer.WriteStartArray();
        // A Length of 0.01 m with a millimetre default unit is written as 10.
        foreach (var v in values)
            writer.WriteNumberValue(v.As(_defaultUnit));
        writer.WriteEndArray();
    }
}
