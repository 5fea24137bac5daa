#region

using System.Runtime.CompilerServices;

#endregion

namespace TelnoRen.Utilities.Ref;

/// <summary>
///     Pooled reference counter wrapping two parameter objects.
///     Similar to <see cref="ReferenceCounter2"/> but with pooling support.
///     Uses <see cref="ReferenceCounterBasePoolable{TPooled}"/> for thread-local pooling.
/// </summary>
public sealed class ReferenceCounter2Pooled<T0, T1>
    : ReferenceCounterBasePoolable<ReferenceCounter2Pooled<T0, T1>>
    where T0 : class, IDisposable
    where T1 : class, IDisposable
{
    /// <summary>
    /// Counts live references; a value of 0 means the wrapped objects were disposed and this
    /// instance went back to the pool.
    /// </summary>
    private long _counter;
    private volatile T0 _v0;
    private volatile T1 _v1;

    /// <summary>
    ///     Creates a pooled <see cref="ReferenceCounter2Pooled{T0,T1}"/> from the thread-local pool.
    /// </summary>
    public static ReferenceCounter2Pooled<T0, T1> Create(T0 v0, T1 v1, long initialValue = 1)
    {
        ArgumentNullException.ThrowIfNull(v0);
        ArgumentNullException.ThrowIfNull(v1);

        // A pooled instance comes back already reset by OnReusedFromPool, so Initialize must run
        // before the instance is handed out.
        ReferenceCounter2Pooled<T0, T1> instance = CreateFromPool();
        instance.Initialize(v0, v1, initialValue);
        return instance;
    }

    private void Initialize(T0 v0, T1 v1, long initialValue)
    {
        _v0 = v0;
        _v1 = v1;
        _counter = initialValue;
    }

    public override long Counter => _counter;

    /// <summary>
    /// Use after disposal takes the counter from 0 to 1, which is how a dead instance is detected
    /// without a separate flag.
    /// </summary>
    public override long Use()
    {
        // This also checks for disposed instances because even releasing too many times is not allowed
        long refs = Interlocked.Increment(ref _counter);

        // Defensive check: If refs=1 after increment, the object was already disposed
        if (refs == 1)
        {
            // The increment is undone so the counter reads 0 again for any later caller.
            Interlocked.Decrement(ref _counter); // Restore original state
            throw new ReferenceCounterDisposedException(nameof(ReferenceCounter2Pooled<T0, T1>));
        }

        return refs;
    }

    /// <summary>
    /// Reports a disposed instance with false instead of throwing; a count of 0 is never raised,
    /// so other threads do not see it briefly at 1.
    /// </summary>
    public override bool TryUse()
    {
        return TryIncrementIfPositive(ref _counter);
    }

    public override long Release()
    {
        // Only the caller whose decrement reaches exactly 0 disposes the values and pools the
        // instance; a further Release goes negative and does nothing more.
        long refs = Interlocked.Decrement(ref _counter);

        if (refs == 0)
        {
            // Dispose parameters if reference count reaches zero
            Interlocked.Exchange(ref _v0, null)?.Dispose();
            // Exchange with null makes each value disposed at most once, even if Release races
            // with another path that clears the fields.
            Interlocked.Exchange(ref _v1, null)?.Dispose();

            // Return to pool
            ReturnToPool();
        }

        return refs;
    }

    /// <summary>
    /// Field reset here and in OnZeroReferences leaves a reused instance at count 0 until
    /// Initialize sets the caller's initial value.
    /// </summary>
    protected override void OnReusedFromPool()
    {
        // Reset state when retrieved from pool
        _v0 = null!;
        _v1 = null!;
        _counter = 0;
    }

    protected override void OnZeroReferences()
    {
        // Clear references before returning to pool
        _v0 = null!;
        _v1 = null!;
        _counter = 0;
    }
}
