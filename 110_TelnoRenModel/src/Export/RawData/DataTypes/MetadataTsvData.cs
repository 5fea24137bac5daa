/*
 * Holds one property and value pair, written under the fixed Property and Value headers.
 */
using CsvHelper.Configuration.Attributes;

namespace TelnoRen.Model.Export.RawData.DataTypes;

public sealed record MetadataTsvData
{
    public MetadataTsvData(string property, string value)
    {
        // A null property is rejected, but a null value becomes an empty string, so Value is never
        // null.
        Property = property ?? throw new ArgumentNullException(nameof(property));
        Value = value ?? string.Empty;
    }

    [Name("Property")]
    public string Property { get; init; }
    [Name("Value")]
    public string Value { get; init; }
}
