/*
 * Row of CoP distribution values at one time, with null for any missing side.
 */
namespace TelnoRen.Model.Export.RawData.DataTypes;

public sealed record CoPDistributionTsvData(
    TimeSpan Time,
    double? Left,
    double? Right,
    double? Heel,
    double? Toe);
