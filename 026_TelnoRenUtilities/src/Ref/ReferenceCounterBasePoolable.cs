#region

using System.Runtime.CompilerServices;

#endregion

namespace TelnoRen.Utilities.Ref;

/// <summary>
///     Base class for pooled reference counter decorators using the Curiously Recurring Template Pattern (CRTP).
///     Implements <see cref="ReferenceCounterBase"/> directly and manages a thread-local pool.
///     <para>
///         This class uses the Curiously Recurring Template Pattern (CRTP) to ensure that each
///         pooled reference counter type maintains its own separate thread-local pool.
///     </para>
/// </summary>
/// <typeparam name="TPooled">
///     The concrete pooled type that derives from this base class.
///     Must implement a parameterless constructor and handle object reuse via <see cref="OnReusedFromPool"/>.
/// </typeparam>
public abstract class ReferenceCounterBasePoolable<TPooled>
    : ReferenceCounterBase
    where TPooled : ReferenceCounterBasePoolable<TPooled>, new()
{
    /// <summary>
    ///     Thread-local pool for this specific pooled type.
    ///     Each thread gets its own isolated pool to avoid contention.
    /// </summary>
    [ThreadStatic]
    private static Stack<TPooled>? _threadPool;

    /// <summary>
    ///     Maximum number of instances to keep in each thread's pool.
    ///     Prevents unbounded memory growth.
    /// </summary>
    private const int MaxPoolSize = 32;

    /// <summary>
    ///     Retrieves an instance from the thread-local pool, or creates a new instance if the pool is empty.
    /// </summary>
    /// <returns>A pooled or newly created instance.</returns>
    protected static TPooled CreateFromPool()
    {
        // Guard: Only pool when explicitly enabled via configuration
        if (!RefPoolingConfiguration.IsEnabled)
            return new TPooled();

        // The stack is per thread and created lazily in ReturnToPool, so a thread that never
        // released an instance has null here.
        Stack<TPooled>? pool = _threadPool;

        if (pool?.Count > 0)
        {
            // A popped instance still holds the count it had when it was released, so subclasses
            // reset it in OnReusedFromPool.
            TPooled instance = pool.Pop();
            instance.OnReusedFromPool(); // Allow subclass to reset state
            return instance;
        }

        // Pool is empty, create new instance.
        // new() constraint guarantees parameterless constructor exists.
        return new TPooled();
    }

    /// <summary>
    ///     Called when an instance is retrieved from the pool for reuse.
    ///     Subclasses must override this method and reset all fields to their initial default values.
    /// </summary>
    protected virtual void OnReusedFromPool()
    {
    }

    /// <summary>
    ///     Called when reference count reaches zero, before returning to pool.
    ///     Subclasses should override this method to clear held objects.
    /// </summary>
    protected virtual void OnZeroReferences()
    {
    }

    /// <summary>
    ///     Clears the contained objects by calling OnZeroReferences(), then pushes this instance to the
    ///     thread-local pool unless the pool is full.
    /// </summary>
    protected void ReturnToPool()
    {
        // Clear contained objects BEFORE registering to thread-local pool.
        OnZeroReferences();

        // An instance released on a thread other than the one that created it joins the releasing
        // thread's pool.
        Stack<TPooled>? pool = _threadPool;

        // Only add to pool if pool hasn't reached maximum size
        if ((pool?.Count ?? 0) < MaxPoolSize)
        {
            // Once MaxPoolSize, 32, instances are held, extra released instances are left for the
            // garbage collector.
            pool ??= _threadPool = new Stack<TPooled>(MaxPoolSize);
            pool.Push((TPooled)this);
        }
    }
}
