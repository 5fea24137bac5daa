namespace MelraLin.DomainModel.Core;

/// <summary>
/// A data source that a metric definition reads, as written in the metric definitions file: the
/// provider that holds it and the source's name within that provider.
/// </summary>
public sealed record SerializableMetricDataSource
{
    public string Provider { get; set; } = string.Empty;

    public string DataSource { get; set; } = string.Empty;
}
