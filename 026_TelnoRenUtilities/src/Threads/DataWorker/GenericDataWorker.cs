using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;

namespace TelnoRen.Utilities.Threads.DataWorker
{
    /// <summary>
    /// Calls a data function over and over on one worker thread and pushes each result, null included,
    /// to the subscriber of Start(). The loop runs from subscription until the subscription, Stop or
    /// Dispose ends it; an exception thrown by the data function ends the sequence with that error.
    /// </summary>
    public sealed class GenericDataWorker<T> : IDisposable
    {
        readonly string _name;
        readonly Func<T> _data;
        readonly IScheduler _scheduler;
        readonly EventLoopScheduler _ownScheduler;
        readonly SerialDisposable _run = new SerialDisposable();
        int _status = (int)WorkerStatus.Created;

        /// <param name="name">Name of the worker (and of its thread when it makes its own).</param>
        /// <param name="data">Reads the next piece of data; it may block until data arrives.</param>
        /// <param name="scheduler">Scheduler whose thread runs the loop; a thread of its own when null.</param>
        public GenericDataWorker(string name, Func<T> data, IScheduler scheduler = null)
        {
            _name = name;
            _data = data ?? throw new ArgumentNullException(nameof(data));
            if (scheduler == null)
            {
                _ownScheduler = new EventLoopScheduler(start => new Thread(start) { Name = name, IsBackground = true });
                scheduler = _ownScheduler;
            }
            _scheduler = scheduler;
        }

        public string Name => _name;

        public WorkerStatus Status => (WorkerStatus)Volatile.Read(ref _status);

        /// <summary>
        /// Raised when the data function throws; the loop then stops.
        /// </summary>
        public event EventHandler<GenericDataWorkerErrorEventArgs> Error;

        /// <summary>
        /// Returns the data sequence; subscribing starts the reading loop, disposing the subscription stops it.
        /// </summary>
        public IObservable<T> Start()
        {
            if (Status == WorkerStatus.Dead)
                throw new ObjectDisposedException(_name);

            Volatile.Write(ref _status, (int)WorkerStatus.RunRequested);
            return Observable.Create<T>(observer =>
            {
                var stop = new BooleanDisposable();
                var loop = _scheduler.Schedule(self =>
                {
                    if (stop.IsDisposed)
                        return;
                    Volatile.Write(ref _status, (int)WorkerStatus.Running);
                    T value;
                    try
                    {
                        value = _data();
                    }
                    catch (Exception e)
                    {
                        Volatile.Write(ref _status, (int)WorkerStatus.Dead);
                        Error?.Invoke(this, new GenericDataWorkerErrorEventArgs(e));
                        observer.OnError(e);
                        return;
                    }
                    if (stop.IsDisposed)
                        return;
                    observer.OnNext(value);
                    self();
                });
                var subscription = new CompositeDisposable(stop, loop);
                _run.Disposable = subscription;
                return subscription;
            });
        }

        /// <summary>
        /// Stops the reading loop after the read in progress.
        /// </summary>
        public void Stop()
        {
            if (Status == WorkerStatus.Dead)
                return;
            Volatile.Write(ref _status, (int)WorkerStatus.SuspendRequested);
            _run.Disposable = null;
            Volatile.Write(ref _status, (int)WorkerStatus.Suspended);
        }

        public void Dispose()
        {
            Volatile.Write(ref _status, (int)WorkerStatus.KillRequested);
            _run.Dispose();
            _ownScheduler?.Dispose();
            Volatile.Write(ref _status, (int)WorkerStatus.Dead);
        }
    }
}
