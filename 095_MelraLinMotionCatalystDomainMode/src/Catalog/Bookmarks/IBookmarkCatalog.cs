/*
 * A versioned catalog of bookmark preset definitions keyed by string, with a lookup by key. Its
 * loader builds it asynchronously or from a JSON string.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelraLin.MotionCatalyst.DomainModel.Catalog.Bookmarks
{
    public interface IBookmarkCatalog
    {
        string Version { get; }
        IReadOnlyDictionary<string, BookmarkPresetDefinition> Presets { get; }
        BookmarkPresetDefinition GetPreset(string key);  
    }

    public interface IBookmarkCatalogLoaderService
    {
        Task<IBookmarkCatalog> LoadAsync();
        IBookmarkCatalog LoadFromJson(string json);
    }
}
