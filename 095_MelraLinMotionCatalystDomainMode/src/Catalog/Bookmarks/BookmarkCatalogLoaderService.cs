/*
 * Turns the bookmarks catalog JSON into a BookmarkCatalog. LoadAsync reads the embedded
 * bookmarks.json text and passes it to LoadFromJson. LoadFromJson deserializes the wire model,
 * SerializableBookmarkCatalog, and maps each preset to a BookmarkPresetDefinition.
 */
using System.Text.Json;
using MelraLin.MotionCatalyst.DomainModel.Catalog.Bookmarks.Json;

namespace MelraLin.MotionCatalyst.DomainModel.Catalog.Bookmarks;

/// <summary>
/// Loads the bookmark preset catalog from the embedded bookmarks resource.
/// </summary>
public sealed class BookmarkCatalogLoaderService : IBookmarkCatalogLoaderService
{
    public async Task<IBookmarkCatalog> LoadAsync()
    {
        // ConfigureAwait(false) lets the rest of the method run without the caller's
        // synchronization context.
        var json = await CatalogResourceHelper.GetEmbeddedResource(
            typeof(BookmarkCatalogLoaderService), "Bookmarks", "bookmarks.json").ConfigureAwait(false);

        return LoadFromJson(json);
    }

    /// <exception cref="ArgumentNullException">Thrown if json is null or empty.</exception>
    /// <exception cref="InvalidOperationException">Thrown if deserialization fails.</exception>
    /// <exception cref="FormatException">Thrown if a bookmark guid is not a guid.</exception>
    public IBookmarkCatalog LoadFromJson(string json)
    {
        // A string of only whitespace is rejected here as well, with the same
        // ArgumentNullException.
        if (string.IsNullOrWhiteSpace(json))
            throw new ArgumentNullException(nameof(json));

        // Deserialize returns null for a JSON null literal; that case becomes the
        // InvalidOperationException.
        var serializableCatalog =
            JsonSerializer.Deserialize<SerializableBookmarkCatalog>(json, CatalogResourceHelper.JsonOptions)
            ?? throw new InvalidOperationException("Failed to deserialize bookmark catalog");

        var presets = new Dictionary<string, BookmarkPresetDefinition>();
        // A preset's Key comes from its key in the presets object, so the two always match.
        foreach (var (key, preset) in serializableCatalog.Presets)
        {
            // Guid.Parse throws FormatException on a bad guid, and the whole load fails. OffsetMs
            // is in milliseconds, so 1500 becomes a 1.5 s offset. The From and To keys of a phase
            // are copied as they are and are not checked against the bookmark keys.
            presets[key] = new BookmarkPresetDefinition
            {
                Key = key,
                Name = preset.Name,
                Bookmarks = preset.Bookmarks.ToDictionary(
                    b => b.Key,
                    b => new BookmarkPresetDefinition.BookmarkDefinition(
                        Guid.Parse(b.Value.Guid), b.Value.Label, TimeSpan.FromMilliseconds(b.Value.OffsetMs))),
                Phases = preset.Phases
                    .Select(p => new BookmarkPresetDefinition.PhaseDefinition(p.Name, p.From, p.To))
                    .ToList(),
                MovementBegin = preset.MovementBegin,
                MovementEnd = preset.MovementEnd
            };
        }

        // The version string is passed on unchanged.
        return new BookmarkCatalog(serializableCatalog.Version, presets);
    }
}
