namespace TelnoRen.Model.Interfaces.Analysis;

using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils;

/// <summary>
/// The percentage plot within a plot.
/// </summary>
public sealed record GraphParamsPercentage
{
    public readonly IList<TimeSample<double>> Values;
    public readonly IList<TimeSample<double>> RawValues;
    public readonly MinMaxValue<double>? IdealRange;
    /// <summary>
    /// The only writable field, so it can change after construction and alters record equality.
    /// </summary>
    public double YAxisZero;
    public readonly IUnitValueFormatConfig? ValueFormatter;

    /// <param name="values">Data for the percentage line.</param>
    /// <param name="yAxisZero">The zero point in percent. This is mostly relevant for the extraction graph.</param>
    /// <param name="idealRange">Defines (if set) to draw an ideal range area in the plot.</param>
    /// <param name="valueFormatter">The Unit and decimal place for this value.</param>
    public GraphParamsPercentage(
        IList<TimeSample<double>> values,
        double yAxisZero,
        MinMaxValue<double>? idealRange = null,
        IUnitValueFormatConfig? valueFormatter = null)
    {
        // Unlike the absolute plot, null values throw here because OrderBy rejects a null source;
        // equal times keep input order.
        Values =
            values
                .OrderBy(v => v.Time)
                .ToList();
        RawValues = values;
        YAxisZero = yAxisZero;
        IdealRange = idealRange;
        ValueFormatter = valueFormatter;
    }
}
