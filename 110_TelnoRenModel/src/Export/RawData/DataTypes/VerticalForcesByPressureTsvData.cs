/*
 * Two row shapes for vertical force over time that differ only in the unit named in the force
 * header: pound-force or newtons.
 */
using CsvHelper.Configuration.Attributes;

namespace TelnoRen.Model.Export.RawData.DataTypes;

public sealed record VerticalForceByPressureTsvDataPoundForce
{
    [Name("Time")]
    public TimeSpan Time { get; set; }

    /// <summary>
    /// The header only names the unit; the value is written as set, with no conversion here.
    /// </summary>
    [Name("Vertical Force (lbf)")]
    public double VerticalForce { get; set; }
}

public sealed record VerticalForceByPressureTsvDataNewton
{
    [Name("Time")]
    public TimeSpan Time { get; set; }

    [Name("Vertical Force (N)")]
    public double VerticalForce { get; set; }
}
