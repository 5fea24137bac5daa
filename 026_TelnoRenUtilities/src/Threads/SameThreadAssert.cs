/*
 * Records the managed thread id at construction. In DEBUG builds, AssertSame throws
 * InvalidOperationException when it runs on any other thread.
 */
using System.Diagnostics;
using System.Threading;

namespace TelnoRen.Utilities.Threads
{
    public sealed class SameThreadAssert
    {
        readonly int _instantiatedOnThread;

        public SameThreadAssert()
        {
            _instantiatedOnThread = Thread.CurrentThread.ManagedThreadId;
        }

        /// <summary>
        /// Conditional("DEBUG") drops calls from call sites compiled without the DEBUG symbol, so
        /// release builds skip the check entirely.
        /// </summary>
        [Conditional("DEBUG")]
        public void AssertSame()
        {
            var curTid = Thread.CurrentThread.ManagedThreadId;
            if (curTid != _instantiatedOnThread)
            {
                throw new System.InvalidOperationException(
                    $"{nameof(SameThreadAssert)} was instantiated on thread {_instantiatedOnThread}," +
                    $" but now observes thread {curTid}");
            }
        }
    }
}
