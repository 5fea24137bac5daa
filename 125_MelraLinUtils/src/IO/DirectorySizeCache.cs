/*
 * Caches the recursive size of one directory. The constructor gives CalcSizeAsync to an AsyncCache
 * with the given duration, and both GetSizeAsync and the obsolete GetSize read the size through
 * that cache. The obsolete CalcSize skips the cache and computes the size on every call.
 */
using System.IO;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Utils;
using JetBrains.Annotations;

namespace MelraLin.Utils.IO;

public class DirectorySizeCache
{
    private readonly AsyncCache<long> _cache;
    private readonly DirectoryInfo _dir;

    public DirectorySizeCache([NotNull] DirectoryInfo dir, TimeSpan cacheDuration)
    {
        _dir = dir ?? throw new ArgumentNullException(nameof(dir));
        // The cache holds the method group, so any recompute always walks the same _dir
        // recursively.
        _cache = new AsyncCache<long>(cacheDuration, CalcSizeAsync);
    }

    public bool HasValue => _cache.HasValue;

    [Obsolete("Use methods with correct name (async suffix)")]
    public Task<long> CalcSize(CancellationToken ct = default) => _dir.GetDirectorySize(true, ct);

    [Obsolete("Use methods with correct name (async suffix)")]
    public Task<long> GetSize(CancellationToken ct = default) => _cache.GetOrSet(ct);

    public Task<long> GetSizeAsync(CancellationToken ct = default) => _cache.GetOrSet(ct);

    private Task<long> CalcSizeAsync(CancellationToken ct = default) => _dir.GetDirectorySize(true, ct);
}
