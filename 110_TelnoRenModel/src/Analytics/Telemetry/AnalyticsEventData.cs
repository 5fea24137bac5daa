/*
 * Holds payload records for an event's data field, each written with snake_case JSON names. The
 * session summary nests an array of FeatureUsedEntry items, while FeatureUsedData reports one
 * feature use on its own and can carry labels.
 */
namespace TelnoRen.Model.Analytics.Telemetry;

using System.Text.Json.Serialization;

public sealed record SessionCompletedData
{
    [JsonPropertyName("duration_seconds")]
    public required double DurationSeconds { get; init; }

    [JsonPropertyName("capture_count")]
    public required int CaptureCount { get; init; }

    /// <summary>
    /// Required only forces the array to be set at construction; an empty array is still accepted.
    /// </summary>
    [JsonPropertyName("hardware_devices")]
    public required string[] HardwareDevices { get; init; }

    [JsonPropertyName("activity_type")]
    public required string ActivityType { get; init; }

    [JsonPropertyName("features_used")]
    public required FeatureUsedEntry[] FeaturesUsed { get; init; }
}

public sealed record FeatureUsedEntry
{
    [JsonPropertyName("category")]
    public required string Category { get; init; }

    [JsonPropertyName("name")]
    public required string Name { get; init; }

    [JsonPropertyName("action")]
    public required string Action { get; init; }
}

public sealed record FeatureUsedData
{
    [JsonPropertyName("category")]
    public required string Category { get; init; }

    [JsonPropertyName("name")]
    public required string Name { get; init; }

    [JsonPropertyName("action")]
    public required string Action { get; init; }

    [JsonPropertyName("labels")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Labels { get; init; }
}

public sealed record LoginData
{
    [JsonPropertyName("method")]
    public required string Method { get; init; }
}
