#region

using System.Runtime.CompilerServices;

#endregion

namespace TelnoRen.Utilities.Ref;

/// <summary>
///     A pool of reusable, reference-counted objects that accept a parameter to determine initial state.
///     Provides thread-safe acquisition and release, instantiating new objects when none are available.
/// </summary>
/// <typeparam name="TObject">The type of object to pool. Must implement <see cref="IDisposable" />.</typeparam>
/// <typeparam name="TObjectParameter">The type of parameter passed to the object factory.</typeparam>
public sealed class RefObjectPool<TObject, TObjectParameter>
    : IDisposable
    where TObject : class, IDisposable
{
    /// <summary>
    /// The pool is held through an owning Ref, so Dispose releases it once its counter reaches 0.
    /// </summary>
    private readonly Ref<ObjectPool<TObject, Allocator, TObjectParameter>> _objectPool;

    public sealed class ReuseHeuristic(
        Func<TObject, TObjectParameter, bool> canReuseHeuristic)
        : IObjectPoolReuseHeuristic<TObject, TObjectParameter>
    {
        public bool CanReuse(TObject imageBuffer, TObjectParameter param) => canReuseHeuristic(imageBuffer, param);
    }

    public sealed class Allocator(Func<TObjectParameter, TObject> factory) : IObjectAllocator<TObject, TObjectParameter>
    {
        public TObject Alloc(TObjectParameter objectParameter) => factory(objectParameter);
    }

    /// <summary>
    ///     Initializes a new pool backed by a pooled <see cref="ObjectPool{TObject,TAllocator,TParam}" />.
    /// </summary>
    /// <param name="objectFactory">
    ///     Factory delegate that constructs a new <typeparamref name="TObject" /> when the pool has no
    ///     reusable instances.
    /// </param>
    /// <param name="canReuseHeuristic">Optional delegate for determining if an object can be reused; defaults to always true</param>
    public RefObjectPool(Func<TObjectParameter, TObject>? objectFactory,
        Func<TObject, TObjectParameter, bool>? canReuseHeuristic = null,
        bool checkAllReleasedOnDispose = true,
        Func<Exception, bool>? isAllocationFailureReportedByCaller = null)
    {
        // A null factory is accepted here and only fails when Alloc runs on an empty pool. With no
        // heuristic given, every object is treated as reusable.
        _objectPool = new ObjectPool<TObject, Allocator, TObjectParameter>(
            new Allocator(objectFactory!),
            new ReuseHeuristic(canReuseHeuristic ?? ((_, _) => true)),
            checkAllReleasedOnDispose,
            isAllocationFailureReportedByCaller: isAllocationFailureReportedByCaller).Own();
    }

    /// <summary>
    ///     Disposes the underlying pooled <see cref="ObjectPool{TObject,TAllocator,TParam}" />.
    /// </summary>
    public void Dispose() => _objectPool.Dispose();

    public void FlushReleased()
    {
        Ref<ObjectPool<TObject, Allocator, TObjectParameter>> pool = _objectPool;
        // FlushAll acts on the underlying pool; objects still checked out are not affected by this
        // call.
        pool.Value.FlushAll();
    }

    public string GetPoolStats()
    {
        Ref<ObjectPool<TObject, Allocator, TObjectParameter>> pool = _objectPool;
        return $"Allocated={pool.Value.NumObjectsAllocated}, Released={pool.Value.NumObjectsReleased}";
    }

    /// <summary>
    ///     Acquires an object from the pool and returns it within a pooled reference counter that releases it when disposed.
    /// </summary>
    /// <param name="objectParameter">
    ///     Parameter passed to the factory or used to initialize/reset a pooled instance before reuse.
    /// </param>
    /// <returns>An owning reference containing the acquired object; disposing it returns the object to the pool.</returns>
    public Ref<TObject> GetObject(TObjectParameter objectParameter)
    {
        Ref<ObjectPool<TObject, Allocator, TObjectParameter>> pool = _objectPool;
        // The counter built below returns the object to the pool when released, so the Ref is
        // created with ownsWrappedObject false and never disposes the object itself.
        TObject resource = pool.Value.GetObject(objectParameter);

        if (RefPoolingConfiguration.IsEnabled)
        {
            // With pooling on, the counter comes from the thread-local pool and carries a
            // generation that rejects releases from older Refs.
            return new Ref<TObject>(resource, ReferenceCounterPoolGeneric<TObject, 
                ObjectPool<TObject, Allocator, TObjectParameter>>.Create(
                resource, 
                pool.Value, 
                (o, p) => p.ReleaseObject(o)), takeRef: false);
        }

        // Uses the same release path without pooling, so the counter is a fresh allocation on each
        // call.
        return new Ref<TObject>(resource, 
            ReferenceCounterNonPoolingGeneric.Create<TObject, 
            ObjectPool<TObject, Allocator, TObjectParameter>>(resource, pool.Value, (o, p) => p.ReleaseObject(o)), takeRef: false);
    }
}
