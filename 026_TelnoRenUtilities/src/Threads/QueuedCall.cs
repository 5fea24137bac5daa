using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using MotionCatalyst.Logging;

namespace TelnoRen.Utilities.Threads
{
    /// <summary>
    /// One delegate call handed to a thread of its own (Synchronizer, CustomDispatcher): it runs
    /// there once, and the caller waits for its result or its exception through GetResult.
    /// </summary>
    internal sealed class QueuedCall : IAsyncResult
    {
        private readonly Delegate _method;
        private readonly object[] _args;
        private readonly ManualResetEvent _done = new ManualResetEvent(false);
        private object _result;
        private ExceptionDispatchInfo _error;
        private volatile bool _isCompleted;
        private bool _errorSeen;

        public QueuedCall(Delegate method, object[] args)
        {
            _method = method ?? throw new ArgumentNullException(nameof(method));
            _args = args;
        }

        public object AsyncState => null;

        public WaitHandle AsyncWaitHandle => _done;

        public bool CompletedSynchronously => false;

        public bool IsCompleted => _isCompleted;

        /// <summary>
        /// The exception the call threw, or null.
        /// </summary>
        public Exception Error => _error?.SourceException;

        /// <summary>
        /// Set when the thread has passed the exception on (to HandleException), so it is not
        /// reported again as unobserved.
        /// </summary>
        public bool ErrorHandled { get; set; }

        public void Execute()
        {
            try
            {
                _result = _method.DynamicInvoke(_args);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                _error = ExceptionDispatchInfo.Capture(ex.InnerException);
            }
            catch (Exception ex)
            {
                _error = ExceptionDispatchInfo.Capture(ex);
            }

            Complete();
        }

        /// <summary>
        /// Ends a call that will not run; its caller gets the reason.
        /// </summary>
        public void Cancel(Exception reason)
        {
            _error = ExceptionDispatchInfo.Capture(reason);
            ErrorHandled = true;
            Complete();
        }

        private void Complete()
        {
            _isCompleted = true;
            _done.Set();
        }

        /// <summary>
        /// Waits for the call; returns its result or rethrows its exception.
        /// </summary>
        public object GetResult()
        {
            _done.WaitOne();
            if (_error != null)
            {
                _errorSeen = true;
                _error.Throw();
            }

            return _result;
        }

        // A call queued with BeginInvoke whose caller never asks for the result would lose its
        // exception; it is logged when the call is collected.
        ~QueuedCall()
        {
            if (_error == null || _errorSeen || ErrorHandled)
                return;

            try
            {
                Log.Utilities.Error(_error.SourceException, "Unobserved error in a queued call.");
            }
            catch
            {
                // A finalizer must not throw (logging may not be set up).
            }
        }
    }
}
