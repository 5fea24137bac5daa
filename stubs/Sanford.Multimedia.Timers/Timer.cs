// Stand-in for Sanford.Multimedia.Timers (Win32 multimedia timer): a managed timer that raises Tick
// every Period milliseconds (or once, in OneShot mode) from a thread of its own, keeping to a
// schedule of start + n * Period so ticks do not drift.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;

namespace Sanford.Multimedia.Timers
{
    public sealed class Timer : IDisposable
    {
        private readonly object _lock = new object();
        private CancellationTokenSource _running;
        private int _period = 1;
        private int _resolution = 1;
        private bool _disposed;

        public event EventHandler Tick;

        /// <summary>Time between ticks in milliseconds; at least 1.</summary>
        public int Period
        {
            get { return _period; }
            set
            {
                if (value < 1) throw new ArgumentOutOfRangeException("Period", value, "Period must be at least 1 ms.");
                _period = value;
            }
        }

        /// <summary>Wanted accuracy in milliseconds (0 is the best the system can do).</summary>
        public int Resolution
        {
            get { return _resolution; }
            set
            {
                if (value < 0) throw new ArgumentOutOfRangeException("Resolution", value, "Resolution can not be negative.");
                _resolution = value;
            }
        }

        public TimerMode Mode { get; set; } = TimerMode.Periodic;

        /// <summary>When set, Tick is raised through it (on its thread) when it asks for that.</summary>
        public ISynchronizeInvoke SynchronizingObject { get; set; }

        public bool IsRunning
        {
            get { lock (_lock) return _running != null; }
        }

        /// <summary>Starts ticking; a timer already running is left as it is.</summary>
        public void Start()
        {
            lock (_lock)
            {
                if (_disposed) throw new ObjectDisposedException("Timer");
                if (_running != null) return;
                var running = new CancellationTokenSource();
                _running = running;
                var thread = new Thread(() => Run(running.Token, Period, Mode))
                {
                    IsBackground = true,
                    Name = "Multimedia timer",
                    Priority = ThreadPriority.Highest
                };
                thread.Start();
            }
        }

        /// <summary>
        /// Stops ticking. It does not wait for a tick being raised, so it may be called from a Tick
        /// handler.
        /// </summary>
        public void Stop()
        {
            lock (_lock)
            {
                if (_running == null) return;
                _running.Cancel();
                _running = null;
            }
        }

        private void Run(CancellationToken token, int period, TimerMode mode)
        {
            var clock = Stopwatch.StartNew();
            long tick = 0;
            while (!token.IsCancellationRequested)
            {
                tick++;
                var due = tick * period;
                while (true)
                {
                    var remaining = due - clock.Elapsed.TotalMilliseconds;
                    if (remaining <= 0) break;
                    if (remaining > 2) Thread.Sleep((int)remaining - 1);
                    else Thread.Yield();
                    if (token.IsCancellationRequested) return;
                }
                RaiseTick();
                if (mode == TimerMode.OneShot)
                {
                    lock (_lock)
                    {
                        if (!token.IsCancellationRequested) _running = null;
                    }
                    return;
                }
                // A tick that took longer than a period is not made up for with a burst of ticks.
                var now = (long)clock.Elapsed.TotalMilliseconds;
                if (now - tick * period > period) tick = now / period;
            }
        }

        private void RaiseTick()
        {
            var handler = Tick;
            if (handler == null) return;
            var sync = SynchronizingObject;
            if (sync != null && sync.InvokeRequired)
                sync.BeginInvoke(handler, new object[] { this, EventArgs.Empty });
            else
                handler(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            Stop();
            lock (_lock) _disposed = true;
        }
    }
}
