/*
 * Exercises Wrapper.Create, which builds an IRecorder proxy around a Recorder and routes calls to
 * the thread of a CustomDispatcherTests.Worker. Plain members run on the owner's thread and their
 * results come back. A Readonly member runs on the caller's thread. A BeginInvoke member is posted
 * and returns its type's default. Recorder reports the threads its members run on so the tests can
 * compare them with the owner's CreatedOn.
 */
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Threads.ThreadSafeWrapper;
using Xunit;

namespace MotionCatalyst.Tests.Utilities
{
    /// <summary>
    /// Wrapper.Create: an interface over an object whose calls run on the thread of an ISynchronizeInvoke, each as its
    /// member's SynchronizationAttribute says (marshalled and waited for by default).
    /// </summary>
    public class ThreadSafeWrapperTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so logging is initialised before each one.
        /// </summary>
        public ThreadSafeWrapperTests()
        {
            Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
        }

        /// <summary>
        /// The two Add overloads differ only in parameter types, which checks that the proxy
        /// dispatches to the matching overload.
        /// </summary>
        public interface IRecorder
        {
            int Add(int a, int b);
            string Add(string a, string b);
            Thread Where();
            Thread WhereDirect { get; }
            int Posted();
            void Fail();
        }

        public sealed class Recorder : IRecorder
        {
            /// <summary>
            /// Posted adds to this list on the owner's thread while the test reads it on its own
            /// thread, so both sides lock the list.
            /// </summary>
            public readonly List<Thread> Posts = new();

            public int Add(int a, int b) => a + b;
            public string Add(string a, string b) => a + b;
            public Thread Where() => Thread.CurrentThread;

            /// <summary>
            /// Readonly members are called directly, on whichever thread calls the proxy.
            /// </summary>
            [Synchronization(SynchronizationType.Readonly)]
            public Thread WhereDirect => Thread.CurrentThread;

            /// <summary>
            /// The caller does not wait for this member, so its 42 never reaches the caller.
            /// </summary>
            [Synchronization(SynchronizationType.BeginInvoke)]
            public int Posted()
            {
                lock (Posts) Posts.Add(Thread.CurrentThread);
                return 42;
            }

            public void Fail() => throw new InvalidOperationException("no camera");
        }

        [Fact]
        public void Calls_run_on_the_owners_thread_and_overloads_and_results_pass_through()
        {
            using var owner = new CustomDispatcherTests.Worker();
            // The owner supplies the thread; the Recorder supplies the behaviour.
            var wrapped = Wrapper.Create<IRecorder>(new Recorder(), owner);

            Assert.Equal(5, wrapped.Add(2, 3));
            Assert.Equal("ab", wrapped.Add("a", "b"));
            // Where returns the thread it ran on, so matching the owner's CreatedOn shows the call
            // was marshalled.
            Assert.Same(owner.CreatedOn, wrapped.Where());
        }

        [Fact]
        public void A_readonly_member_runs_on_the_callers_thread_and_a_posted_one_returns_at_once_with_the_default()
        {
            using var owner = new CustomDispatcherTests.Worker();
            var recorder = new Recorder();
            var wrapped = Wrapper.Create<IRecorder>(recorder, owner);

            Assert.Same(Thread.CurrentThread, wrapped.WhereDirect);
            // The posted call returns 0, the default int, instead of 42, because the caller does
            // not wait for it.
            Assert.Equal(0, wrapped.Posted());

            // Polls for up to 5000 ms, under the same lock, until the posted call has recorded its
            // thread.
            Assert.True(SpinWait.SpinUntil(() => { lock (recorder.Posts) return recorder.Posts.Count == 1; }, 5000));
            Assert.Same(owner.CreatedOn, recorder.Posts[0]);
        }

        [Fact]
        public void The_wrapped_objects_exception_reaches_the_caller_as_itself()
        {
            using var owner = new CustomDispatcherTests.Worker();
            var wrapped = Wrapper.Create<IRecorder>(new Recorder(), owner);

            // The exception is thrown on the owner's thread but arrives with its original type and
            // message.
            var ex = Assert.Throws<InvalidOperationException>(() => wrapped.Fail());
            Assert.Equal("no camera", ex.Message);
        }

        [Fact]
        public void An_object_without_one_of_the_interfaces_members_cannot_be_wrapped()
        {
            using var owner = new CustomDispatcherTests.Worker();

            // A plain object has none of IRecorder's members, so the failure happens in Create
            // itself rather than on the first call.
            Assert.Throws<MissingMethodException>(() => Wrapper.Create<IRecorder>(new object(), owner));
        }
    }
}
