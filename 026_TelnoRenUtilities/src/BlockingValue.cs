using System.Runtime.CompilerServices;
using System.Threading;

namespace TelnoRen.Utilities;

public sealed class BlockingValue<T> : IBlockingValue<T>
{
    private T _value;
    private readonly ManualResetEventSlim _manualResetEvent;

    /// <summary>
    /// The default value is never returned until SetValue is called, because GetValue waits for the
    /// event.
    /// </summary>
    public BlockingValue()
        : this(default) // Default choice here, can override with overloaded ctor
    {
    }

    public BlockingValue(T initialValue)
    {
        _manualResetEvent = new ManualResetEventSlim(false);
        _value = initialValue;
    }

    public void SetValue(T value)
    {
        // The value is stored before the event is set, so a released waiter reads the new value.
        _value = value;
        _manualResetEvent.Set();
    }

    /// <summary>
    /// Get our set value, blocking if it has not yet been set, until it shows up.
    /// </summary>
    public T GetValue(CancellationToken cancellationToken = default)
    {
        // Throws OperationCanceledException if the token is cancelled before a value is set.
        _manualResetEvent.Wait(cancellationToken);
        return _value;
    }

    /// <summary>
    /// Call this if the set-value will change and we need to wait for signal again.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void Invalidate()
    {
        // The old value stays stored, but GetValue blocks again until the next SetValue.
        _manualResetEvent.Reset();
    }

    public bool HasValue => _manualResetEvent.IsSet;
}
