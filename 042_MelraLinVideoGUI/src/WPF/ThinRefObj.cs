/*
 * Reference-counts a disposable value. The owner holds the initial count of 1, and each Use adds a
 * handle. The value is disposed once, when the owner's Dispose and every handle's Dispose have
 * brought the count to zero; the counter is then parked at int.MinValue so later Use calls return
 * an empty handle.
 */
using System;
using System.Threading;

namespace MelraLin.Video.GUI.WPF;
public sealed class ThinRefObj<T>
    where T : IDisposable
{
    private int _counter;
    private readonly T _value;
    private bool _isDisposed;

    public ThinRefObj(T d)
    {
        if (d is null)
        {
            throw new ArgumentNullException(nameof(d));
        }

        this._value = d;
        this._counter = 1;
    }

    public ThinRef Use()
    {
        // A negative result means the value was already disposed; incrementing from int.MinValue
        // stays negative, so a default ThinRef with no owner is returned.
        if (Interlocked.Increment(ref this._counter) < 0)
        {
            return default;
        }

        return new ThinRef(this, this._value);
    }

    private int Release()
    {
        int value;
        // Only the caller whose decrement reaches 0 and then wins the swap to int.MinValue
        // disposes; a concurrent Use in between makes the swap fail and keeps the value alive.
        if ((value = Interlocked.Decrement(ref this._counter)) == 0 && Interlocked.CompareExchange(ref this._counter, int.MinValue, 0) == 0)
        {
            this._value.Dispose();
            return int.MinValue;
        }

        return value;
    }

    public void Dispose()
    {
        // Drops the owner's single count once; handles from Use keep the value alive until they
        // are disposed.
        if (this._isDisposed)
        {
            return;
        }

        try
        {
            Release();
        }
        finally
        {
            this._isDisposed = true;
        }
    }

    public struct ThinRef : IDisposable
    {
        private ThinRefObj<T> _thinRefObj;
        public readonly T Value;

        public ThinRef(ThinRefObj<T> thinRefObj, T value)
        {
            _thinRefObj = thinRefObj;
            Value = value;
        }

        /// <summary>
        /// Atomically nulling the owner makes repeated Dispose on this copy a no-op; a default
        /// ThinRef releases nothing.
        /// </summary>
        public void Dispose() => Interlocked.Exchange(ref this._thinRefObj, null)?.Release();
    }
}
