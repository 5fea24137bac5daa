/*
 * Runs a callback repeatedly on a dedicated background thread, once per interval, until it is
 * stopped or disposed. Start and Stop are guarded by one lock. The worker sleeps in 500 ms slices
 * so it notices a stop request quickly. Stop passes the thread and a timeout to
 * ThreadHelper.TryWaitThenAbortThread.
 */
using System;
using System.Reactive;
using System.Threading;
using JetBrains.Annotations;
using MelraLin.Utils.Types.Extensions;

namespace TelnoRen.Utilities.Threads
{
    /// <summary>
    /// Timer thread implementation.
    /// </summary>
    public sealed class TimerThread: IDisposable
    {
        /// <summary>
        /// This is the slice length for sleeping, and the interval is rounded up to whole slices:
        /// an interval of 1.2 s sleeps three slices, or 1.5 s.
        /// </summary>
        private readonly TimeSpan _intermittentSleepIncrement;
        private readonly TimeSpan _interval;
        [CanBeNull] private readonly string _name;
        private bool _isDisposed;
        private bool _stopping;
        private volatile bool _threadStarted;
        private Thread _timerThread;
        [CanBeNull] private readonly Action _action;
        private readonly object _syncRoot = new object();

        public TimerThread([CanBeNull] string name, TimeSpan interval, Action callback) :
            this(interval, callback)
        {
            _name = name;
        }
        /// <summary>
        /// Initialize a new instance of <see cref="TimerThread"/> class.
        /// </summary>
        public TimerThread(TimeSpan interval, Action callback)
        {
            _interval = interval;
            _intermittentSleepIncrement = 500.ms();
            _action = callback ?? throw new ArgumentNullException(nameof(callback));
        }
        /// <summary>
        /// A second call does nothing, and the disposed flag is set even if Stop throws.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                Stop();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        public void Start()
        {
            lock (_syncRoot)
            {
                if (_threadStarted)
                {
                    return;
                }

                _threadStarted = true;
                _timerThread = new Thread(Run) {IsBackground = true, Name = _name};
                _timerThread.Start();
            }
        }

        public void Stop()
        {
            lock (_syncRoot)
            {
                if (!_threadStarted)
                {
                    return;
                }

                _stopping = true;
                // Allows a full interval plus 500 ms, with 500 ms as the floor: a 2 s interval
                // gives 2.5 s, and a zero interval gives 500 ms.
                var timeout = (_interval + 500.ms()).Max(500.ms());
                ThreadHelper.TryWaitThenAbortThread(_timerThread, timeout);
                _threadStarted = false;
                _stopping = false;
            }
        }
        /// <summary>
        /// The first callback comes only after one full interval, not at Start. The flags are
        /// checked again after sleeping, so no callback runs once stopping has begun.
        /// </summary>
        private void Run()
        {
            while (_threadStarted)
            {
                SleepIntermittently(_interval);
                if (!_threadStarted || _stopping)
                {
                    return;
                }
                _action?.Invoke();
            }
        }

        private void SleepIntermittently(TimeSpan totalTime)
        {
            var sleptTime = TimeSpan.Zero;
            while (sleptTime < totalTime && _threadStarted && !_stopping)
            {
                Thread.Sleep(_intermittentSleepIncrement);
                sleptTime += _intermittentSleepIncrement;
            }
        }
    }
}
