/*
 * Tests CustomDispatcher through Worker, a subclass that records the threads Create and Destroy
 * ran on and collects the exceptions passed to HandleException, whose result the test chooses.
 * Invoke runs a call on the dispatcher thread and returns its result or rethrows its exception.
 * BeginInvoke queues a call without waiting. Dispose lets the queued calls run, then Destroy, and
 * refuses later calls. The last test checks that SuperDelegateQueue runs its calls in order on a
 * single background thread.
 */
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Threads.CustomDispatcher;
using TelnoRen.Utilities.Threads.DelegateQueue;
using Xunit;

namespace MotionCatalyst.Tests.Utilities
{
    /// <summary>
    /// CustomDispatcher: calls, timers, Create/Destroy and error handling on the dispatcher's own thread.
    /// </summary>
    public class CustomDispatcherTests
    {
        public CustomDispatcherTests()
        {
            // An error that ends the thread is logged through the Utilities logger, which the program sets up at start.
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        }

        internal sealed class Worker : CustomDispatcher
        {
            public readonly List<string> Log = new();
            public readonly List<Exception> Errors = new();
            /// <summary>
            /// HandleException's result: true keeps the dispatcher thread serving calls, false ends
            /// it.
            /// </summary>
            public bool KeepRunningOnError = true;
            public Thread CreatedOn;
            public Thread DestroyedOn;

            public Worker() : base("worker")
            {
                // Running Create through Invoke puts it on the dispatcher thread before the
                // constructor returns.
                Invoke(new Action(Create));
            }

            protected override void Create() => CreatedOn = Thread.CurrentThread;

            protected override void Destroy()
            {
                DestroyedOn = Thread.CurrentThread;
                lock (Log) Log.Add("destroy");
            }

            protected override bool HandleException(Exception e)
            {
                lock (Errors) Errors.Add(e);
                return KeepRunningOnError;
            }
        }

        [Fact]
        public void Create_calls_and_Destroy_run_on_the_dispatcher_thread_with_Destroy_after_the_queued_calls()
        {
            var worker = new Worker();
            // Invoke returns object, hence the cast; the thread it returns is the dispatcher's
            // own.
            var callThread = (Thread)worker.Invoke(new Func<Thread>(() => Thread.CurrentThread));
            for (var i = 0; i < 5; i++)
            {
                // Copying i gives each closure its own number instead of the loop's final value.
                var n = i;
                worker.BeginInvoke(new Action(() => { lock (worker.Log) worker.Log.Add(n.ToString()); }));
            }

            // Dispose comes after five queued calls; the log shows them all run before "destroy".
            worker.Dispose();

            Assert.Equal("worker", callThread.Name);
            Assert.Same(callThread, worker.CreatedOn);
            Assert.Same(callThread, worker.DestroyedOn);
            Assert.Equal(new[] { "0", "1", "2", "3", "4", "destroy" }, worker.Log);
            Assert.True(worker.IsDisposed);
            Assert.Throws<ObjectDisposedException>(() => worker.BeginInvoke(new Action(() => { })));
        }

        [Fact]
        public void A_recurring_timer_fires_on_the_dispatcher_thread_until_removed()
        {
            using var worker = new Worker();
            var ticks = 0;
            Thread tickThread = null;
            using var fiveTicks = new ManualResetEventSlim();
            // AddRecurringTimer sets the cookie through ref, and RemoveRecurringTimer resets it to
            // 0.
            var cookie = 0;

            worker.AddRecurringTimer(ref cookie, TimeSpan.FromMilliseconds(10), () =>
            {
                tickThread = Thread.CurrentThread;
                // Interlocked because ticks is also read from the test thread; the event is set
                // exactly on the fifth tick.
                if (Interlocked.Increment(ref ticks) == 5)
                    fiveTicks.Set();
            });

            Assert.True(fiveTicks.Wait(TimeSpan.FromSeconds(10)));
            // The removal runs on the dispatcher thread through Invoke, so no tick is expected
            // once Invoke returns.
            worker.Invoke(new Action(() => worker.RemoveRecurringTimer(ref cookie)));
            var afterRemove = Volatile.Read(ref ticks);
            // About ten timer periods, enough for a stray tick to show up in the count.
            Thread.Sleep(100);

            Assert.Equal(0, cookie);
            Assert.Equal("worker", tickThread.Name);
            Assert.Equal(afterRemove, Volatile.Read(ref ticks));
        }

        [Fact]
        public void Invoke_rethrows_to_the_caller_and_does_not_reach_HandleException()
        {
            using var worker = new Worker();

            // The exception comes back on the caller's thread instead of going to HandleException.
            Assert.Throws<InvalidOperationException>(() => worker.Invoke(new Action(() => throw new InvalidOperationException())));
            Assert.Empty(worker.Errors);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void An_error_no_caller_waits_for_goes_to_HandleException_which_decides_whether_the_thread_goes_on(bool handled)
        {
            var worker = new Worker { KeepRunningOnError = handled };
            // No caller waits for this call, so its exception goes to HandleException.
            var failed = worker.BeginInvoke(new Action(() => throw new TimeoutException("grab")));
            failed.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(10));

            if (handled)
            {
                Assert.Equal(7, worker.Invoke(new Func<int>(() => 7)));
                worker.Dispose();
            }
            else
            {
                // The thread has ended: further calls are refused.
                var deadline = DateTime.UtcNow.AddSeconds(10);
                Exception refused = null;
                // The thread may take a moment to end, so Invoke is retried until it throws
                // ObjectDisposedException or ten seconds pass.
                while (refused == null && DateTime.UtcNow < deadline)
                {
                    try { worker.Invoke(new Func<int>(() => 7)); Thread.Sleep(10); }
                    catch (ObjectDisposedException ex) { refused = ex; }
                }
                Assert.NotNull(refused);
            }

            // In both cases HandleException received exactly this one exception.
            var error = Assert.Single(worker.Errors);
            Assert.Equal("grab", error.Message);
        }

        [Fact]
        public void A_delegate_queue_runs_its_calls_in_order_on_one_thread()
        {
            var threads = new List<Thread>();
            var order = new List<int>();
            var queue = new SuperDelegateQueue();
            for (var i = 0; i < 10; i++)
            {
                var n = i;
                queue.BeginInvoke(new Action(() => { order.Add(n); threads.Add(Thread.CurrentThread); }));
            }

            // The asserts read the lists right after Dispose, so all ten calls have run by the
            // time Dispose returns.
            queue.Dispose();

            Assert.Equal(Enumerable.Range(0, 10), order);
            Assert.Single(threads.Distinct());
            // The calls ran on the queue's own thread, not on the test thread.
            Assert.NotSame(Thread.CurrentThread, threads[0]);
        }
    }
}
