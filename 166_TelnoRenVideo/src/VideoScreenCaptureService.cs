/*
 * Hosts a DirectShow screen-capture graph on a custom dispatcher: construction runs Create through
 * the dispatcher to build the graph and a half-second recurring timer, and each tick reports the
 * graph's Duration through DurationChanged. FireError queues error notifications to Error
 * subscribers with BeginInvoke, while HandleException calls them directly. Wrapped lazily builds
 * one wrapper over the graph. Destroy removes the timer before disposing the graph.
 */
using System;
using System.Threading;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Extensions;
using TelnoRen.Utilities.Threads.CustomDispatcher;
using TelnoRen.Utilities.Threads.ThreadSafeWrapper;
using TelnoRen.Video.Common;
using TelnoRen.Video.DirectShow.Graph;
using TelnoRen.Video.DirectShow.Graph.ScreenCapture;
using TelnoRen.Video.Interfaces;
using MelraLin.Utils.Types.Extensions;

namespace TelnoRen.Video
{
    public class VideoScreenCaptureService : CustomDispatcher, IVideoHost
    {
        public event Action<TimeSpan> DurationChanged;
        private DSGraphScreenCapture _screenCaptureService;
        private IGraphScreenCapture _wrapped;

        private int _timerCookie;

        /// <summary>
        /// Add and remove use a compare-exchange loop: each builds a new delegate from a snapshot
        /// of _error and retries if another thread changed the field meanwhile, so concurrent
        /// subscriptions are not lost.
        /// </summary>
        public event Action<object, IVideoError> Error { add
        {
            Action<object, IVideoError> current = _error;
            Action<object, IVideoError> old;
            do
            {
                old = current;
                Action<object, IVideoError> newValue = (Action<object, IVideoError>)Delegate.Combine(old, value);
                current = Interlocked.CompareExchange<Action<object, IVideoError>>(ref _error, newValue, old);
            }
            while (current != old);
        } remove
        {
            Action<object, IVideoError> current = _error;
            Action<object, IVideoError> old;
            do
            {
                old = current;
                Action<object, IVideoError> newValue = (Action<object, IVideoError>)Delegate.Remove(old, value);
                current = Interlocked.CompareExchange<Action<object, IVideoError>>(ref _error, newValue, old);
            }
            while (current != old);
        } }

        private Action<object, IVideoError> _error;

        public void FireError(IVideoError videoError)
        {
            BeginInvoke(_error, this, videoError);
        }

        public VideoScreenCaptureService()
        {
            // The empty starting delegate keeps _error non-null while only outside handlers are
            // added and removed.
            _error = delegate {};
            Invoke(Create);
        }

        protected override bool HandleException(Exception e)
        {
            Log.Video.Error("VideoScreenCaptureService.HandleException(): ");
            if (_error != null)
            {
                _error(this, new VideoError(e));   
            }
            return false;
        }
        protected override void Create()
        {
            _screenCaptureService = new DSGraphScreenCapture(this, this);
            // The returned cookie is stored so Destroy can remove this timer; 500.ms() gives a
            // half-second interval.
            _timerCookie = AddRecurringTimer(500.ms(), HandleTimer);
        }

        private void HandleTimer()
        {
            // Copying the event to a local means a handler unsubscribing between the null check
            // and the call cannot cause a null invocation.
            Action<TimeSpan> durationChanged = DurationChanged;
            if (durationChanged != null)
            {
                durationChanged(_screenCaptureService.Duration);
            }
        }

        protected override void Destroy()
        {
            RemoveRecurringTimer(ref _timerCookie);
            ((DSGraph)_screenCaptureService).Dispose();
        }

        #region Wrapping

        public IGraphScreenCapture Wrapped
        {
            get
            {
                // The first access creates the wrapper and stores it, and later accesses return
                // that same instance.
                return _wrapped ?? (_wrapped = Wrapper.Create<IGraphScreenCapture>(_screenCaptureService, this));
            }
        }
        #endregion Wrapping
    }
}
