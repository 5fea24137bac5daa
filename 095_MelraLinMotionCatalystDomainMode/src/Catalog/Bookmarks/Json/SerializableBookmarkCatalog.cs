namespace MelraLin.MotionCatalyst.DomainModel.Catalog.Bookmarks.Json;

using System.Text.Json.Serialization;

/// <summary>
/// Wire-level model for the bookmarks catalog JSON.
/// </summary>
internal sealed record SerializableBookmarkCatalog
{
    [JsonPropertyName("version")]
    public string Version { get; set; } = string.Empty;

    [JsonPropertyName("presets")]
    public Dictionary<string, SerializableBookmarkPreset> Presets { get; set; } = new();
}
