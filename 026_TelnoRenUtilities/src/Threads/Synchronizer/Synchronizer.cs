using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Threading;

namespace TelnoRen.Utilities.Threads.Synchronizer
{
    /// <summary>
    /// Runs delegates one at a time, in the order given, on a thread of its own, so that an object
    /// bound to one thread (a device handle, a COM object) is only ever touched from that thread.
    /// Invoke waits for the result and rethrows the delegate's exception; BeginInvoke only queues.
    /// A call made on the synchronizer's own thread runs at once.
    /// </summary>
    public sealed class Synchronizer : ISynchronizeInvoke, IDisposable
    {
        private readonly BlockingCollection<QueuedCall> _queue = new BlockingCollection<QueuedCall>();
        private readonly Thread _thread;
        private volatile bool _hard;

        public Synchronizer()
            : this(nameof(Synchronizer))
        {
        }

        public Synchronizer(string name)
        {
            _thread = new Thread(Run)
            {
                IsBackground = true,
                Name = name
            };
            _thread.Start();
        }

        public string Name => _thread.Name;

        /// <summary>
        /// True on every thread but the synchronizer's own.
        /// </summary>
        public bool InvokeRequired => Thread.CurrentThread != _thread;

        /// <summary>
        /// Queues the call and returns at once. Throws ObjectDisposedException once disposed.
        /// </summary>
        public IAsyncResult BeginInvoke(Delegate method, params object[] args)
        {
            if (method == null)
                throw new ArgumentNullException(nameof(method));

            var item = new QueuedCall(method, args);
            try
            {
                _queue.Add(item);
            }
            catch (InvalidOperationException)
            {
                throw new ObjectDisposedException(Name);
            }

            return item;
        }

        /// <summary>
        /// Waits for a call queued with BeginInvoke; returns its result or rethrows its exception.
        /// </summary>
        public object EndInvoke(IAsyncResult result)
        {
            if (result is not QueuedCall item)
                throw new ArgumentException("Not a call of this synchronizer", nameof(result));

            return item.GetResult();
        }

        /// <summary>
        /// Runs the call on the synchronizer's thread and waits for it.
        /// </summary>
        public object Invoke(Delegate method, params object[] args)
        {
            if (!InvokeRequired)
            {
                var item = new QueuedCall(method, args);
                item.Execute();
                return item.GetResult();
            }

            return EndInvoke(BeginInvoke(method, args));
        }

        /// <summary>
        /// Takes no more calls; those already queued still run, then the thread ends. Waits for that
        /// unless called on the synchronizer's own thread.
        /// </summary>
        public void Dispose()
        {
            _queue.CompleteAdding();
            if (InvokeRequired)
                _thread.Join();
        }

        /// <summary>
        /// Takes no more calls and drops the queued ones (their callers get ObjectDisposedException);
        /// a call already running finishes. Does not wait for the thread.
        /// </summary>
        public void DisposeHard()
        {
            _hard = true;
            _queue.CompleteAdding();
        }

        private void Run()
        {
            foreach (var item in _queue.GetConsumingEnumerable())
            {
                if (_hard)
                    item.Cancel(new ObjectDisposedException(Name));
                else
                    item.Execute();
            }
        }
    }
}
