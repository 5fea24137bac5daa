using System.Threading;

namespace TelnoRen.Utilities.Threads.DataWorker
{
    /// <summary>
    /// Dispose-state helpers over an int field shared by Dispose and the worker threads:
    /// InitialDisposeStage (not disposed), then disposing, then disposed. All changes are atomic.
    /// </summary>
    public static class ThreadSafeDisposeHelper
    {
        /// <summary>
        /// The stage of an object that has not started disposing.
        /// </summary>
        public const int InitialDisposeStage = 0;

        const int DisposingStage = 1;
        const int DisposedStage = 2;

        /// <summary>
        /// True once disposal has started, whether or not it has finished.
        /// </summary>
        public static bool IsDisposedOrDisposing(ref int disposeStage)
        {
            return Volatile.Read(ref disposeStage) != InitialDisposeStage;
        }

        /// <summary>
        /// Moves the stage to disposing. Returns true when disposal had already started, so the
        /// caller returns; only the first caller gets false and goes on to dispose.
        /// </summary>
        public static bool StartDisposeCheck(ref int disposeStage)
        {
            return Interlocked.CompareExchange(ref disposeStage, DisposingStage, InitialDisposeStage) != InitialDisposeStage;
        }

        /// <summary>
        /// Marks disposal as finished.
        /// </summary>
        public static void MarkAsDisposed(ref int disposeStage)
        {
            Interlocked.Exchange(ref disposeStage, DisposedStage);
        }
    }
}
