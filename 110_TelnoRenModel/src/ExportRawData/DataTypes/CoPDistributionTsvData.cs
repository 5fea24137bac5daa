/*
 * Positional record: one timed row of Left, Right, Heel and Toe values for export.
 */
using CsvHelper.Configuration.Attributes;

namespace TelnoRen.Model.ExportRawData.DataTypes;

public sealed record CoPDistributionTsvData(TimeSpan Time, double Left, double Right, double Heel, double Toe);
