namespace TelnoRen.Model.Interfaces.Analysis;

public enum ChartTypeEnum
{
    /// <summary>
    /// None is the first member and means no chart.
    /// </summary>
    None,
    Line,
    Mountain,
    /// <summary>Pressure surface chart (110 Entries/ChartStyleHelper).</summary>
    Surface = 3
}
