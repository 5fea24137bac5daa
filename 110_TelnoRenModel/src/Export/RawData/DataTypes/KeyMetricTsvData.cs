/*
 * Carries one metric row: its name, unit and value, all kept as text.
 */
using CsvHelper.Configuration.Attributes;

namespace TelnoRen.Model.Export.RawData.DataTypes;

public sealed record KeyMetricTsvData(string Name, string Unit, string Value)
{
}
