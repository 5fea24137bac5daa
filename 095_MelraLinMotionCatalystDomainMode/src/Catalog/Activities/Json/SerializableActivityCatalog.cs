/*
 * Defines the JSON shape of the activities catalog for System.Text.Json: a top-level record holds
 * a version string and four dictionaries keyed by string, whose values are the smaller records
 * below. An activity nests its capture parameters, while its group, triggers and variations are
 * plain strings.
 */
using System.Text.Json.Serialization;

namespace MelraLin.MotionCatalyst.DomainModel.Catalog.Activities.Json;

/// <summary>
/// Wire-level model for the activities catalog JSON. This type stays internal.
/// </summary>
internal sealed record SerializableActivityCatalog
{
    [JsonPropertyName("version")]
    public string Version { get; set; } = string.Empty;

    /// <summary>
    /// The initializer matters when the key is absent from the JSON: the setter is never called, so
    /// the dictionary stays empty rather than null.
    /// </summary>
    [JsonPropertyName("groups")]
    public Dictionary<string, SerializableActivityGroup> Groups { get; set; } = [];

    [JsonPropertyName("trigger_types")]
    public Dictionary<string, SerializableTriggerType> TriggerTypes { get; set; } = [];

    [JsonPropertyName("movement_variations")]
    public Dictionary<string, SerializableMovementVariation> MovementVariations { get; set; } = [];

    [JsonPropertyName("activities")]
    public Dictionary<string, SerializableActivity> Activities { get; set; } = [];
}

internal sealed record SerializableActivityGroup
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("label")]
    public string Label { get; set; } = string.Empty;
}

internal sealed record SerializableTriggerType
{
    [JsonPropertyName("bit")]
    public int Bit { get; set; }
}

internal sealed record SerializableMovementVariation
{
    [JsonPropertyName("bit")]
    public int Bit { get; set; }
}

internal sealed record SerializableActivity
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("group")]
    public string Group { get; set; } = string.Empty;

    [JsonPropertyName("capture")]
    public SerializableCaptureParameters Capture { get; set; } = new();

    [JsonPropertyName("bookmarks")]
    public string Bookmarks { get; set; } = string.Empty;
}

internal sealed record SerializableCaptureParameters
{
    /// <summary>
    /// Both durations are whole seconds, because a fractional JSON number such as 1.5 cannot be
    /// read into an int and fails deserialization.
    /// </summary>
    [JsonPropertyName("duration_sec")]
    public int DurationSec { get; set; }

    [JsonPropertyName("before_trigger_sec")]
    public int BeforeTriggerSec { get; set; }

    [JsonPropertyName("customizable")]
    public bool Customizable { get; set; }

    [JsonPropertyName("triggers")]
    public List<string> Triggers { get; set; } = [];

    /// <summary>
    /// Unlike Triggers, this has no initializer, so an absent key leaves it null rather than an
    /// empty list.
    /// </summary>
    [JsonPropertyName("variations")]
    public List<string>? Variations { get; set; }

    /// <summary>
    /// Nullable, so an absent value stays null and can be told apart from an explicit 0.
    /// </summary>
    [JsonPropertyName("target_takes_per_player")]
    public int? TargetTakesPerPlayer { get; set; }
}
