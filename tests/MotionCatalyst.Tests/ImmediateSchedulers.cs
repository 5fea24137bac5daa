using System.Reactive.Concurrency;
using MelraLin.Utils.Rx;

namespace MotionCatalyst.Tests
{
    /// <summary>
    /// Schedulers that run the work at once on the calling thread (the task scheduler is the default one).
    /// </summary>
    internal sealed class ImmediateSchedulers : ISchedulers
    {
        public IScheduler CurrentThread => Scheduler.CurrentThread;
        public IScheduler Dispatcher => Scheduler.Immediate;
        public IScheduler UiDispatcher => Scheduler.Immediate;
        public IScheduler Immediate => Scheduler.Immediate;
        public IScheduler NewThread => Scheduler.Immediate;
        public TaskScheduler TaskScheduler => TaskScheduler.Default;
        public IScheduler Default => Scheduler.Immediate;
    }
}
