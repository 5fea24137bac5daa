using MelraLin.MotionCatalyst.DomainModel.Types;
using UnitsNet.Units;

namespace MelraLin.Collect.Core.PressurePad;

/// <summary>
/// A pressure sample with the spacing of its cells, as stored and shown after processing.
/// </summary>
public sealed class PressureSample : ITimeSample<PressureSample>, ITimeSample
{
    /// <summary>
    /// Creates a new pressure sample.
    /// </summary>
    /// <param name="sample">The pressure data.</param>
    /// <param name="cellSpacing">The distance between cell centres in X and Y.</param>
    /// <param name="unit">The pressure unit of the data.</param>
    /// <param name="scale">The scale factor applied to the data.</param>
    /// <param name="time">The timestamp for this sample.</param>
    public PressureSample(int[,] sample, Length2d cellSpacing, PressureUnit? unit, double scale, TimeSpan time)
    {
        Data = sample;
        CellSpacing = cellSpacing;
        Unit = unit;
        Scale = scale;
        Time = time;
    }

    /// <summary>
    /// Gives a raw sample its cell spacing; data, unit, scale and time are taken over.
    /// </summary>
    public PressureSample(RawPressureSample rawSample, Length2d cellSpacing)
        : this(rawSample.Data, cellSpacing, rawSample.Unit, rawSample.Scale, rawSample.Time)
    {
    }

    /// <summary>
    /// Gets the number of rows in the pressure data matrix.
    /// </summary>
    public int Rows => Data.GetLength(0);

    /// <summary>
    /// Gets the number of columns in the pressure data matrix.
    /// </summary>
    public int Columns => Data.GetLength(1);

    /// <summary>
    /// Gets the timestamp when this sample was captured.
    /// </summary>
    public TimeSpan Time { get; }

    /// <summary>
    /// Sets the timestamp for this sample.
    /// </summary>
    public PressureSample WithTime(TimeSpan t)
    {
        return new PressureSample(Data, CellSpacing, Unit, Scale, t);
    }

    /// <summary>
    /// Gets the pressure data matrix.
    /// </summary>
    public int[,] Data { get; }

    /// <summary>
    /// Gets the distance between cell centres in X and Y.
    /// </summary>
    public Length2d CellSpacing { get; }

    /// <summary>
    /// Gets the pressure unit of the measurements.
    /// </summary>
    public PressureUnit? Unit { get; }

    /// <summary>
    /// Gets the scale factor applied to the data.
    /// </summary>
    public double Scale { get; }
}
