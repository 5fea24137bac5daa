/*
 * JSON shape of one preset bookmark: an identifier string, a label and an integer millisecond
 * offset, under snake_case keys.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Catalog.Bookmarks.Json;

using System.Text.Json.Serialization;

internal sealed record SerializableBookmark
{
    [JsonPropertyName("guid")]
    public string Guid { get; set; } = string.Empty;

    [JsonPropertyName("label")]
    public string Label { get; set; } = string.Empty;

    [JsonPropertyName("offset_ms")]
    public int OffsetMs { get; set; }
}
