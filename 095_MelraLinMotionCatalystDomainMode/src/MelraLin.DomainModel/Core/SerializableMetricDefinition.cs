using MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Json;

namespace MelraLin.DomainModel.Core;

/// <summary>
/// One metric as written in the metric definitions file. Activities and categories are kept as
/// names; the loader turns them into enum values.
/// </summary>
public sealed record SerializableMetricDefinition
{
    public string? OfficialName { get; set; }

    public List<string> Locations { get; set; } = [];

    public List<SerializableMetricDataSource> DataSources { get; set; } = [];

    public string MetricCalculation { get; set; } = string.Empty;

    public string? Method { get; set; }

    public string? Description { get; set; }

    public List<string> Categories { get; set; } = [];

    public List<string> ApplicableActivities { get; set; } = [];

    /// <summary>
    /// Null when the definition names no unit.
    /// </summary>
    public SerializableMetricUnit? Unit { get; set; }

    public List<SerializableValueRange>? ValueRanges { get; set; }

    public bool IsDisabled { get; set; }

    public bool SupportsBodyWeightNormalization { get; set; }
}

/// <summary>
/// The unit names of a metric for the metric and the imperial system.
/// </summary>
public sealed record SerializableMetricUnit
{
    public string? Metric { get; set; }

    public string? Imperial { get; set; }

    /// <summary>
    /// The UnitsNet quantity the unit names belong to (e.g. "Length"); an abbreviation alone can
    /// name units of several quantities.
    /// </summary>
    public string? Quantity { get; set; }
}
