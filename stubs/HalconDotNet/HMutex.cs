// Stand-in for HalconDotNet (MVTec HALCON .NET, device SDK, not served): a HALCON mutex, here an
// ordinary process-local lock.
using System.Threading;

namespace HalconDotNet
{
    public class HMutex
    {
        private readonly SemaphoreSlim _lock = new(1, 1);

        public void LockMutex() => _lock.Wait();

        public void UnlockMutex() => _lock.Release();

        internal void Clear() => _lock.Dispose();
    }
}
