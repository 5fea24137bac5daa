/*
 * Pools disposable objects in two lists, one for objects handed out and one for idle ones, all
 * guarded by one lock. GetObject hands back the first idle object the reuse heuristic accepts. If
 * none fits, it disposes every idle object and asks the allocator for a new one. ReleaseObject
 * returns an object to the idle list, or disposes it once the pool is disposed. Dispose disposes
 * the idle objects and can insist that nothing is still handed out.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using MotionCatalyst.Logging;

namespace TelnoRen.Utilities;

/// <summary>
/// Manages/caches allocation, management and releasing of objects of type 'TObject'.
/// </summary>
/// <typeparam name="TObject">Specifies the type of poolable objects. Needs to be a reference type.</typeparam>
/// <typeparam name="TAlloc">Specifies the type of allocator (implementing the <see cref="IObjectAllocator{TObject,TObjectParameter}"/>) that is used in this pool.</typeparam>
/// <typeparam name="TObjectParameter">Specifies any type of parameter that is going to be passed to any allocation method and is later used by <see cref="IObjectPoolReuseHeuristic{TObject,TObjectParameter}"/>.</typeparam>
public sealed class ObjectPool<TObject, TAlloc, TObjectParameter>
    : IObjectPool<TObject, TObjectParameter>
    where TObject : IDisposable
    where TAlloc : IObjectAllocator<TObject, TObjectParameter>
{
    private readonly TAlloc _allocator;
    private readonly IObjectPoolReuseHeuristic<TObject, TObjectParameter> _reuseHeuristic;
    private readonly bool _checkAllReleasedOnDispose;
    private readonly IEqualityComparer<TObject> _objectEqualityComparer;
    private readonly Func<Exception, bool>? _isAllocationFailureReportedByCaller;
    /// <summary>
    /// Objects handed out live in _poolAllocated and idle ones in _poolReleased; NumObjects is the
    /// sum of the two.
    /// </summary>
    private readonly List<TObject> _poolAllocated = [];
    private readonly List<TObject> _poolReleased = [];
    private readonly Lock _syncRoot = new();
    private bool _isDisposed;

    public ObjectPool(
        TAlloc allocator,
        IObjectPoolReuseHeuristic<TObject, TObjectParameter> reuseHeuristic,
        bool checkAllReleasedOnDispose,
        IEqualityComparer<TObject>? objectEqualityComparer = null,
        Func<Exception, bool>? isAllocationFailureReportedByCaller = null)
    {
        _allocator = allocator;
        _reuseHeuristic = reuseHeuristic;
        _checkAllReleasedOnDispose = checkAllReleasedOnDispose;
        // FindIndex uses this comparer to locate objects passed to ReleaseObject.
        _objectEqualityComparer = objectEqualityComparer ?? EqualityComparer<TObject>.Default;
        // When this predicate returns true for an allocation exception, the failure is logged as a
        // warning instead of an error; the exception is rethrown either way.
        _isAllocationFailureReportedByCaller = isAllocationFailureReportedByCaller;
    }

    public long NumObjects
    {
        get
        {
            using var lockScope = _syncRoot.EnterScope();
            return _poolAllocated.Count + _poolReleased.Count;
        }
    }

    public long NumObjectsAllocated
    {
        get
        {
            using var lockScope = _syncRoot.EnterScope();
            return _poolAllocated.Count;
        }
    }

    public long NumObjectsReleased
    {
        get
        {
            using var lockScope = _syncRoot.EnterScope();
            return _poolReleased.Count;
        }
    }

    public void FlushAll()
    {
        using var lockScope = _syncRoot.EnterScope();
        // Only idle objects are disposed; handed-out objects are left alone.
        while (_poolReleased.Count > 0)
        {
            var obj = _poolReleased[0];
            _poolReleased.RemoveAt(0);
            obj.Dispose();
        }
    }

    public void PreAllocate(TObjectParameter size, int num)
    {
        using var lockScope = _syncRoot.EnterScope();
        for (var i = 0; i < num; i++)
        {
            // Objects go straight to the idle list so that later GetObject calls can reuse them.
            // Alloc is called directly here, so a failure gets no logging.
            var obj = _allocator.Alloc(size);
            _poolReleased.Add(obj);
        }
    }

    public TObject GetObject(TObjectParameter objectSize)
    {
        using var lockScope = _syncRoot.EnterScope();
        var oldObj = TryFindReleasedObject(objectSize);
        if (oldObj != null)
            return oldObj;
        // FlushAll takes the same lock again, which System.Threading.Lock permits on the same
        // thread. On a miss, every idle object is disposed: with idle sizes 4 and 8 and a request
        // for 16 that the heuristic rejects, both are disposed and one new object is allocated.
        FlushAll();
        var newObj = Allocate(objectSize);
        return newObj;
    }

    public void ReleaseAll()
    {
        using var lockScope = _syncRoot.EnterScope();
        // Each handed-out object moves to the idle list, taken from the front in order.
        while (_poolAllocated.Count > 0)
        {
            var obj = _poolAllocated[0];
            _poolReleased.Add(obj);
            _poolAllocated.Remove(obj);
        }
    }

    public void ReleaseObject(TObject obj)
    {
        using var lockScope = _syncRoot.EnterScope();
        var index = FindIndex(_poolAllocated, obj);
        if (index >= 0)
        {
            _poolAllocated.RemoveAt(index);
            // After Dispose nothing will reuse the object, so it is disposed at once.
            if (_isDisposed)
            {
                obj.Dispose();
            }
            else
            {
                _poolReleased.Add(obj);
            }
            return;
        }
        // Accept a double release as a --no-op, it's just TOO EASY to make the mistake if we
        // just return an object with a using scope otherwise.
        index = FindIndex(_poolReleased, obj);
        if (index >= 0)
            return;
        // The object is in neither list, so it did not come from this pool.
        throw new ArgumentException("Unknown object", nameof(obj));
    }

    private int FindIndex(List<TObject> list, TObject obj)
    {
        for (var index = 0; index < list.Count; index++)
        {
            if (_objectEqualityComparer.Equals(list[index], obj))
                return index;
        }
        return -1;
    }

    private TObject Allocate(TObjectParameter size)
    {
        try
        {
            var newObj = _allocator.Alloc(size);
            _poolAllocated.Add(newObj);
            return newObj;
        }
        catch (Exception e)
        {
            // A null predicate counts as false, so the failure is logged as an error.
            if (_isAllocationFailureReportedByCaller?.Invoke(e) ?? false)
                Log.General.Warn(e, "Allocating a pooled object failed; the caller reports this failure");
            else
                Log.General.Error(e, "Failed");
            throw;
        }
    }

    private TObject? TryFindReleasedObject(TObjectParameter size)
    {
        for (var index = 0; index < _poolReleased.Count; index++)
        {
            var obj = _poolReleased[index];
            // Idle objects are scanned in release order, and the first accepted one wins.
            if (_reuseHeuristic.CanReuse(obj, size))
            {
                _poolReleased.RemoveAt(index);
                _poolAllocated.Add(obj);
                return obj;
            }
        }
        return default;
    }

    public void Dispose()
    {
        // The flag is read outside the lock, so a second Dispose returns early.
        if (_isDisposed)
            return;

        List<TObject> releasedInstances;
        using (var lockScope = _syncRoot.EnterScope())
        {
            // The throw happens before _isDisposed is set, so the pool stays usable and Dispose
            // can be called again.
            if (_checkAllReleasedOnDispose && _poolAllocated.Count > 0)
                throw new InvalidOperationException($"ObjectPool disposed with {_poolAllocated.Count} objects still allocated");
            _isDisposed = true;
            // The idle objects are copied and cleared under the lock but disposed after leaving
            // it, so their Dispose runs without holding the pool lock.
            releasedInstances = _poolReleased.ToList();
            _poolReleased.Clear();
        }

        foreach (var released in releasedInstances)
            released.Dispose();
    }
}
