/*
 * Keeps disposable objects in two lists under one lock: objects handed out and objects returned
 * for reuse. GetObject asks the reuse heuristic about each returned object in order and moves the
 * first match back to the handed-out list. If none matches, it disposes every returned object and
 * allocates a new one. ReleaseObject and ReleaseAll move objects back for reuse. Dispose disposes
 * the returned objects and marks the pool disposed, after which released objects are disposed
 * instead of kept.
 */
using MotionCatalyst.Logging;
using MelraLin.Utils.Extensions;
using MelraLin.MotionCatalyst.DomainModel.Video;


namespace MelraLin.Video.Common;

public sealed class ObjectPool<TObject, TAlloc, TObjectParameter> : IObjectPool<TObject, TObjectParameter>, IDisposable
    where TObject : IDisposable
    where TAlloc : IObjectAllocator<TObject, TObjectParameter>
{
    /// <summary>
    /// Objects handed out by GetObject and not yet returned; Dispose can be made to throw while
    /// this list is non-empty.
    /// </summary>
    private readonly List<TObject> _poolAllocated = new();
    private readonly List<TObject> _poolReleased = new();
    /// <summary>
    /// Guards both lists for every public member, except the disposed check at the start of
    /// Dispose.
    /// </summary>
    private readonly object _syncRoot = new();

    private bool _isDisposed;
    private readonly TAlloc _allocator;
    private readonly IObjectPoolReuseHeuristic<TObject, TObjectParameter> _reuseHeuristic;
    private readonly bool _checkAllReleasedOnDispose;
    private readonly IEqualityComparer<TObject> _objectEqualityComparer;

    public ObjectPool(
        TAlloc allocator,
        IObjectPoolReuseHeuristic<TObject, TObjectParameter> reuseHeuristic,
        bool checkAllReleasedOnDispose,
        IEqualityComparer<TObject>? objectEqualityComparer = null)
    {
        _allocator = allocator;
        _reuseHeuristic = reuseHeuristic;
        _checkAllReleasedOnDispose = checkAllReleasedOnDispose;
        _objectEqualityComparer = objectEqualityComparer ?? EqualityComparer<TObject>.Default;
    }

    public long NumObjects
    {
        get
        {
            lock (_syncRoot)
            {
                return _poolAllocated.Count + _poolReleased.Count;
            }
        }
    }

    public long NumObjectsAllocated
    {
        get
        {
            lock (_syncRoot)
            {
                return _poolAllocated.Count;
            }
        }
    }

    public long NumObjectsReleased
    {
        get
        {
            lock (_syncRoot)
            {
                return _poolReleased.Count;
            }
        }
    }

    public void FlushAll()
    {
        lock (_syncRoot)
        {
            do
            {
                // Disposes and removes each idle object; objects still handed out are left
                // untouched.
                while (_poolReleased.Count > 0)
                {
                    var obj = _poolReleased[0];
                    _poolReleased.RemoveAt(0);
                    obj.Dispose();
                }
            } while (false);
        }
    }

    /// <summary>
    /// New objects go straight into the released list, so later GetObject calls can reuse them if
    /// the heuristic accepts them.
    /// </summary>
    public void PreAllocate(TObjectParameter size, int num)
    {
        lock (_syncRoot)
        {
            for (int i = 0; i < num; i++)
            {
                var obj = _allocator.Alloc(size);
                _poolReleased.Add(obj);
            }
        }
    }

    public TObject GetObject(TObjectParameter objectSize)
    {
        lock (_syncRoot)
        {
            var obj = TryFindReleasedObject(objectSize);
            if (obj != null)
            {
                return obj;
            }

            // No idle object fits, so all idle ones are freed before allocating; e.g. with idle
            // 640x480 buffers and a 1920x1080 request that the heuristic rejects, the 640x480
            // buffers are disposed.
            FlushAll();

            obj = Allocate(objectSize);
            return obj;
        }
    }

    public void ReleaseAll()
    {
        lock (_syncRoot)
        {
            do
            {
                while (_poolAllocated.Count > 0)
                {
                    var obj = _poolAllocated[0];
                    _poolReleased.Add(obj);
                    _poolAllocated.Remove(obj);
                }
            } while (false);
        }
    }

    public void ReleaseObject(TObject obj)
    {
        lock (_syncRoot)
        {
            // Membership is tested with the comparer given to the constructor.
            if (_poolAllocated.Contains(obj, _objectEqualityComparer))
            {
                if (_isDisposed)
                {
                    // The pool is already disposed, so the object is disposed instead of being kept
                    _poolAllocated.Remove(obj);
                    obj.Dispose();
                }
                else
                {
                    // If we are not disposed just move to the pool of released objects
                    _poolReleased.Add(obj);
                    _poolAllocated.Remove(obj);
                }
            }
            else
            {
                // An object that is already idle is accepted silently, so releasing it twice does
                // not throw; only objects in neither list do.
                var isKnownObject = _poolReleased.Contains(obj, _objectEqualityComparer);

                if (!isKnownObject)
                {
                    throw new ArgumentException("Unknown object", nameof(obj));
                }
                
                // We are already in pool, just ignore
            }
        }
    }

    private TObject Allocate(TObjectParameter size)
    {
        try
        {
            // A failing allocator leaves both lists unchanged; the error is logged and rethrown.
            var obj = _allocator.Alloc(size);
            _poolAllocated.Add(obj);
            return obj;
        }
        catch (Exception ex)
        {
            Log.General.Error(ex, "Failed");
            throw;
        }
    }

    private TObject? TryFindReleasedObject(TObjectParameter size)
    {
        for (int i = 0; i < _poolReleased.Count; i++)
        {
            var obj = _poolReleased[i];
            // The first released object in list order that the heuristic accepts is taken; no
            // closer fit is searched for.
            if (_reuseHeuristic.CanReuse(obj, size))
            {
                _poolReleased.RemoveAt(i);
                _poolAllocated.Add(obj);

                return obj;
            }
        }

        return default;
    }

    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        lock (_syncRoot)
        {
            try
            {
                // With the check enabled, outstanding objects make Dispose throw before any idle
                // object is disposed, yet finally still marks the pool disposed.
                if (_checkAllReleasedOnDispose && _poolAllocated.Count > 0)
                {
                    throw new InvalidOperationException("All objects are not released")
                        .AddData(_poolAllocated.Count, nameof(_poolAllocated.Count));
                }

                // Iterates over a copy because the loop removes from _poolReleased.
                var releasedCopy = _poolReleased.ToList();

                foreach (var obj in releasedCopy)
                {
                    _poolReleased.Remove(obj);
                    obj.Dispose();
                }
            }
            finally
            {
                _isDisposed = true;
            }
        }
    }
}
