using MelraLin.MotionCatalyst.DomainModel.Types;
using UnitsNet.Units;

namespace MelraLin.Collect.Core.PressurePad;

/// <summary>
/// Represents a lightweight raw pressure sample without cell spacing information.
/// Used for temporary processing stages where spacing is not required, such as zero-set correction.
/// </summary>
public sealed class RawPressureSample : ITimeSample<RawPressureSample>, ITimeSample
{
    /// <summary>
    /// Creates a new raw pressure sample.
    /// </summary>
    /// <param name="sample">The pressure data.</param>
    /// <param name="unit">The pressure unit of the data.</param>
    /// <param name="scale">The scale factor applied to the data.</param>
    /// <param name="time">The timestamp for this sample.</param>
    public RawPressureSample(int[,] sample, PressureUnit? unit, double scale, TimeSpan time)
    {
        Data = sample;
        Time = time;
        Unit = unit;
        Scale = scale;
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
    public RawPressureSample WithTime(TimeSpan t)
    {
        return new RawPressureSample(Data, Unit, Scale, t);
    }

    /// <summary>
    /// Gets the raw pressure data matrix.
    /// </summary>
    public int[,] Data { get; }

    /// <summary>
    /// Gets the pressure unit of the measurements.
    /// </summary>
    public PressureUnit? Unit { get; }

    /// <summary>
    /// Gets the scale factor applied to the data.
    /// </summary>
    public double Scale { get; }
}
