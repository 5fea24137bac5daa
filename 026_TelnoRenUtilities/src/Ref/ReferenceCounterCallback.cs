namespace TelnoRen.Utilities.Ref;

/// <summary>
///     Reference counter decorator that executes a callback when the last reference is released.
/// </summary>
public sealed class ReferenceCounterCallback(ReferenceCounterBase inner, Action callback) : ReferenceCounterBase
{
    /// <summary>
    /// This decorator does not wrap any values itself, so Counter, Use and TryUse all pass straight
    /// through to inner.
    /// </summary>
    private ReferenceCounterBase _inner = inner;
    private Action _callback = callback;
    private readonly object _releaseLock = new();

    /// <summary>
    /// Creates a new <see cref="ReferenceCounterBase"/> decorator, pooled when pooling is enabled.
    /// </summary>
    /// <param name="inner">The inner reference counter.</param>
    /// <param name="callback">The callback to invoke when the last reference is released.</param>
    /// <returns>A new <see cref="ReferenceCounterBase"/> instance.</returns>
    public static ReferenceCounterBase Create(ReferenceCounterBase inner, Action callback)
    {
        ArgumentNullException.ThrowIfNull(inner);
        ArgumentNullException.ThrowIfNull(callback);
        
        // Guard: Only use pooling when explicitly enabled via configuration
        if (!RefPoolingConfiguration.IsEnabled)
            return new ReferenceCounterCallback(inner, callback);
        
        // The marker type gives callback decorators their own thread-local pool, separate from
        // other decorator pools.
        return ReferenceCounterDecoratorGeneric<CallbackReferenceCounterPoolType>.Create(inner, callback);
    }

    public override long Counter => _inner.Counter;

    public override long Use() => _inner.Use();
    public override bool TryUse() => _inner.TryUse();

    public override long Release()
    {
        // The check and the release run under one lock, so of concurrent releases only the one
        // that finds the count at 1 runs the callback; it runs before the inner release.
        lock (_releaseLock)
        {
            if (_inner.Counter == 1)
                _callback();

            return _inner.Release();
        }
    }
}
