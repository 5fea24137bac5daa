using System.Text.Json.Serialization;

namespace MelraLin.MotionCatalyst.DomainModel.Catalog.Sports.Json;

/// <summary>
/// Wire-level model for the sports catalog JSON. This type stays internal.
/// </summary>
internal sealed record SerializableSportCatalog
{
    [JsonPropertyName("version")]
    public string Version { get; set; } = string.Empty;

    [JsonPropertyName("sports")]
    public Dictionary<string, SerializableSport> Sports { get; set; } = [];
}

internal sealed record SerializableSport
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("label")]
    public string Label { get; set; } = string.Empty;

    [JsonPropertyName("has_activities")]
    public bool HasActivities { get; set; }

    /// <summary>
    /// Null when the key is absent; the loader then uses an empty list.
    /// </summary>
    [JsonPropertyName("activities")]
    public List<string>? Activities { get; set; }

    [JsonPropertyName("default_activity")]
    public string? DefaultActivity { get; set; }
}
