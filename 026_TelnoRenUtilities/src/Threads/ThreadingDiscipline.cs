using System;
using System.Reactive.Concurrency;
using System.Runtime.ExceptionServices;
using System.Threading;
using MotionCatalyst.Logging;

namespace TelnoRen.Utilities.Threads
{
    public sealed class ThreadingDiscipline
    {
        /// <summary>
        /// Static field with no lock: Initialize is expected to run once, before any other thread
        /// reads Instance.
        /// </summary>
        private static ThreadingDiscipline _instance;
        private readonly IScheduler _mainUiThreadScheduler;

        public static ThreadingDiscipline Instance => _instance ?? throw new InvalidOperationException("ThreadingDiscipline not initialized");

        /// <summary>
        /// Initializes the ThreadingDiscipline singleton. Must be called once during application startup
        /// before any threading operations are performed.
        /// </summary>
        public static void Initialize(int mainUiManagedThreadId, IScheduler mainUiThreadScheduler)
        {
            // A second call throws rather than replacing the UI thread id or scheduler.
            if (_instance != null) 
                throw new InvalidOperationException("ThreadingDiscipline is already initialized");
            _instance = new ThreadingDiscipline(mainUiManagedThreadId, mainUiThreadScheduler);
        }

        public int MainUiManagedThreadId { get; }

        private ThreadingDiscipline(int mainUiManagedThreadId, IScheduler mainUiThreadScheduler)
        {
            MainUiManagedThreadId = mainUiManagedThreadId;
            _mainUiThreadScheduler = mainUiThreadScheduler ?? throw new ArgumentNullException(nameof(mainUiThreadScheduler));
        }

        /// <summary>
        /// Compares managed thread ids only, so it is correct only if the id passed to Initialize
        /// belongs to the thread the scheduler runs on.
        /// </summary>
        public bool MainUiThread() => Environment.CurrentManagedThreadId == MainUiManagedThreadId;

        public void MainUiThreadBeginInvoke(Action a)
        {
            // On the UI thread this runs inline and synchronously; from any other thread it is
            // queued and returns at once.
            if (MainUiThread()) a();
            else _mainUiThreadScheduler.Schedule(a);
        }

        /// <summary>
        /// Timeout applied by <see cref="MainUiThreadInvoke"/> while waiting for the UI scheduler
        /// to run the action synchronously. Exposed for tests and diagnostics.
        /// </summary>
        public static readonly TimeSpan MainUiThreadInvokeTimeout = TimeSpan.FromSeconds(15);

        public void MainUiThreadInvoke(Action a)
        {
            // Runs inline on the UI thread, since waiting on the UI scheduler from that thread
            // would deadlock until the timeout.
            if (MainUiThread())
            {
                a();
                return;
            }

            // Not disposed on the timeout path, because the queued action may still call Set
            // later.
            var done = new ManualResetEventSlim();
            ExceptionDispatchInfo? captured = null;
            _mainUiThreadScheduler.Schedule(() =>
            {
                try
                {
                    a();
                }
                catch (Exception ex)
                {
                    // Captured so the exception is rethrown on the calling thread with its
                    // original stack trace.
                    captured = ExceptionDispatchInfo.Capture(ex);
                }
                finally
                {
                    // Set may race with disposal if the action finishes late, so
                    // ObjectDisposedException is ignored.
                    try { done.Set(); } catch (ObjectDisposedException) { }
                }
            });
            // A timeout does not cancel the action; it may still run after the caller has received
            // the TimeoutException.
            if (!done.Wait(MainUiThreadInvokeTimeout))
            {
                try
                {
                    Log.App.Warn($"Timed out after {MainUiThreadInvokeTimeout.TotalSeconds}s waiting for the UI action. {"The action was not cancelled and may still run or finish on the UI thread."}");
                }
                catch (Exception)
                {
                    // Swallow logging failures: if the UI scheduler is truly dead, our sink
                    // may also be stuck, and we must not block the test thread further.
                }
                throw new TimeoutException(
                    $"MainUiThreadInvoke timed out after {MainUiThreadInvokeTimeout.TotalSeconds}s waiting for the UI scheduler. "
                    + "The action was not cancelled and may still run or finish on the UI thread. "
                    + "Likely causes: the UI thread is blocked (often by another MainUiThreadInvoke higher on the stack), or parallel tests " +
                      "are contending on the singleton scheduler. Production callers should migrate off this sync-wait pattern.");
            }
            // Reached only after Wait returned true, so the action has already called Set.
            done.Dispose();
            captured?.Throw();
        }

        public IScheduler MainUiThreadScheduler => _mainUiThreadScheduler;

        /// <summary>
        /// Shortcut to the UI thread scheduler.
        /// Usage: ThreadingDiscipline.UiScheduler
        /// </summary>
        public static IScheduler UiScheduler => Instance.MainUiThreadScheduler;
    }
}
