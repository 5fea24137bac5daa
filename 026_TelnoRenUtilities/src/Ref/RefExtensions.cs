using System.Diagnostics;

namespace TelnoRen.Utilities.Ref;

/// <summary>
///     Extension methods for creating owning references.
/// </summary>
public static class RefExtensions
{
    /// <summary>
    ///     Creates an owning reference, transferring disposal responsibility to the returned reference.
    /// </summary>
    /// <typeparam name="T">The reference-counted object type.</typeparam>
    /// <param name="value">The object to take ownership of.</param>
    /// <returns>An owning reference that will dispose the object when released.</returns>
    /// <remarks>
    ///     <para>
    ///         <b>Caller receives an owning reference.</b> The caller is responsible for calling
    ///         <see cref="Ref{T}.Dispose"/> when finished with the reference.
    ///     </para>
    ///     <para>
    ///         When all references are disposed, the reference counter will automatically dispose the underlying object
    ///         instance.
    ///     </para>
    /// </remarks>
    [DebuggerStepThrough]
    public static Ref<T> Own<T>(this T value) where T : class, IDisposable
    {
        // The returned Ref owns the object, and the object is disposed when the last reference is
        // released.
        return Ref<T>.Own(value);
    }

    /// <summary>
    /// Creates an owning reference where the value depends on another Ref.
    /// The dependency will be disposed after the value is disposed.
    /// </summary>
    /// <typeparam name="T">The value type being owned.</typeparam>
    /// <typeparam name="TDep">The dependency type being owned.</typeparam>
    /// <param name="value">The value to own.</param>
    /// <param name="dependency">The dependency the value uses.</param>
    /// <returns>An owning reference to the value.</returns>
    public static Ref<T> OwnWithDep<T, TDep>(this T value, Ref<TDep> dependency)
        where T : class, IDisposable
        where TDep : class, IDisposable
    {
        return Ref<T>.OwnWithDep(value, dependency);
    }
    /// <summary>
    /// Creates an owning reference where the value depends on another disposable owned source.
    /// The source will be disposed after the value is disposed.
    /// </summary>
    /// <typeparam name="T">The value type being owned.</typeparam>
    /// <param name="value">The value to own.</param>
    /// <param name="dependency">The owned source kept alive by the value.</param>
    /// <returns>An owning reference to the value.</returns>
    public static Ref<T> OwnWith<T>(this T value, IDisposable dependency)
        where T : class, IDisposable => Ref<T>.OwnWith(value, dependency);

    /// <summary>
    /// Creates an owning reference where the value depends on multiple disposable owned sources.
    /// </summary>
    /// <typeparam name="T">The value type being owned.</typeparam>
    /// <param name="value">The value to own.</param>
    /// <param name="dependencies">The owned sources kept alive by the value.</param>
    /// <returns>An owning reference to the value.</returns>
    public static Ref<T> OwnWith<T>(this T value, params IDisposable[] dependencies)
        where T : class, IDisposable => Ref<T>.OwnWith(value, dependencies);

    /// <summary>
    /// Extracts a dependent owning reference that shares ownership with this reference.
    /// The dependent should not be disposed independently - it will be disposed when this reference is disposed.
    /// </summary>
    /// <typeparam name="T">The type being extracted from.</typeparam>
    /// <typeparam name="U">The dependent type to extract.</typeparam>
    /// <param name="owner">The owning reference to extract from.</param>
    /// <param name="selector">Selector that extracts the dependent from the container.</param>
    /// <returns>A dependent owning reference. Do NOT call Dispose() on this - it's managed by the parent.</returns>
    /// <remarks>
    /// <para>
    /// <b>CRITICAL:</b> The returned reference shares ownership. Do NOT call Dispose() on it.
    /// </para>
    /// <para>
    /// Use this for "reverse borrow" patterns where the extracted value would normally need purging
    /// but you want zero-cost access.
    /// </para>
    /// <para>
    /// Example:
    /// <code>
    /// using var purgeQueues = MeshPipelineCache.RunPurgeInDetachedContext();
    /// 
    /// // Extract the purged Queues without purging it again
    /// var purgedQueues = purgeQueues.ExtractDependent(outcome => outcome?.Queues);
    /// 
    /// if (purgedQueues != null)
    /// {
    ///     // Use purgedQueues - it's owned by purgeQueues
    ///     // Do NOT call purgedQueues.Dispose()!
    /// }
    /// </code>
    /// </para>
    /// </remarks>
    public static Ref<U> ExtractDependent<T, U>(this Ref<T> owner, Func<T, U> selector)
        where T : class, IDisposable
        where U : class, IDisposable
    {
        ArgumentNullException.ThrowIfNull(selector);

        U value = selector(owner.Value);
        // Shares the owner's counter without taking a new reference, so disposing the result would
        // release a reference the owner still counts on.
        return new Ref<U>(value, owner.ReferenceCounter, true);
    }

    /// <summary>
    /// Registers a callback that fires when this reference's WrappedValue is about to
    /// reach zero references, without disposing it.
    /// 
    /// Rationale: In some scenarios the WrappedValue manages itself and might not follow
    /// the typical reference counting contract, particularly when it represents a mutable data structure.
    /// </summary>
    /// <typeparam name="T">The referenced object type.</typeparam>
    /// <param name="ref">The owning or borrowed reference to observe.</param>
    /// <param name="callback">An action invoked when the last reference is released.</param>
    /// <returns>An owning reference to the same underlying object with callback registered.</returns>
    /// <remarks>
    ///     Example: 
    ///         var myBitmap = myBitmapCache.Borrow().OnZeroReferences(
    ///             () => 
    ///             {
    ///                 Log.Debug("Last caller is about to release bitmap; mark context dirty.");
    ///                 MyImageContext.MarkDirty();
    ///             });
    /// </remarks>
    public static Ref<T> OnZeroReferences<T>(
        this Ref<T> @ref, Action callback)
        where T : class, IDisposable
    {
        ArgumentNullException.ThrowIfNull(callback);

        // Owner create from borrowed is supported, so pass false for owner.
        return new Ref<T>(@ref.Value, new ReferenceCounterCallback(@ref.ReferenceCounter, callback), false);
    }
}
