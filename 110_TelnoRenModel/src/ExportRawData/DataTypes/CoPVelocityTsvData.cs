/*
 * Mutable record for one row of tab-separated output, whose Name attributes fix the header text of
 * its two columns.
 */
using System;
using CsvHelper.Configuration.Attributes;

namespace TelnoRen.Model.ExportRawData.DataTypes;

public sealed record CoPVelocityTsvData
{
    #region Properties

    private TimeSpan _time;
    private double _velocityXAxix;

    [Name("Time")]
    public TimeSpan Time
    {
        get => _time;
        set => _time = value;
    }

    /// <summary>
    /// The header promises metres per second, so values assigned here must already be in that unit.
    /// </summary>
    [Name("Velocity X Axis (m/s)")]
    public double VelocityXAxix
    {
        get => _velocityXAxix;
        set => _velocityXAxix = value;
    }

    #endregion Properties
}
