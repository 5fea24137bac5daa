/*
 * Keeps a trajectory of recent points that expire after a fixed duration, using a private
 * MemoryCache keyed by each point's expiry time. Every successful add and every cache removal
 * rebuilds the whole point list, oldest first, and publishes it as a single default-coloured line
 * through the base observable.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;

using System.Runtime.Caching;
using Components;

using Line = Components.Line;
using Point = MelraLin.MotionCatalyst.DomainModel.Types.Point3D;

public sealed record JointTrajectoryWithCache : JointTrajectory, IDisposable
{
    private readonly TimeSpan _cacheDuration;
    private readonly MemoryCache _pointMemoryCache;
    private readonly CacheItemPolicy _pointCachePolicy;
    private readonly Lock _updateLock = new();

    public JointTrajectoryWithCache(TimeSpan cacheDuration)
    {
        _cacheDuration = cacheDuration;
        _pointMemoryCache = new MemoryCache(Guid.NewGuid().ToString());
        // NotRemovable keeps memory pressure from evicting points, so only the absolute expiry
        // removes them and triggers the callback.
        _pointCachePolicy = new CacheItemPolicy { Priority = CacheItemPriority.NotRemovable, RemovedCallback = OnRemovePointFromCache };
    }

    public void AddPoint(Point point)
    {
        using Lock.Scope __ = _updateLock.EnterScope();

        DateTime expiration = DateTime.UtcNow.AddMilliseconds(_cacheDuration.TotalMilliseconds);
        _pointCachePolicy.AbsoluteExpiration = new DateTimeOffset(expiration);

        // Two adds in the same tick produce the same key; MemoryCache.Add then returns false and
        // the second point is neither stored nor published.
        string key = expiration.Ticks.ToString();
        bool added = _pointMemoryCache.Add(new CacheItem(key: key, value: point), _pointCachePolicy);
        if (added)
        {
            UpdateGetPoints();
        }
    }

    public override void Dispose()
    {
        using (_updateLock.EnterScope())
        {
            _pointMemoryCache.Dispose();
        }

        base.Dispose();
    }

    private void OnRemovePointFromCache(CacheEntryRemovedArguments arguments)
    {
        UpdateGetPoints();
    }

    private void UpdateGetPoints()
    {
        using Lock.Scope __ = _updateLock.EnterScope();
        Point[] points = _pointMemoryCache
                        .Select(kvp => new
                        {
                            Ticks = long.Parse(kvp.Key),
                            Point = (Point)kvp.Value
                        })
                        .OrderBy(x => x.Ticks)
                        .Select(x => x.Point)
                        .ToArray();

        Line line = new()
        {
            Color = JointTrajectoryColors.GetColor(JointTrajectoryColorsEnum.Default),
            Points = points
        };

        UpdateTrajectoryObservable([line]);
    }
}
