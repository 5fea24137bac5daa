/*
 * Gives HALCON mutexes a using-scoped lock and a clear helper.
 */
using System;
using System.Reactive.Disposables;
using HalconDotNet;

namespace MelraLin.Video.Halcon.Extensions;

public static class HMutexExtensions
{
    public static IDisposable CreateDisposableLock(this HMutex mutex)
    {
        // The lock is taken before returning and is held until the returned disposable runs
        // UnlockMutex.
        mutex.LockMutex();
        return Disposable.Create(mutex.UnlockMutex);
    }

    public static void Clear(this HMutex mutex)
    {
        HOperatorSet.ClearMutex(mutex);
    }
}
