/*
 * Maps each InferenceSession to one lazily created single-holder SemaphoreSlim, with all map
 * access under one lock so concurrent first requests share the same semaphore. After
 * RemoveSessionLock, the next GetSessionLock creates a new one. A separate global semaphore admits
 * one holder at a time.
 */
using Microsoft.ML.OnnxRuntime;

namespace MelraLin.Video.ML.Base;

public static class InferenceSessionSynchronizer
{
    private static readonly Dictionary<InferenceSession, SemaphoreSlim> SessionLocks = [];
    private static readonly Lock SyncRoot = new();

    public static SemaphoreSlim GetSessionLock(InferenceSession session)
    {
        using (SyncRoot.EnterScope())
        {
            if (SessionLocks.TryGetValue(session, out var semaphore))
                return semaphore;

            semaphore = new SemaphoreSlim(1, 1);
            SessionLocks[session] = semaphore;
            return semaphore;
        }
    }

    public static void RemoveSessionLock(InferenceSession session)
    {
        using (SyncRoot.EnterScope())
        {
            // Only the map entry goes; the semaphore is not disposed, and callers already holding
            // it keep using it.
            SessionLocks.Remove(session);
        }
    }

    public static SemaphoreSlim? TryGetSessionLock(InferenceSession session)
    {
        using (SyncRoot.EnterScope())
        {
            return SessionLocks.TryGetValue(session, out var semaphore) ? semaphore : null;
        }
    }

    public static SemaphoreSlim GlobalDirectMlLock { get; } = new SemaphoreSlim(1, 1);
}
