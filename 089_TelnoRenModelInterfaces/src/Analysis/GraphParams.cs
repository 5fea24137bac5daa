using System.Text;
using DynamicData.Kernel;
using MelraLin.DomainModel.Core;

namespace TelnoRen.Model.Interfaces.Analysis;

/// <summary>
/// Represents a record that stores parameters related to percentage, absolute, and chart-related data for a graph.
/// </summary>
/// <remarks>
/// This record encapsulates various configuration data used to generate and display graphs, including percentage-based values,
/// absolute values, chart settings, and activity information. It's designed to hold all the necessary information
/// for various types of time-series data visualizations.
/// </remarks>
public sealed record GraphParams {
    public readonly DynamicData.Kernel.Optional<ActivityEnum> Activity;
    public readonly GraphParamsChart Chart;
    public readonly GraphParamsAbsolute Absolute;
    public readonly GraphParamsPercentage Percentage;

    /// <summary>
    /// Stores the parts as given; nothing is copied or validated.
    /// </summary>
    public GraphParams(GraphParamsChart chart,
                       GraphParamsPercentage percentage,
                       GraphParamsAbsolute absolute,
                       Optional<ActivityEnum> activity) {
        Chart = chart;
        Percentage = percentage;
        Absolute = absolute;
        Activity = activity;
    }

    /// <summary>
    /// Text dump for diagnostics. Chart and Percentage are read without null checks here, while
    /// Absolute may be null.
    /// </summary>
    public override string ToString() {
        var sb = new StringBuilder();

        sb.AppendLine("--- GraphParams instance ---");

        // The ideal-range line appears only when a range is set. The same null test drives the
        // UI-enabled flag on the later line.
        if (Percentage.IdealRange is not null) {
            sb.AppendLine($"Ideal range percentage: max: {Percentage.IdealRange.Max}, min: {Percentage.IdealRange.Min}");
        }

        sb.AppendLine($"Title: {Chart.Title}");
        sb.AppendLine($"Type: {Chart.DataBoxType}");
        sb.AppendLine($"Y axis zero point percentage: {Percentage.YAxisZero}");
        sb.AppendLine($"# Values percentage:  {Percentage.Values.Count}");

        // The absolute count is skipped when Absolute or its Values is null.
        if (Absolute?.Values != null) {
            sb.AppendLine($"# Values absolute:  {Absolute.Values.Count}");
        }

        sb.AppendLine($"# Chart: type {Chart.Type} | color: {Chart.Color}");
        sb.AppendLine($"Enable ideal range percentage in UI: {Percentage.IdealRange is not null}");
        sb.AppendLine("--- END GraphParams instance ---");

        return sb.ToString();
    }
}
