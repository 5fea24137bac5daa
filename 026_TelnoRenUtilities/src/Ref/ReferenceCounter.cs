/*
 * Counts the owners of one disposable value with interlocked operations and disposes the value
 * when the count reaches zero. Create returns this plain counter when pooling is off, and
 * otherwise returns the pooled, generation-tagged subclass.
 */
using System.Threading;

namespace TelnoRen.Utilities.Ref;

public class ReferenceCounter<T> : ReferenceCounterBase where T : class, IDisposable
{
    protected long _counter;
    protected volatile T _value;
    
    public static ReferenceCounter<T> Create(T value, long initialValue = 1L)
    {
        ArgumentNullException.ThrowIfNull(value);
        
        // With pooling on, initialValue must fit in an int, because the pooled counter throws
        // above int.MaxValue.
        if (!RefPoolingConfiguration.IsEnabled)
        {
            return new ReferenceCounter<T>(value, initialValue);
        }
        return PooledReferenceCounter<T>.Create(value, initialValue);
    }
    
    public ReferenceCounter(T value, long initialValue = 1L)
    {
        _value = value ?? throw new ArgumentNullException(nameof(value));
        _counter = initialValue;
    }

    public override long Counter => _counter;
    
    public override long Use()
    {
        // Increments first and undoes the increment if the result is 1, which means the count was
        // already 0 and the value is gone. For example, 0 becomes 1, then goes back to 0 and the
        // call throws.
        var count = Interlocked.Increment(ref _counter);
        if (count == 1L)
        {
            Interlocked.Decrement(ref _counter);
            throw new ReferenceCounterDisposedException(nameof(ReferenceCounter<T>));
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
        // Only the call that takes the count from 1 to 0 disposes the value. Exchanging the field
        // for null means the value is disposed at most once.
        if (count == 0L)
        {
            Interlocked.Exchange(ref _value, null)?.Dispose();
            MarkDisposed();
        }
        return count;
    }
    
}
