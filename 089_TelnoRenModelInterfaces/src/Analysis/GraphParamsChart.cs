namespace TelnoRen.Model.Interfaces.Analysis;

using MotionCatalyst.Settings.Gui;

/// <summary>
/// Display information for a plot.
/// </summary>
public sealed record GraphParamsChart
{
    /// <summary>
    /// Record equality compares all four fields, so two charts differing only in DataBoxType are
    /// unequal.
    /// </summary>
    public readonly string Title;
    public readonly ChartTypeEnum Type;
    public readonly ChartColorEnum Color;
    public readonly DataBoxType DataBoxType;

    /// <param name="title">Title of the chart.</param>
    /// <param name="type">Determines the parent if this chart is shown together with another chart.</param>
    /// <param name="color">This defines the color.</param>
    /// <param name="dataBoxType">Table for which linear regression will be calculated</param>
    public GraphParamsChart(string title, ChartTypeEnum type, ChartColorEnum color, DataBoxType dataBoxType)
    {
        Title = title;
        Type = type;
        Color = color;
        DataBoxType = dataBoxType;
    }
}
