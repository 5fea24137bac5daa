/*
 * Exercises Synchronizer as a worker with a named thread of its own. Invoke blocks and returns the
 * call's result or rethrows its exception, while BeginInvoke queues a call and EndInvoke collects
 * its result. An Invoke made from the worker thread runs inline. Dispose finishes the queued calls
 * before refusing new ones, and DisposeHard abandons them.
 */
using TelnoRen.Utilities.Threads.Synchronizer;
using Xunit;

namespace MotionCatalyst.Tests.Utilities
{
    /// <summary>
    /// Synchronizer: calls run one at a time, in order, on its own thread.
    /// </summary>
    public class SynchronizerTests
    {
        [Fact]
        public void Invoke_runs_on_the_synchronizer_thread_and_returns_the_result()
        {
            // The constructor's name becomes the worker thread's name, which the call below reads
            // back. InvokeRequired is true because the test thread is a different thread.
            using var synchronizer = new Synchronizer("test");
            Assert.True(synchronizer.InvokeRequired);

            // Arguments after the delegate are passed to it, so 42 becomes x. "test:42" therefore
            // proves both the thread and the argument.
            var result = synchronizer.Invoke(new Func<int, string>(x => $"{Thread.CurrentThread.Name}:{x}"), 42);

            Assert.Equal("test:42", result);
        }

        [Fact]
        public void Invoke_rethrows_the_exception_of_the_call()
        {
            using var synchronizer = new Synchronizer();

            // The exception reaches the caller of Invoke with its own type and message.
            var ex = Assert.Throws<InvalidOperationException>(() => synchronizer.Invoke(new Action(() => throw new InvalidOperationException("device gone"))));
            Assert.Equal("device gone", ex.Message);
        }

        [Fact]
        public void Queued_calls_run_in_order_and_a_call_from_inside_runs_at_once()
        {
            var order = new List<int>();
            using (var synchronizer = new Synchronizer())
            {
                for (var i = 0; i < 20; i++)
                {
                    // A for loop shares one variable across iterations, so each queued lambda
                    // needs its own copy. Without it, calls running later could all read the final
                    // value, 20.
                    var n = i;
                    synchronizer.BeginInvoke(new Action(() => order.Add(n)));
                }

                // Invoke from the synchronizer's own thread must not wait for itself.
                var inner = synchronizer.Invoke(new Func<object>(() => synchronizer.Invoke(new Func<bool>(() => synchronizer.InvokeRequired))));
                // The outer Invoke returns the inner bool boxed as object, so the check compares
                // against a boxed false.
                Assert.Equal(false, inner);
            }

            // Leaving the using block disposes the synchronizer, which runs every queued call
            // first. So all twenty numbers are present here, in the order 0 to 19 in which they
            // were queued.
            Assert.Equal(Enumerable.Range(0, 20), order);
        }

        [Fact]
        public void EndInvoke_gives_the_result_of_a_queued_call()
        {
            using var synchronizer = new Synchronizer();

            // BeginInvoke returns a pending handle at once; 2 and 3 are passed as a and b.
            var pending = synchronizer.BeginInvoke(new Func<int, int, int>((a, b) => a + b), 2, 3);

            // EndInvoke waits for the queued call and returns 2 + 3 = 5. After that, the handle
            // reports completion.
            Assert.Equal(5, synchronizer.EndInvoke(pending));
            Assert.True(pending.IsCompleted);
        }

        [Fact]
        public void Dispose_runs_the_queued_calls_then_refuses_new_ones()
        {
            var ran = 0;
            var synchronizer = new Synchronizer();
            // The sleep keeps the first call busy while the second is still queued, so Dispose has
            // to wait for both.
            synchronizer.BeginInvoke(new Action(() => { Thread.Sleep(50); ran++; }));
            synchronizer.BeginInvoke(new Action(() => ran++));

            synchronizer.Dispose();

            Assert.Equal(2, ran);
            Assert.Throws<ObjectDisposedException>(() => synchronizer.BeginInvoke(new Action(() => { })));
        }

        [Fact]
        public void DisposeHard_drops_the_queued_calls()
        {
            var synchronizer = new Synchronizer();
            using var gate = new ManualResetEventSlim();
            // The first call blocks the worker on the gate, so the second is still queued when
            // DisposeHard runs.
            synchronizer.BeginInvoke(new Action(() => gate.Wait()));
            var dropped = synchronizer.BeginInvoke(new Func<int>(() => 1));

            synchronizer.DisposeHard();
            // The gate opens only after DisposeHard, which lets the blocked call end while the
            // queued one never runs.
            gate.Set();

            // Collecting a dropped call throws instead of returning 1.
            Assert.Throws<ObjectDisposedException>(() => synchronizer.EndInvoke(dropped));
        }
    }
}
