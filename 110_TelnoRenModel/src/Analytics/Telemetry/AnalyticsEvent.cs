/*
 * Describes one telemetry event as System.Text.Json writes it, with fixed identifying fields under
 * snake_case names and a payload in Data.
 */
namespace TelnoRen.Model.Analytics.Telemetry;

using System.Text.Json.Serialization;

public sealed record AnalyticsEvent
{
    [JsonPropertyName("event_type")]
    public required string EventType { get; init; }

    [JsonPropertyName("license_key")]
    public required string LicenseKey { get; init; }

    [JsonPropertyName("machine_id")]
    public required string MachineId { get; init; }

    [JsonPropertyName("email_hash")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? EmailHash { get; init; }

    [JsonPropertyName("timestamp")]
    public required DateTime Timestamp { get; init; }

    [JsonPropertyName("software_version")]
    public required string SoftwareVersion { get; init; }

    [JsonPropertyName("product_type")]
    public required string ProductType { get; init; }

    [JsonPropertyName("is_trial")]
    public required bool IsTrial { get; init; }

    /// <summary>
    /// Declared as object, so the serializer writes the runtime type assigned here, with that
    /// type's own properties.
    /// </summary>
    [JsonPropertyName("data")]
    public required object Data { get; init; }
}
