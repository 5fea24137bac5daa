namespace TelnoRen.Utilities.Ref;

/// <summary>
///     Base class representing the functionality of a reference counter.
/// </summary>
public abstract class ReferenceCounterBase
{
    /// <summary>
    ///     Increments the reference count.
    ///     See also <see cref="TryUse" /> which does not throw if the object is already disposed.
    /// </summary>
    /// <exception cref="ReferenceCounterDisposedException">if the object is already disposed.</exception>
    /// <returns>The updated reference count.</returns>
    public abstract long Use();

    /// <summary>
    ///     Tries to increment the reference count. Unlike <see cref="Use()" />, it does not throw if the object is already
    ///     disposed.
    /// </summary>
    /// <returns>
    ///     <see langword="true" /> if the _counter was (non-zero and now) incremented successfully. Otherwise,
    ///     <see langword="false" />
    /// </returns>
    public abstract bool TryUse();

    /// <summary>
    ///     Releases 1 reference count from this ReferenceCounter, and disposes the held object(s) if the count reaches zero.
    /// </summary>
    /// <returns>
    ///     Returns this object's _counter reference after the Release decrement operation is performed.
    ///     This will usually be greater than 1 but not always;
    ///     as Release(), <seealso cref="Use" /> and <seealso cref="TryUse" /> are thread-safe
    ///     so it is possible that the return value is not useful information about potential leaks.
    /// </returns>
    public abstract long Release();

    /// <summary>
    ///     The current reference count.
    /// </summary>
    public abstract long Counter { get; }

    /// <summary>
    ///     Adds one to <paramref name="counter" /> only while it is above zero, the shared body of
    ///     <see cref="TryUse()" />. Uses compare-and-swap instead of increment-and-undo, so a
    ///     disposed counter is never briefly seen as 1 by other threads.
    /// </summary>
    protected static bool TryIncrementIfPositive(ref long counter)
    {
        long value;
        do
        {
            value = Interlocked.Read(ref counter);
            if (value <= 0)
                return false;
        } while (Interlocked.CompareExchange(ref counter, value + 1, value) != value);

        return true;
    }

    /// <summary>
    /// Empty hook kept as a no-op for derived counters.
    /// </summary>
    protected void MarkDisposed()
    {
    }

    protected void ReEnableLeakDetection()
    {
    }

    #region Generation-based concurrency control (provided by pooled ref counter types)

    /// <summary>
    ///     The generation counter for this reference counter.
    ///     When a pooled reference counter is reused, the generation is incremented,
    ///     which invalidates any previously-issued references with the old generation.
    ///     Non-pooling implementations return 0 and ignore generation-aware APIs.
    /// </summary>
    public virtual int Generation => 0;

    /// <summary>
    ///     Generation-aware variant of <see cref="Use()" /> that validates the generation.
    ///     Throws if the instance has been reused (different generation) or disposed.
    /// </summary>
    /// <param name="expectedGeneration">The generation at the time the reference was issued.</param>
    /// <returns>The updated reference count.</returns>
    /// <exception cref="ReferenceCounterDisposedException">
    ///     if the object is already disposed or the generation doesn't match.
    /// </exception>
    public virtual long Use(int expectedGeneration) => Use();

    /// <summary>
    ///     Generation-aware variant of <see cref="TryUse()" /> that validates the generation.
    ///     Does not throw if the instance has been reused or disposed.
    /// </summary>
    /// <returns>
    ///     <see langword="true" /> if the count was incremented. Otherwise, <see langword="false" />.
    /// </returns>
    public virtual bool TryUse(int expectedGeneration) => TryUse();

    /// <summary>
    ///     Generation-aware variant of <see cref="Release()" /> that validates the generation.
    ///     Ignores duplicate releases from stale references if the generation has changed.
    /// </summary>
    /// <param name="expectedGeneration">The generation at the time the reference was issued.</param>
    /// <returns>The updated reference count, or 0 if the generation didn't match (stale reference).</returns>
    public virtual long Release(int expectedGeneration) => Release();

    #endregion
}
