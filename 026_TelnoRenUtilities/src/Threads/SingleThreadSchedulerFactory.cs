using System.Reactive.Concurrency;
using System.Threading;
using TelnoRen.Utilities.Ref;

namespace TelnoRen.Utilities.Threads
{
    /// <summary>
    /// Use this class to create RX schedulers that all execute work items on the
    /// same thread. But this can be more than one thread instance. Ref counting
    /// affects how many instances are tracked. Multiple calls can request schedulers
    /// with the same thread name. Those calls will get back the same scheduler. But
    /// if the calls are on different threads, two separate instances will be tracked.
    /// The scheduler instance is automatically disposed when the last reference is released.
    /// </summary>
    public sealed class SingleThreadSchedulerFactory : ISingleThreadSchedulerFactory
    {
        /// <summary>
        /// Static, so every factory instance shares one pool keyed by thread name; the name also
        /// becomes the Thread.Name of the background event loop thread.
        /// </summary>
        private static readonly RefObjectPool<DisposableSchedulerWrapper, string> RefObjectPool =
            new(
                objectParameter =>
                    new DisposableSchedulerWrapper(
                        new EventLoopScheduler(ts => new Thread(ts)
                            { IsBackground = true, Name = objectParameter })));

        /// <summary>
        /// The caller owns the returned Ref and must release it; per the class summary, the
        /// scheduler is disposed when the last reference goes.
        /// </summary>
        public Ref<DisposableSchedulerWrapper> CreateSingleThreadScheduler(string threadName) =>
            RefObjectPool.GetObject(threadName);
    }
}
