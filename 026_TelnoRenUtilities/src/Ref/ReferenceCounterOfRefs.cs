using System.Threading;

namespace TelnoRen.Utilities.Ref;

// T0 must be IDisposable because we are sharing reference counters and either of them may dispose
// and continue; they need an accurate count of which are still used to manage lifetime.
public sealed class ReferenceCounterRef<T0, T1> : ReferenceCounterBase
    where T0 : class, IDisposable
    where T1 : class, IDisposable
{
    private long _counter;
    private volatile T0? _v0;
    private readonly Ref<T1> _v1;

    public ReferenceCounterRef(T0 v0, Ref<T1> v1, long initialValue = 1L)
    {
        _v0 = v0 ?? throw new ArgumentNullException(nameof(v0));
        _v1 = v1;
        _counter = initialValue;
    }

    public override long Counter => _counter;

    public override long Use()
    {
        // A result of 1 means the counter had already reached zero, so the increment is undone.
        var count = Interlocked.Increment(ref _counter);
        if (count == 1L)
        {
            Interlocked.Decrement(ref _counter);
            throw new ReferenceCounterDisposedException("ReferenceCounter");
        }
        return count;
    }

    public override bool TryUse()
    {
        return TryIncrementIfPositive(ref _counter);
    }

    public override long Release()
    {
        var count = Interlocked.Decrement(ref _counter);
        if (count == 0L)
        {
            // The order matters: v0 may still use v1's value while it is being disposed.
            Interlocked.Exchange(ref _v0, null)?.Dispose();
            // _v1 is a readonly struct, so a second zero-crossing would release the share again;
            // unlike v0 it is not guarded by Exchange.
            _v1.Dispose();
        }
        return count;
    }
}

// T0 must be IDisposable because we are sharing reference counters and either of them may dispose
// and continue; they need an accurate count of which are still used to manage lifetime.
public sealed class ReferenceCounter2<T0, T1> : ReferenceCounterBase
    where T0 : class, IDisposable
    where T1 : class, IDisposable
{
    private long _counter;
    private volatile T0? _v0;
    private volatile T1? _v1;

    public static ReferenceCounter2<T0, T1> Create(T0 v0, T1 v1, long initialValue = 1L)
    {
        ArgumentNullException.ThrowIfNull(v0);
        ArgumentNullException.ThrowIfNull(v1);
        return new ReferenceCounter2<T0, T1>(v0, v1, initialValue);
    }

    public ReferenceCounter2(T0 v0, T1 v1, long initialValue = 1L)
    {
        _v0 = v0 ?? throw new ArgumentNullException(nameof(v0));
        _v1 = v1 ?? throw new ArgumentNullException(nameof(v1));
        _counter = initialValue;
    }

    public override long Counter => _counter;

    public override long Use()
    {
        var count = Interlocked.Increment(ref _counter);
        if (count == 1L)
        {
            Interlocked.Decrement(ref _counter);
            throw new ReferenceCounterDisposedException("ReferenceCounter");
        }
        return count;
    }

    public override bool TryUse()
    {
        return TryIncrementIfPositive(ref _counter);
    }

    public override long Release()
    {
        // If the count falls to zero, v0 is disposed before v1.
        var count = Interlocked.Decrement(ref _counter);
        if (count == 0L)
        {
            // Each object is exchanged out before disposal so that neither is disposed twice.
            Interlocked.Exchange(ref _v0, null)?.Dispose();
            Interlocked.Exchange(ref _v1, null)?.Dispose();
        }
        return count;
    }
}
