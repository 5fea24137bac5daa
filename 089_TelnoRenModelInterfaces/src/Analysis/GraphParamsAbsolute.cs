namespace TelnoRen.Model.Interfaces.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Types;

/// <summary>
/// The absolute Value plot for a single swing graph.
/// </summary>
public sealed record GraphParamsAbsolute
{
    /// <summary>
    /// Kept in ascending Time order; stays null when null is passed in, so readers must check it.
    /// </summary>
    public readonly IList<TimeSample<double>> Values;
    /// <summary>
    /// The caller's list as given, unsorted and not copied.
    /// </summary>
    public readonly IList<TimeSample<double>> RawValues;
    public readonly IUnitValueFormatConfig? ValueFormatter;

    /// <param name="values">The raw drift data.</param>
    /// <param name="valueFormatter">The Unit and decimal place for this value.</param>
    public GraphParamsAbsolute(
        IList<TimeSample<double>> values,
        IUnitValueFormatConfig? valueFormatter = null)
    {
        RawValues = values;
        ValueFormatter = valueFormatter;
        if (values != null)
        {
            // OrderBy is stable, so samples with equal Time keep their input order.
            Values =
                values
                    .OrderBy(v => v.Time)
                    .ToList();
        }
    }
}
