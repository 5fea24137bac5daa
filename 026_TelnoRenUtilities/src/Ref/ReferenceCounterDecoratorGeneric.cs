#region

using System.Runtime.CompilerServices;

#endregion

namespace TelnoRen.Utilities.Ref;

/// <summary>
///     Generic pooled reference counter decorator that wraps an inner reference counter
///     and allows running an arbitrary action when the last reference is released
///     (i.e., when all other references have been released and the inner counter is about to reach zero).
///     Inherits pooling functionality from <see cref="ReferenceCounterBasePoolable{TPooled}"/>.
/// </summary>
/// <typeparam name="TDecorator">Marker type used to create a unique pool per decorator type.</typeparam>
public sealed class ReferenceCounterDecoratorGeneric<TDecorator>
    : ReferenceCounterBasePoolable<ReferenceCounterDecoratorGeneric<TDecorator>>
{
    /// <summary>
    /// Both fields are null while the instance sits in the pool; a null inner means Release returns
    /// 0 and TryUse returns false.
    /// </summary>
    private Action? _onReleaseToOne;
    private ReferenceCounterBase? _inner;
    private readonly object _releaseLock = new();

    /// <summary>
    ///     Creates and returns a pooled instance configured with the given inner counter and callback.
    ///     May reuse a previously released instance from the pool.
    /// </summary>
    /// <param name="inner">The inner reference counter to wrap and forward Use/TryUse/Release to.</param>
    /// <param name="onReleaseToOne">
    ///     Optional action to execute immediately before the inner counter is released when its
    ///     count is 1.
    /// </param>
    /// <returns>A pooled decorator instance configured to wrap <paramref name="inner"/>.</returns>
    public static ReferenceCounterDecoratorGeneric<TDecorator> Create(ReferenceCounterBase inner,
        Action? onReleaseToOne = null)
    {
        ArgumentNullException.ThrowIfNull(inner);

        ReferenceCounterDecoratorGeneric<TDecorator> instance = CreateFromPool();
        instance.Initialize(inner, onReleaseToOne);
        return instance;
    }

    /// <summary>
    ///     Initializes this instance with the given inner counter and optional callback.
    /// </summary>
    private void Initialize(ReferenceCounterBase inner, Action? onReleaseToOne)
    {
        _inner = inner;
        _onReleaseToOne = onReleaseToOne;
    }

    /// <summary>
    ///     Gets the current reference count from the inner counter.
    /// </summary>
    public override long Counter => _inner?.Counter ?? 0;

    /// <summary>
    ///     Increments the reference count by delegating to the inner counter.
    /// </summary>
    public override long Use()
    {
        // Reading _inner once into a local keeps the null check and the call on the same
        // reference.
        ReferenceCounterBase inner = _inner
                                     ?? throw new ObjectDisposedException(nameof(ReferenceCounterDecoratorGeneric<TDecorator>));
        return inner.Use();
    }

    /// <summary>
    ///     Attempts to increment the reference count by delegating to the inner counter.
    /// </summary>
    public override bool TryUse()
    {
        return _inner?.TryUse() ?? false;
    }

    /// <summary>
    ///     Decrements the reference count. If the inner count is 1 before this call,
    ///     executes the configured callback before releasing the inner counter.
    /// </summary>
    public override long Release()
    {
        long value;
        lock (_releaseLock)
        {
            if (_inner == null)
                return 0;

            // The callback runs while inner still holds one reference, so the wrapped value is
            // still alive when it executes.
            if (_inner.Counter == 1)
                _onReleaseToOne?.Invoke();

            value = _inner.Release();
            if (value == 0)
            {
                // Fields are cleared before ReturnToPool so the pool never keeps the inner counter
                // alive.
                _inner = null;
                _onReleaseToOne = null;
                ReturnToPool();
            }
        }

        return value;
    }

    protected override void OnReusedFromPool()
    {
        _inner = null;
        _onReleaseToOne = null;
    }

    protected override void OnZeroReferences()
    {
        _inner = null;
        _onReleaseToOne = null;
    }
}

/// <summary>
///     Marker type used to create a unique pool per <see cref="ReferenceCounterCallback"/>.
/// </summary>
internal sealed class CallbackReferenceCounterPoolType;
