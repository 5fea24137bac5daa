/*
 * Row of one time and its X-axis velocity, written under the headers given by the Name attributes.
 */
using CsvHelper.Configuration.Attributes;

namespace TelnoRen.Model.Export.RawData.DataTypes;

public sealed record CoPVelocityTsvData
{
    [Name("Time")]
    public TimeSpan Time { get; set; }

    [Name("Velocity X Axis (m/s)")]
    public double VelocityXAxix { get; set; }
}
