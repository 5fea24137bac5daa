using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using MotionCatalyst.Logging;

namespace TelnoRen.Utilities.Threads.CustomDispatcher
{
    /// <summary>
    /// Base of the objects that live on a thread of their own (DirectShow graphs, camera SDKs): calls
    /// handed over with Invoke/BeginInvoke run there one at a time, recurring timers fire there, and
    /// a message-only window created there on request receives the window messages that APIs post.
    /// <para/>
    /// Create and Destroy are the hooks a derived class builds and tears down its thread-bound state
    /// in: derived classes invoke Create from their constructor; Dispose runs Destroy on the thread
    /// before the thread ends. An exception that no caller waits for (a BeginInvoke call, a timer, a
    /// window message callback) goes to HandleException; returning true marks it handled and the
    /// thread goes on, false ends the thread.
    /// </summary>
    public class CustomDispatcher : ISynchronizeInvoke, IWindowMessageHandler, ITimerService, IDisposable
    {
        private readonly ConcurrentQueue<QueuedCall> _queue = new ConcurrentQueue<QueuedCall>();
        private readonly ConcurrentQueue<Exception> _windowErrors = new ConcurrentQueue<Exception>();
        private readonly AutoResetEvent _wakeUp = new AutoResetEvent(false);
        private readonly Dictionary<int, RecurringTimer> _timers = new Dictionary<int, RecurringTimer>();
        private readonly object _lock = new object();
        private readonly Thread _thread;
        private int _lastTimerCookie;
        private volatile bool _stopping;
        private volatile bool _stopped;
        // Typed by the interface, so that the dispatcher loads no WinForms type until a window is asked for.
        private IMessagePump _window;

        public CustomDispatcher(string name = null, ApartmentState apartmentState = ApartmentState.STA)
        {
            _thread = new Thread(Run)
            {
                IsBackground = true,
                Name = name ?? GetType().Name
            };
            // Apartments exist on Windows only.
            if (OperatingSystem.IsWindows())
                _thread.SetApartmentState(apartmentState);
            _thread.Start();
        }

        public bool IsDisposed { get; protected set; }

        public string Name => _thread.Name;

        #region ISynchronizeInvoke

        /// <summary>
        /// True on every thread but the dispatcher's own.
        /// </summary>
        public bool InvokeRequired => Thread.CurrentThread != _thread;

        /// <summary>
        /// Queues the call and returns at once; its exception goes to HandleException unless the
        /// caller collects it with EndInvoke. Throws ObjectDisposedException once the thread has ended.
        /// </summary>
        public IAsyncResult BeginInvoke(Delegate method, params object[] args)
        {
            return Enqueue(new QueuedCall(method, args));
        }

        private QueuedCall Enqueue(QueuedCall call)
        {
            lock (_lock)
            {
                if (_stopped)
                    throw new ObjectDisposedException(Name);
                _queue.Enqueue(call);
            }

            _wakeUp.Set();
            _window?.Wake();
            return call;
        }

        public object EndInvoke(IAsyncResult result)
        {
            if (result is not QueuedCall call)
                throw new ArgumentException("Not a call of this dispatcher", nameof(result));

            call.ErrorHandled = true;
            return call.GetResult();
        }

        /// <summary>
        /// Runs the call on the dispatcher thread and waits for it; its exception is rethrown here.
        /// On the dispatcher thread itself the call runs at once.
        /// </summary>
        public object Invoke(Delegate method, params object[] args)
        {
            if (!InvokeRequired)
            {
                var call = new QueuedCall(method, args);
                call.Execute();
                call.ErrorHandled = true;
                return call.GetResult();
            }

            // Marked before it is queued: the caller gets the exception, HandleException never does.
            var pending = new QueuedCall(method, args) { ErrorHandled = true };
            return Enqueue(pending).GetResult();
        }

        #endregion

        #region Hooks

        /// <summary>
        /// Builds the thread-bound state; derived classes invoke it on the dispatcher thread.
        /// </summary>
        protected virtual void Create()
        {
        }

        /// <summary>
        /// Tears down the thread-bound state; Dispose runs it on the dispatcher thread.
        /// </summary>
        protected virtual void Destroy()
        {
        }

        /// <summary>
        /// An exception no caller waits for. True: handled, the thread goes on; false: the thread ends.
        /// </summary>
        protected virtual bool HandleException(Exception e)
        {
            return false;
        }

        #endregion

        #region ITimerService

        /// <summary>
        /// Calls callback on the dispatcher thread every period, first one period from now. The
        /// cookie names the timer for RemoveRecurringTimer.
        /// </summary>
        public void AddRecurringTimer(ref int cookie, TimeSpan period, Action callback)
        {
            cookie = AddRecurringTimer(period, callback);
        }

        public int AddRecurringTimer(TimeSpan period, Action callback)
        {
            if (period <= TimeSpan.Zero)
                throw new ArgumentOutOfRangeException(nameof(period));
            if (callback == null)
                throw new ArgumentNullException(nameof(callback));

            int cookie;
            lock (_lock)
            {
                cookie = ++_lastTimerCookie;
                _timers[cookie] = new RecurringTimer(period, callback, Stopwatch.GetTimestamp());
            }

            _wakeUp.Set();
            _window?.Wake();
            return cookie;
        }

        /// <summary>
        /// Stops the timer and clears the cookie; an unknown or cleared cookie does nothing.
        /// </summary>
        public void RemoveRecurringTimer(ref int cookie)
        {
            RemoveRecurringTimer(cookie);
            cookie = 0;
        }

        public void RemoveRecurringTimer(int cookie)
        {
            lock (_lock)
                _timers.Remove(cookie);
        }

        #endregion

        #region IWindowMessageHandler

        /// <summary>
        /// The handle of a message-only window owned by the dispatcher thread; created on first use.
        /// </summary>
        public IntPtr WindowHandle => GetWindow().Handle;

        /// <summary>
        /// The callback runs on the dispatcher thread for every message with this number that the
        /// window receives.
        /// </summary>
        public void AddWindowMessageFilterCallback(int message, Action<Message> callback)
        {
            GetWindow().AddCallback(message, callback);
        }

        public void RemoveWindowMessageFilterCallback(int message, Action<Message> callback)
        {
            _window?.RemoveCallback(message, callback);
        }

        private IMessagePump GetWindow()
        {
            if (_window != null)
                return _window;

            // The window belongs to the thread that creates it, so it is created there.
            var window = InvokeRequired ? (IMessagePump)Invoke(new Func<IMessagePump>(MessageWindow.Create)) : MessageWindow.Create();
            // Passed on from the dispatcher loop, outside the window procedure.
            window.Error += _windowErrors.Enqueue;
            return _window ??= window;
        }

        #endregion

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs Destroy on the dispatcher thread, then ends the thread once the calls queued before
        /// have run. Waits for that unless called on the dispatcher thread. A second call does nothing.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            lock (_lock)
            {
                if (_stopping || _stopped)
                    return;
            }

            try
            {
                Invoke(new Action(Destroy));
            }
            catch (ObjectDisposedException)
            {
                // the thread has already ended
            }
            finally
            {
                _stopping = true;
                _wakeUp.Set();
                _window?.Wake();
                if (InvokeRequired)
                    _thread.Join();
                IsDisposed = true;
            }
        }

        #endregion

        private void Run()
        {
            try
            {
                while (true)
                {
                    RunDueTimers();

                    while (_queue.TryDequeue(out var call))
                    {
                        call.Execute();
                        if (call.Error != null && !call.ErrorHandled)
                        {
                            call.ErrorHandled = true;
                            OnUnhandledError(call.Error);
                        }
                    }

                    if (_stopping)
                        break;

                    var wait = TimeUntilNextTimer();
                    if (_window != null)
                        _window.PumpUntil(_wakeUp, wait);
                    else
                        _wakeUp.WaitOne(wait);

                    while (_windowErrors.TryDequeue(out var error))
                        OnUnhandledError(error);
                }
            }
            catch (DispatcherStoppedException)
            {
                // HandleException asked to end the thread
            }
            finally
            {
                lock (_lock)
                {
                    _stopped = true;
                    _timers.Clear();
                }

                // Calls queued after the end are refused.
                while (_queue.TryDequeue(out var call))
                    call.Cancel(new ObjectDisposedException(Name));

                _window?.Destroy();
            }
        }

        private void OnUnhandledError(Exception e)
        {
            bool handled;
            try
            {
                handled = HandleException(e);
            }
            catch (Exception ex)
            {
                Log.Utilities.Error(ex, "CustomDispatcher.HandleException failed.");
                handled = false;
            }

            if (!handled)
            {
                Log.Utilities.Error(e, "Unhandled error on dispatcher thread " + Name + "; the thread ends.");
                throw new DispatcherStoppedException();
            }
        }

        private void RunDueTimers()
        {
            var now = Stopwatch.GetTimestamp();
            List<KeyValuePair<int, RecurringTimer>> due = null;
            lock (_lock)
            {
                foreach (var pair in _timers)
                {
                    if (pair.Value.DueAt <= now)
                        (due ??= new List<KeyValuePair<int, RecurringTimer>>()).Add(pair);
                }
            }

            if (due == null)
                return;

            foreach (var pair in due)
            {
                // A timer removed by an earlier callback of this round does not fire.
                lock (_lock)
                {
                    if (!_timers.TryGetValue(pair.Key, out var timer) || timer != pair.Value)
                        continue;
                    timer.Schedule(now);
                }

                try
                {
                    pair.Value.Callback();
                }
                catch (Exception e)
                {
                    OnUnhandledError(e);
                }
            }
        }

        private TimeSpan TimeUntilNextTimer()
        {
            lock (_lock)
            {
                if (_timers.Count == 0)
                    return Timeout.InfiniteTimeSpan;

                var next = long.MaxValue;
                foreach (var timer in _timers.Values)
                    next = System.Math.Min(next, timer.DueAt);

                var ticks = System.Math.Max(0, next - Stopwatch.GetTimestamp());
                return TimeSpan.FromSeconds((double)ticks / Stopwatch.Frequency);
            }
        }

        private sealed class RecurringTimer
        {
            private readonly long _period;

            public RecurringTimer(TimeSpan period, Action callback, long now)
            {
                _period = System.Math.Max(1, (long)(period.TotalSeconds * Stopwatch.Frequency));
                Callback = callback;
                DueAt = now + _period;
            }

            public Action Callback { get; }

            public long DueAt { get; private set; }

            /// <summary>
            /// Next due time on the original schedule; periods missed while the thread was busy are
            /// skipped rather than fired in a burst.
            /// </summary>
            public void Schedule(long now)
            {
                DueAt += _period;
                if (DueAt <= now)
                    DueAt = now + _period;
            }
        }

        private sealed class DispatcherStoppedException : Exception
        {
        }
    }
}
