/*
 * JSON shape of a bookmark preset: a name, string-keyed bookmarks, a phase list, and movement
 * begin and end strings. Properties default to empty when their JSON fields are absent.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Catalog.Bookmarks.Json;

using System.Text.Json.Serialization;

internal sealed record SerializableBookmarkPreset
{
    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("bookmarks")]
    public Dictionary<string, SerializableBookmark> Bookmarks { get; set; } = new();

    [JsonPropertyName("phases")]
    public List<SerializablePhase> Phases { get; set; } = new();

    [JsonPropertyName("movement_begin")]
    public string MovementBegin { get; set; } = string.Empty;

    [JsonPropertyName("movement_end")]
    public string MovementEnd { get; set; } = string.Empty;
}
