using System;
using System.Threading;

namespace TelnoRen.Utilities;

/// <summary>
/// Creates a thread-safe reference counted object that can only be disposed when no thread is using it.
/// It's annoying to use this thing because the interface is weird, but it means you can make things
/// that can be disposed from multiple threads rather than on just one thread.
/// </summary>
/// <typeparam name="T">The type of thing you're counted.</typeparam>
public sealed class ThinRefObj<T> where T : IDisposable
{
    private int _counter;
    private readonly T _value;
 
    /// <summary>
    /// Initializes a new instance of the <see cref="ThinRefObj{T}"/> class with a counter that starts at 1.
    /// </summary>
    /// <param name="d">The object being reference counted.</param>
    /// <exception cref="ArgumentNullException">If the object isn't specified.</exception>
    public ThinRefObj(T d)
    {
        _value = d ?? throw new ArgumentNullException(nameof(d));
        // The initial 1 is the owner's reference, released by Dispose.
        _counter = 1;
    }
 
    /// <summary>
    /// Consume a reference on this thread-safe object, which will deallocate when all the consumers release it.
    /// </summary>
    /// <returns>Returns a reference consumption of this object</returns>
    public ThinRef Use()
    {
        // After release the counter sits near int.MinValue, so the incremented count stays
        // negative and an empty ThinRef is returned whose Value is default.
        var count = Interlocked.Increment(ref _counter);
        return count < 0 ? new ThinRef() : new ThinRef(this, this._value); 
    }
 
    private int Release()
    {
        // Only the decrement that reaches zero can dispose; any other result means references
        // remain.
        var count = Interlocked.Decrement(ref _counter); if (count != 0) return count; // Exit if it hasn't hit zero (it still has references).
        // Swapping zero for int.MinValue marks the object released, so a Use racing with the last
        // release either wins before the swap and keeps it alive or sees a negative count
        // afterwards.
        if (Interlocked.CompareExchange(ref _counter, int.MinValue, 0) == 0) // If still 0, mark it as released
        {
            _value.Dispose(); 
            return int.MinValue;
        }
 
        return count;
    }
    
    private bool _isDisposed = false;
    /// <summary>
    /// Releases the initial reference held by this object. The contained value is disposed only once every
    /// reference obtained from <see cref="Use" /> has been disposed as well, so every <see cref="ThinRef" />
    /// returned by <see cref="Use" /> must be disposed, otherwise the contained value is never released.
    /// </summary>
    public void Dispose()
    {
        // A second Dispose on the owner returns early, so it never drops the owner's reference
        // twice.
        if (_isDisposed)
            return;
        try
        {
            Release();
        }
        finally
        {
            _isDisposed = true;
        }
    }
    
    /// <summary>
    /// Defines the reference count object.
    /// </summary>
    /// <seealso cref="System.IDisposable" />
    public struct ThinRef : IDisposable
    {
        private ThinRefObj<T>? _thinRefObj;

        /// <summary>
        /// The contained value.
        /// </summary>
        public readonly T? Value;

        /// <summary>
        /// Initializes a new instance of the <see cref="ThinRef"/> struct.
        /// </summary>
        /// <param name="thinRefObj">The thin reference object.</param>
        /// <param name="value">The value.</param>
        public ThinRef(ThinRefObj<T> thinRefObj, T value)
        {
            _thinRefObj = thinRefObj;
            Value = value;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Exchanging with null makes a repeated Dispose on this same copy release nothing.
            // Copies of the struct each hold their own field, so each copy can still release once.
            var item = Interlocked.Exchange(ref _thinRefObj, null);
            item?.Release();
        }
    }
}
