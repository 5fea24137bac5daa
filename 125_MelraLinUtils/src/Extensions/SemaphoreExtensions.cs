/*
 * Takes one semaphore slot asynchronously and returns a handle whose disposal calls Release; a
 * canceled wait throws before any handle exists.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MelraLin.Utils.Extensions
{

    public static class SemaphoreExtensions
    {
        public static async Task<IDisposable> UseOne(this SemaphoreSlim semaphore, CancellationToken cancellationToken)
        {
            await semaphore.WaitAsync(cancellationToken);
            return new DisposableAction(() => semaphore.Release());
        }
    }

}
