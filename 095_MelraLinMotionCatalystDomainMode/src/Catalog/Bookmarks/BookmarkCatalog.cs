namespace MelraLin.MotionCatalyst.DomainModel.Catalog.Bookmarks;

/// <summary>
/// Immutable bookmark preset catalog.
/// </summary>
public sealed class BookmarkCatalog : IBookmarkCatalog
{
    private readonly Dictionary<string, BookmarkPresetDefinition> _presets;

    public BookmarkCatalog(string version, Dictionary<string, BookmarkPresetDefinition> presets)
    {
        Version = version;
        _presets = presets;
    }

    public string Version { get; }

    public IReadOnlyDictionary<string, BookmarkPresetDefinition> Presets => _presets;

    /// <summary>
    /// Returns null for a key that is not in the catalog.
    /// </summary>
    public BookmarkPresetDefinition GetPreset(string key)
    {
        return key is null ? null : _presets.GetValueOrDefault(key);
    }
}
