using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using MotionCatalyst.Logging;
using TelnoRen.Utilities;

namespace MelraLin.Video.Spinnaker
{
    /// <summary>
    /// Ownes a worker thread. Subclasses provide acquisition lifecycle.
    /// </summary>
    public abstract class CameraAcquisitionThread : IDisposable
    {
        internal const int DefaultDisposeJoinTimeoutMs = 1000;
        internal const int DefaultLateExitGraceMs = 5000;
        /// <summary>
        /// Written only by Dispose, after a successful join or when the thread never started.
        /// </summary>
        volatile bool _workerExited;
        internal int DisposeJoinTimeoutMs { get; init; } = DefaultDisposeJoinTimeoutMs;
        internal int LateExitGraceMs { get; init; } = DefaultLateExitGraceMs;
        internal TimeProvider TimeProvider { get; init; } = TimeProvider.System;
        internal const int DefaultStartTimeoutExitBudgetMs = 30_000;
        internal int StartTimeoutExitBudgetMs { get; init; } = DefaultStartTimeoutExitBudgetMs;
        volatile bool _startTimedOut;
        int _userQuestionsOpen;
        long _userQuestionsOpened;
        readonly object _lifecycleGate = new();
        readonly BlockingValue<Exception?> _startResult = new();
        readonly Thread _thread;
        readonly string _threadName;
        volatile bool _stopRequested;
        bool _threadWasStarted;
        bool _disposeRequested;
        bool _isDisposed;
        /// <summary>
        /// A GetTimestamp value taken when disposal is requested; zero means no disposal has been
        /// requested yet.
        /// </summary>
        long _disposeRequestedTimestamp;

        public abstract bool SdkTeardownConfirmed { get; }

        protected abstract void StartAcquisition();
        protected abstract bool AcquireFrame();
        protected abstract void StopAcquisition();

        /// <summary>
        /// True once the worker thread is known to have exited, or was never started.
        /// </summary>
        public bool WorkerExited => _workerExited;

        /// <summary>
        /// True when the caller is this thread's own worker. Such a thread must
        /// never run teardown that waits on the worker's exit.
        /// </summary>
        public bool IsOnWorkerThread => Thread.CurrentThread == _thread;

        /// <summary>
        /// Confirms without waiting that the worker has exited. Returns false
        /// while it is still running.
        /// </summary>
        public bool TryConfirmWorkerExited() => TryConfirmWorkerExited(0);

        /// <summary>
        /// Confirms that the worker has exited, waiting at most for the part of the
        /// late-exit grace that is left since disposal was requested.
        /// </summary>
        internal bool TryConfirmLateWorkerExited() => TryConfirmWorkerExited(RemainingLateExitGraceMs());

        /// <summary>
        /// The part of the grace left at this moment. Counted from the disposal
        /// request rather than from Dispose returning, so a slow join inside Dispose
        /// shortens the grace handed to the caller instead of silently extending it.
        /// </summary>
        internal int RemainingLateExitGraceMs()
        {
            long requestedAt = Interlocked.Read(ref _disposeRequestedTimestamp);
            if (requestedAt == 0)
            {
                return 0;
            }
            double remainingMs = LateExitGraceMs - TimeProvider.GetElapsedTime(requestedAt).TotalMilliseconds;
            // Rounded up so a fraction of a millisecond left still gives a real wait instead of 0.
            return remainingMs > 0 ? (int)Math.Ceiling(remainingMs) : 0;
        }

        bool TryConfirmWorkerExited(int timeoutMs)
        {
            if (_workerExited)
            {
                return true;
            }
            lock (_lifecycleGate)
            {
                // A thread never started owns no SDK call, so its resources cannot
                // be torn down while one is still running against them.
                if (!_threadWasStarted)
                {
                    return true;
                }
            }
            // The worker cannot confirm its own exit; joining itself would wait out the timeout
            // and fail.
            return !IsOnWorkerThread && _thread.Join(timeoutMs);
        }

        protected CameraAcquisitionThread(
            string threadName,
            ThreadPriority threadPriority = ThreadPriority.AboveNormal)
        {
            _threadName = threadName;

            // A background thread, so a worker stuck in the SDK does not keep the process alive.
            _thread = new Thread(ThreadProc)
            {
                Name = threadName,
                IsBackground = true,
                Priority = threadPriority
            };
        }

        /// <summary>
        /// Called by the derived class from StartAcquisition once all SDK work
        /// that must complete before Start unblocks is done.
        /// </summary>
        protected void SignalThreadStartupSuccess()
        {
            // Only the first signal counts; the worker also signals after StartAcquisition
            // returns, and this check keeps the second from setting it again.
            if (!_startResult.HasValue)
            {
                _startResult.SetValue(null);
            }
        }

        public void Start(int timeoutMs = 1000)
        {
            var startBudget = TimeSpan.FromMilliseconds(timeoutMs);
            var timeoutCts = new CancellationTokenSource(startBudget, TimeProvider);
            try
            {
                long questionsSeen;
                lock (_lifecycleGate)
                {
                    ObjectDisposedException.ThrowIf(_disposeRequested, this);
                    // Taken under the same lock that starts the thread, so a question opened by
                    // the worker cannot be counted before this baseline is taken.
                    questionsSeen = _userQuestionsOpened;
                    _thread.Start();
                    // Set only after Start succeeds, so a failed Start leaves the thread counted
                    // as never started.
                    _threadWasStarted = true;
                }

                Exception? error;
                while (true)
                {
                    try
                    {
                        error = _startResult.GetValue(timeoutCts.Token);
                        break;
                    }
                    catch (OperationCanceledException)
                    {
                        // A budget expiry is fatal only when no operator question was opened
                        // during that window; otherwise a fresh window of the same length begins.
                        if (!TryRestartStartBudget(ref questionsSeen))
                        {
                            throw new TimeoutException(
                                "Timeout while waiting for acquisition thread " +
                                _threadName + " to start");
                        }
                        timeoutCts.Dispose();
                        timeoutCts = new CancellationTokenSource(startBudget, TimeProvider);
                    }
                }
                if (error != null)
                {
                    // Rethrows the worker's startup exception with its original stack trace.
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
                }
            }
            finally
            {
                timeoutCts.Dispose();
            }
        }

        /// <summary>
        /// Opens a window in which the worker is waiting on a person rather than on an
        /// SDK call. While any window is open Start does not time out: a question
        /// asked of the operator stays open until they answer it.
        ///
        /// Dispose the returned scope as soon as the answer is in hand, before doing work
        /// that needs the camera open. Returns null once a stop was requested or the
        /// startup budget has been abandoned.
        /// </summary>
        protected IDisposable? BeginAwaitingUser()
        {
            lock (_lifecycleGate)
            {
                if (_stopRequested || _startTimedOut)
                {
                    return null;
                }
                // Open counts questions still waiting; opened only grows and lets the start loop
                // see whether any question happened within a window.
                _userQuestionsOpen++;
                _userQuestionsOpened++;
            }
            return new AwaitingUserScope(this);
        }

        sealed class AwaitingUserScope(CameraAcquisitionThread owner) : IDisposable
        {
            CameraAcquisitionThread _owner = owner;

            int _disposed;

            public void Dispose()
            {
                // Guards against double disposal, which would decrement the open count twice.
                if (Interlocked.Exchange(ref _disposed, 1) == 0)
                {
                    _owner.EndAwaitingUser();
                }
            }
        }

        /// <summary>
        /// Decides what happens when a start-budget window expires. Returns true to
        /// keep waiting and false to abandon.
        ///
        /// While a question is open it waits for the answer. If no question was
        /// opened since the last look, the startup is treated as hung and abandoned;
        /// otherwise another window is given.
        /// </summary>
        private bool TryRestartStartBudget(ref long questionsSeen)
        {
            lock (_lifecycleGate)
            {
                // An open question is waiting on a person, so the startup clock
                // has nothing to say about it. Hold the window open until they answer.
                while (_userQuestionsOpen > 0 && !_stopRequested)
                {
                    // Wait releases the lock while parked, so EndAwaitingUser, Stop and Dispose
                    // can take it and pulse.
                    Monitor.Wait(_lifecycleGate);
                }

                if (_userQuestionsOpened == questionsSeen || _stopRequested)
                {
                    // Abandoning also asks the worker to stop, and marks the start as timed out so
                    // that disposal waits longer for it to exit.
                    _stopRequested = true;
                    _startTimedOut = true;
                    return false;
                }
                questionsSeen = _userQuestionsOpened;
                return true;
            }
        }

        void EndAwaitingUser()
        {
            lock (_lifecycleGate)
            {
                _userQuestionsOpen--;
                // Release a window parked on an open question the moment its answer is in.
                Monitor.PulseAll(_lifecycleGate);
            }
        }

        void WaitForTimedOutStart()
        {
            if (!_startTimedOut)
            {
                return;
            }

            // Timed with the system clock rather than the injectable TimeProvider, so the logged
            // duration is real elapsed time.
            long waitStarted = TimeProvider.System.GetTimestamp();
            // The worker of a timed-out start may still be inside the SDK; it gets this longer
            // budget before the normal dispose join.
            if (!_thread.Join(StartTimeoutExitBudgetMs))
            {
                Log.Video.Warn(
                    $"Acquisition thread {_threadName} had not exited " +
                    $"{StartTimeoutExitBudgetMs}ms after disposal " +
                    "began waiting for its timed-out start");
                return;
            }

            Log.Video.Warn(
                $"Acquisition thread {_threadName} exited " +
                $"{TimeProvider.System.GetElapsedTime(waitStarted).TotalMilliseconds:F0}ms after disposal " +
                "began waiting for its timed-out start");
        }

        /// <summary>
        /// Asks the worker to stop between frames. Safe to call from any thread,
        /// including from the worker itself, where it does not wait. Returns true once
        /// the worker is known to have exited.
        /// </summary>
        public bool Stop(int timeoutMs = 500)
        {
            bool shouldJoin;
            lock (_lifecycleGate)
            {
                if (_isDisposed && _workerExited)
                {
                    return true;
                }
                _stopRequested = true;
                shouldJoin = _threadWasStarted;
                // Wakes a Start parked on an open question so it gives up instead of waiting for
                // the answer.
                Monitor.PulseAll(_lifecycleGate);
            }
            if (!shouldJoin)
            {
                return true;
            }
            // From the worker itself this returns false without waiting, since the thread cannot
            // join itself.
            return Thread.CurrentThread != _thread && _thread.Join(timeoutMs);
        }

        void ThreadProc()
        {
            try
            {
                try
                {
                    StartAcquisition();
                }
                catch (Exception ex)
                {
                    // A failed start unblocks Start with the exception; the finally block still
                    // runs StopAcquisition.
                    if (!_startResult.HasValue)
                    {
                        _startResult.SetValue(ex);
                    }
                    else
                    {
                        Log.Video.Warn(
                            $"Acquisition thread {_threadName} failed after signalling startup success: {ex}");
                    }
                    return;
                }

                // SignalThreadStartupSuccess may already have been called from
                // within StartAcquisition. In that case _startResult is already
                // signaled, and skipping this branch prevents a second SetValue.
                if (!_startResult.HasValue)
                {
                    _startResult.SetValue(null);
                }

                // The stop flag is checked only between frames, so a frame already being acquired
                // completes first.
                while (!_stopRequested && AcquireFrame())
                {
                }
            }
            finally
            {
                try
                {
                    // Runs on every exit path, including a failed start; its exceptions are
                    // swallowed so ReportLateExit still runs.
                    StopAcquisition();
                }
                catch (Exception)
                {
                }
                ReportLateExit();
            }
        }

        /// <summary>
        /// Warns when the worker leaves the SDK later than
        /// <see cref="DisposeJoinTimeoutMs"/> after disposal was requested.
        /// </summary>
        void ReportLateExit()
        {
            long requestedAt = Interlocked.Read(ref _disposeRequestedTimestamp);
            if (requestedAt == 0)
            {
                return;
            }
            TimeSpan lateness = TimeProvider.GetElapsedTime(requestedAt);
            // Only exits later than the dispose join timeout are reported, since those are the
            // ones Dispose gave up waiting for.
            if (lateness.TotalMilliseconds <= DisposeJoinTimeoutMs)
            {
                return;
            }

            Log.Video.Warn(
                $"Acquisition thread {_threadName} left the SDK {lateness.TotalMilliseconds:F0}ms after disposal " +
                $"asked it to stop, past its {DisposeJoinTimeoutMs}ms deadline");
        }

        public void Dispose()
        {
            bool join;
            lock (_lifecycleGate)
            {
                if (_isDisposed)
                {
                    return;
                }

                _disposeRequested = true;
                _stopRequested = true;
                join = _threadWasStarted;
                // The timestamp is written atomically because the worker and the grace calculation
                // read it without the lock.
                Interlocked.Exchange(ref _disposeRequestedTimestamp, TimeProvider.GetTimestamp());
                // A startup blocked on user input must not keep the attempt alive
                // until someone finishes answering it.
                Monitor.PulseAll(_lifecycleGate);
            }

            if (!join)
            {
                // The thread never entered the SDK, so there is nothing left
                // running against the device resources.
                _workerExited = true;
            }
            else
            {
                // Flags are already set before this throw, so the worker still stops at its next
                // check.
                if (IsOnWorkerThread)
                {
                    // Waiting here would join the thread to itself.
                    throw new InvalidOperationException(
                        "The acquisition worker cannot dispose itself");
                }
                WaitForTimedOutStart();
                // If the join times out, WorkerExited stays false, which the warning below says
                // requires keeping the worker's resources.
                _workerExited = _thread.Join(DisposeJoinTimeoutMs);
                if (!_workerExited)
                {
                    Log.Video.Warn(
                        $"Acquisition thread {_threadName} did not exit within {DisposeJoinTimeoutMs}ms; " +
                        "its resources must be retained rather than released");
                }
            }

            lock (_lifecycleGate)
            {
                // Set last and under the lock, so Stop keeps joining until disposal has finished
                // waiting.
                _isDisposed = true;
            }
        }

    }
}
