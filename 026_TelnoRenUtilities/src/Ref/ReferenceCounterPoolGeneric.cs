#region

using System.Runtime.CompilerServices;

#endregion

namespace TelnoRen.Utilities.Ref;

/// <summary>
///     A pooled, single-object reference counter that manages access to an object with <see cref="long"/>-based reference counting.
///     Ensures thread-safe acquisition and release of references until the counter reaches zero, at which point object is disposed and returned to the pool.
/// </summary>
/// <typeparam name="TObject">The type of the object being reference-counted. Must be a reference type.</typeparam>
/// <typeparam name="TPool">The type of the pool parameter, required to invoke <paramref name="releaseAction"/> on final release.</typeparam>
public sealed class ReferenceCounterPoolGeneric<TObject, TPool>
    : ReferenceCounterBasePoolable<ReferenceCounterPoolGeneric<TObject, TPool>>
    where TObject : class
{
    // Bit layout: [63-32: generation (uint)] [31-0: count (int)]
    // Generation starts at 1 and increments on reuse. Stale references with an old
    // generation are detected and ignored, breaking the reuse->stale-ref->underflow chain.
    private long _state;
    private volatile TObject _object = null!;
    private TPool _pool = default!;
    private Action<TObject, TPool>? _releaseAction;

    /// <summary>
    /// Example: generation 3 with count 2 packs to 0x0000000300000002. Casting count to uint keeps
    /// a negative count from filling the generation bits.
    /// </summary>
    private static long Pack(int generation, int count) => ((long)generation << 32) | (uint)count;
    private static int GetGeneration(long state) => (int)(state >> 32);
    private static int GetCount(long state) => (int)state;

    /// <summary>
    ///     Creates a new pooled <see cref="ReferenceCounterPoolGeneric{TObject,TPool}"/> instance.
    /// </summary>
    /// <param name="obj">The object to be reference-counted.</param>
    /// <param name="pool">The pools object.</param>
    /// <param name="releaseAction">Action to invoke with the object and pool when count reaches zero.</param>
    /// <returns>A new <see cref="ReferenceCounterPoolGeneric{TObject,TPool}"/> instance with pooling.</returns>
    public static ReferenceCounterPoolGeneric<TObject, TPool> Create(TObject obj, TPool pool,
        Action<TObject, TPool> releaseAction)
    {
        ArgumentNullException.ThrowIfNull(obj);
        ArgumentNullException.ThrowIfNull(pool);
        ArgumentNullException.ThrowIfNull(releaseAction);

        ReferenceCounterPoolGeneric<TObject, TPool> instance = CreateFromPool();
        instance.Initialize(obj, pool, releaseAction);
        return instance;
    }

    /// <summary>
    ///     Initializes this instance with the given object, pool, and release action.
    ///     Generation is incremented atomically to invalidate stale references from prior reuse.
    /// </summary>
    private void Initialize(TObject obj, TPool pool, Action<TObject, TPool> releaseAction)
    {
        _object = obj;
        _pool = pool;
        _releaseAction = releaseAction;

        // Increment generation on reuse, reset count to 1 atomically
        int gen = GetGeneration(Volatile.Read(ref _state)) + 1;
        // The generation carries over from the instance's previous use, so a Ref issued earlier
        // with the old generation no longer matches. The count is reset to 1 for the creator.
        Volatile.Write(ref _state, Pack(gen, 1));
    }

    /// <summary>
    ///     The generation counter. Incremented on every pool reuse so that stale
    ///     <see cref="Ref{T}"/> instances from a prior lifetime are detected and rejected.
    /// </summary>
    public override int Generation => GetGeneration(Volatile.Read(ref _state));

    /// <summary>
    ///     The current reference count (unpacked from packed state).
    /// </summary>
    public override long Counter => GetCount(Volatile.Read(ref _state));

    /// <summary>
    ///     Increments the reference count by delegating to the packed state counter.
    /// </summary>
    public override long Use() => UseCore(checkGeneration: false, 0);

    /// <summary>
    ///     Generation-aware variant of <see cref="Use()"/>. Throws if the instance
    ///     has been reused (different generation) or disposed (count fell to 0).
    /// </summary>
    public override long Use(int expectedGeneration) => UseCore(checkGeneration: true, expectedGeneration);

    /// <summary>
    ///     Attempts to increment the reference count, returning false if disposed.
    /// </summary>
    public override bool TryUse() => TryUseCore(checkGeneration: false, 0);

    /// <summary>
    ///     Generation-aware variant of <see cref="TryUse()"/>. Returns false if the
    ///     generation doesn't match (instance was reused) or count is 0 (disposed).
    /// </summary>
    public override bool TryUse(int expectedGeneration) => TryUseCore(checkGeneration: true, expectedGeneration);

    /// <summary>
    ///     Decrements the reference count and disposes/releases back to pool if it reaches zero.
    /// </summary>
    public override long Release() => ReleaseCore(checkGeneration: false, 0);

    /// <summary>
    ///     Generation-aware variant of <see cref="Release()"/>. Ignores releases from
    ///     stale references whose generation doesn't match the current instance,
    ///     preventing the reuse -> duplicate-release -> count-underflow chain.
    /// </summary>
    public override long Release(int expectedGeneration) => ReleaseCore(checkGeneration: true, expectedGeneration);

    private long UseCore(bool checkGeneration, int expectedGeneration)
    {
        SpinWait spin = default;
        while (true)
        {
            long current = Volatile.Read(ref _state);
            int count = GetCount(current);

            if (count <= 0 || (checkGeneration && GetGeneration(current) != expectedGeneration))
                throw new ReferenceCounterDisposedException(nameof(ReferenceCounterPoolGeneric<TObject, TPool>));

            // Adding 1 to the packed long only touches the count half, because the count is kept
            // positive and below int.MaxValue.
            if (Interlocked.CompareExchange(ref _state, current + 1, current) == current)
                return count + 1;

            spin.SpinOnce();
        }
    }

    private bool TryUseCore(bool checkGeneration, int expectedGeneration)
    {
        SpinWait spin = default;
        while (true)
        {
            long current = Volatile.Read(ref _state);

            if (GetCount(current) <= 0 || (checkGeneration && GetGeneration(current) != expectedGeneration))
                return false;

            if (Interlocked.CompareExchange(ref _state, current + 1, current) == current)
                return true;

            spin.SpinOnce();
        }
    }

    private long ReleaseCore(bool checkGeneration, int expectedGeneration)
    {
        SpinWait spin = default;
        while (true)
        {
            long current = Volatile.Read(ref _state);

            // Stale-reference protection: if generation doesn't match, the counter
            // was reused since this reference was created. Ignore the release.
            if (checkGeneration && GetGeneration(current) != expectedGeneration)
                return 0;

            int count = GetCount(current);

            // Returning without a write stops a repeated release from pushing the count negative
            // and running disposal a second time.
            if (count <= 0)
                return count; // Already at zero — no mutation, no disposal

            if (Interlocked.CompareExchange(ref _state, current - 1, current) == current)
            {
                if (count == 1) // Was 1, now 0 — sole releaser performs disposal
                {
                    // The object and pool are still set at this point; ReturnToPool clears them
                    // through OnZeroReferences, so that call must come after the release action.
                    _releaseAction?.Invoke(_object, _pool);
                    ReturnToPool();
                }
                // After ReturnToPool this instance may already be reused by another Create on the
                // same thread, so nothing here reads state again.
                return count - 1;
            }

            spin.SpinOnce();
        }
    }

    /// <summary>
    ///     Resets state when instance is reused from pool.
    /// </summary>
    protected override void OnReusedFromPool()
    {
        _object = null!;
        _pool = default!;
        _releaseAction = null;
    }

    /// <summary>
    ///     Resets state when final release and unpooling occurs.
    /// </summary>
    protected override void OnZeroReferences()
    {
        _object = null!;
        _pool = default!;
        _releaseAction = null;
    }
}

/// <summary>
///     Helper class to simplify creation of <see cref="ReferenceCounterPoolGeneric{TObject,TPool}"/>.
///     Thin wrapper around <see cref="ReferenceCounterPoolGeneric{TObject,TPool}.Create"/>.
/// </summary>
public static class ReferenceCounterPoolGeneric
{
    public static ReferenceCounterPoolGeneric<TObject, TPool> Create<TObject, TPool>(TObject obj, TPool pool,
        Action<TObject, TPool> releaseAction)
        where TObject : class =>
        ReferenceCounterPoolGeneric<TObject, TPool>.Create(obj, pool, releaseAction);
}
