#region

using System.Runtime.ExceptionServices;
using MotionCatalyst.Logging;

#endregion

namespace TelnoRen.Utilities.Ref;

/// <summary>
///     <para>
///         Shared cleanup primitives for backing out of a failed acquisition of N owning references.
///     </para>
///     <para>
///         Every pattern that eagerly acquires several owning references in a loop and must not leak
///         the already-acquired ones when a later acquisition throws would otherwise hand-roll the same
///         try/catch loop. These helpers own that logic once, enforcing this cleanup discipline:
///     </para>
///     <list type="number">
///         <item><description>Best-effort cleanup — one failed release must not prevent the remaining releases.</description></item>
///         <item><description>Preserve the first failure — the original exception is never masked by a cleanup failure.</description></item>
///         <item><description>Never block cleanup on an error path — a release/unpin failure is logged, not thrown.</description></item>
///     </list>
/// </summary>
public static class Releases
{
    /// <summary>
    ///     Disposes every item in <paramref name="items" /> exactly once, best-effort: a disposal that
    ///     throws never prevents disposal of the remaining items.
    /// </summary>
    /// <remarks>
    ///     If any disposal throws, the first failure is rethrown (preserving its original stack trace)
    ///     after every item has been attempted. When every item disposes cleanly, nothing is thrown.
    ///     Subsequent failures are logged as warnings.
    /// </remarks>
    /// <param name="items">Items to dispose. Each is disposed exactly once.</param>
    public static void DisposeEach(IEnumerable<IDisposable> items)
    {
        ExceptionDispatchInfo? first = null;
        int i = 0;
        foreach (IDisposable item in items)
        {
            try
            {
                item.Dispose();
            }
            catch (Exception ex)
            {
                // Only the first exception is kept for rethrowing; later ones are logged, so
                // exactly one exception reaches the caller.
                if (first == null)
                    first = ExceptionDispatchInfo.Capture(ex);
                else
                    WarnQuietly(ex, $"Disposing item {i} failed after an earlier item failed; the earlier failure is rethrown");
            }
            i++;
        }

        // ExceptionDispatchInfo keeps the stack trace of the original failure when it is rethrown.
        first?.Throw();
    }

    /// <summary>
    ///     Releases <c>refs[start..]</c> best-effort via <see cref="Ref{T}.Dispose" /> — the owning-release
    ///     API that mirrors an <c>Own</c>. A release that
    ///     throws is logged as a warning but never stops the remaining releases and never replaces the
    ///     caller's in-flight exception: this is the cleanup half of the eager-acquire-then-release
    ///     pattern, where the caller rethrows its own original failure.
    /// </summary>
    /// <typeparam name="T">The referenced object type.</typeparam>
    /// <param name="refs">The references to release, starting at <paramref name="start" />.</param>
    /// <param name="start">
    ///     Index of the first reference to release — everything before it is assumed already released.
    /// </param>
    public static void ReleaseEachAfterFailure<T>(IReadOnlyList<Ref<T>> refs, int start = 0) where T : class, IDisposable
    {
        // Nothing is thrown from here, so the caller's own exception stays the one that is seen.
        for (int i = start; i < refs.Count; i++)
        {
            try
            {
                refs[i].Dispose();
            }
            catch (Exception releaseFailure)
            {
                // Logging the index and total shows which reference failed without stopping the
                // rest of the cleanup.
                WarnQuietly(releaseFailure,
                    $"Releasing element {i} of {refs.Count} failed during cleanup; it is logged, not thrown");
            }
        }
    }

    /// <summary>Logs a cleanup warning, swallowing any failure so cleanup stays unconditional.</summary>
    private static void WarnQuietly(Exception failure, string message)
    {
        try
        {
            Log.Utilities.Warn(failure, message);
        }
        catch
        {
            // Logging itself must never break cleanup.
        }
    }
}
