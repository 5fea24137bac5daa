namespace TelnoRen.Utilities.Ref;

/// <summary>
///     Allocation-light non-pooling reference counter base implementation.
///     Optimized for scenarios where object poolng is not desired, but no heavy closure is desired for this
///     strongly referenced object.
///     Subclasses may compose additional state without incurring extra heap objects.
/// </summary>
/// <remarks>
///     For most scenarios this should be close to being as optimized as possible.
///     However, if you don't need the "releaseAction" lambda param, see for an even higher-efficiency Reference counter for
///     a single value: <see cref="ReferenceCounter1"/>
/// </remarks>
/// <typeparam name="TObject">The object type being reference-counted.</typeparam>
/// <typeparam name="TPool">The pooling instance provided to <paramref name="releaseAction"/> on final release.</typeparam>
public sealed class ReferenceCounterNonPoolingGeneric<TObject, TPool>(
    TObject obj,
    TPool pool,
    Action<TObject, TPool> releaseAction)
    : ReferenceCounterBase
    where TObject : class
{
    /// <summary>
    /// Starts at 1 because the creator holds the first reference.
    /// </summary>
    private long _counter = 1;
    private volatile TObject _object = obj ?? throw new ArgumentNullException(nameof(obj));
    private readonly TPool _pool = pool ?? throw new ArgumentNullException(nameof(pool));
    private readonly Action<TObject, TPool> _releaseAction = releaseAction ?? throw new ArgumentNullException(nameof(releaseAction));

    public override long Counter => _counter;

    public override long Use()
    {
        long refs = Interlocked.Increment(ref _counter);
        // A count of 1 after incrementing means it had already reached 0, so the increment is
        // undone and the call throws.
        if (refs == 1)
        {
            Interlocked.Decrement(ref _counter);
            throw new ObjectDisposedException(nameof(ReferenceCounterNonPoolingGeneric<TObject, TPool>));
        }

        return refs;
    }

    public override bool TryUse()
    {
        return TryIncrementIfPositive(ref _counter);
    }

    public override long Release()
    {
        long refs = Interlocked.Decrement(ref _counter);
        // Only the caller whose decrement reaches exactly 0 runs releaseAction, once; a further
        // Release goes negative without running it again.
        if (refs == 0)
            _releaseAction(_object, _pool);

        return refs;
    }
}

/// <summary>
///     Helper class to simplify creation of <see cref="ReferenceCounterNonPoolingGeneric{TObject,TPool}"/>.
/// </summary>
public static class ReferenceCounterNonPoolingGeneric
{
    public static ReferenceCounterNonPoolingGeneric<TObject, TPool> Create<TObject, TPool>(TObject obj, TPool pool,
        Action<TObject, TPool> releaseAction)
        where TObject : class
    {
        return new ReferenceCounterNonPoolingGeneric<TObject, TPool>(obj, pool, releaseAction);
    }
}
