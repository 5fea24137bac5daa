/*
 * JSON shape of one named phase with from and to strings, each left empty when absent from the
 * JSON.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Catalog.Bookmarks.Json;

using System.Text.Json.Serialization;

internal sealed record SerializablePhase
{
    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("from")]
    public string From { get; set; } = string.Empty;

    [JsonPropertyName("to")]
    public string To { get; set; } = string.Empty;
}
