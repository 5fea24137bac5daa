/*
 * Adapts one VideoCaptureService to the video-model interface used by the rest of the program. The
 * service is created at construction and again on demand. Buffering, capture and source-setup
 * calls are forwarded to its Wrapped object, while state such as IsBuffering and IsCapturing is
 * read through its Direct object. Every event the service raises lands in a private handler here.
 * The handler re-posts itself onto the WPF application dispatcher when called from another thread,
 * then raises this class's matching event or shows a dialog, so subscribers always run on the UI
 * thread. Calls that touch the service take the lock on SyncRoot, including
 * RecreateVideoCaptureControl, which swaps the service instance and moves all handler
 * subscriptions to the new one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using TelnoRen.Collect.Interfaces;
using TelnoRen.Common;
using TelnoRen.Common.Exceptions;
using TelnoRen.Common.Interfaces;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Present.MyDialogs;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;
using TelnoRen.Video;
using TelnoRen.Video.Common;
using TelnoRen.Video.Interfaces;

namespace TelnoRen.Collect.Video
{
    public class VideoCapture : IVideoModel
    {
        /// <summary>
        /// The single service instance this class drives. It is replaced only in
        /// RecreateVideoCaptureControl and released in Dispose. Members that use it test it for
        /// null before most calls.
        /// </summary>
        private VideoCaptureService _captureService;

        #region Implementation of IDataAgnosticDeviceModel
        public event EventHandler EnabledChanged;
        public event EventHandler ConnectedChanged;

        public void OnApplicationStartup()
        {
        }

        public void OnApplicationExiting()
        {
        }

        public void UpdateConnectivity()
        {
            throw new NotSupportedException();
        }

        public bool IsConnected
        {
            // Reports connected unconditionally. Loss and return of a camera are reported instead
            // through the DeviceLost and DeviceFoundAgain handlers, which show dialogs, and
            // through the Error event.
            get { return true; }
        }

        public bool IsEnabled
        {
            // No local state is kept: reads and writes go straight to the shared settings
            // singleton, so any other code changing SettingsModel.Instance.Video is seen here at
            // once.
            get { return SettingsModel.Instance.Video.IsEnabled; }
            set { SettingsModel.Instance.Video.IsEnabled = value; }
        }

        public string DeviceTypeName
        {
            // Derived from DeviceType, which is always VIDEO, through the GetStringValue
            // extension.
            get { return DeviceType.GetStringValue(); }
        }

        public DeviceType DeviceType
        {
            get { return DeviceType.VIDEO; }
        }

        public bool PollConnectivity
        {
            get { return true; }
            set { Log.Collect.Debug("Tried to set PollConnectivity on VideoCapture. Not implemented."); }
        }
        #endregion

        public VideoCapture()
        {
            // Building the service here means Ready is already true once construction finishes and
            // handlers are attached before any buffering starts.
            RecreateVideoCaptureControl();
        }

        #region Locking

        /// <summary>
        /// One lock object guards every call into the service and the service swap in
        /// RecreateVideoCaptureControl. Monitor locks are re-entrant, so StartBuffering can hold it
        /// while RecreateVideoCaptureControl takes it again.
        /// </summary>
        private object _syncRoot = new object();

        public object SyncRoot
        {
            get { return _syncRoot; }
            private set { _syncRoot = value; }
        }

        #endregion

        public IDataAgnosticDevice Device
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Set true or false on the UI thread from HandleReadyToCaptureChanged, and forced to false
        /// by StopBuffering.
        /// </summary>
        public bool IsReadyToCapture { get; private set; }

        #region Events

        /// <summary>
        /// Each event is backed by a delegate that starts as a no-op lambda, so the handlers below
        /// can invoke it without a null test even when nobody subscribed. Removing a subscriber
        /// with the matching remove leaves that no-op in place.
        /// </summary>
        private Action<bool> _bufferingChanged = i => { };

        public event Action<bool> BufferingChanged
        {
            add { _bufferingChanged += value; }
            remove { _bufferingChanged -= value; }
        }

        private Action<bool> _readyToCaptureChanged = i => { };

        public event Action<bool> ReadyToCaptureChanged
        {
            add { _readyToCaptureChanged += value; }
            remove { _readyToCaptureChanged -= value; }
        }

        private Action<VideoSource> _cameraConnected = i => { };

        public event Action<VideoSource> CameraConnected
        {
            add { _cameraConnected += value; }
            remove { _cameraConnected -= value; }
        }

        private Action<double> _captureProgressChanged = i => { };

        public event Action<double> CaptureProgressChanged
        {
            add { _captureProgressChanged += value; }
            remove { _captureProgressChanged -= value; }
        }

        private Action _captureStarting = () => { };

        public event Action CaptureStarting
        {
            add { _captureStarting += value; }
            remove { _captureStarting -= value; }
        }

        private Action<IDictionary<VideoSource, string>> _captureSaved = i => { };

        public event Action<IDictionary<VideoSource, string>> CaptureSaved
        {
            add { _captureSaved += value; }
            remove { _captureSaved -= value; }
        }

        private Action<IList<VideoSource>> _captureComplete = i => { };

        public event Action<IList<VideoSource>> CaptureComplete
        {
            add { _captureComplete += value; }
            remove { _captureComplete -= value; }
        }

        private Action _captureAborted = () => { };

        public event Action CaptureAborted
        {
            add { _captureAborted += value; }
            remove { _captureAborted -= value; }
        }

        private Action<IVideoError> _error = i => { };

        public event Action<IVideoError> Error
        {
            add { _error += value; }
            remove { _error -= value; }
        }

        #endregion

        #region Implementation of IDisposable

        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "dispose is called in the Dispose method")]
        public void Dispose()
        {
            DisposeUtils.Dispose(ref _captureService);
        }

        #endregion

        #region IVideoModel Members

        public void StartBuffering()
        {
            // With no service yet, one is built, with handlers attached, before starting. The
            // second test below then sees the new instance.
            if (_captureService == null)
            {
                lock (SyncRoot)
                {
                    RecreateVideoCaptureControl();
                }
            }

            if (_captureService != null)
            {
                lock (SyncRoot)
                {
                    // Nothing is returned about success. Buffering state changes come back later
                    // through HandleBufferingChanged, and failures come back through
                    // HandleVideoError.
                    _captureService.Wrapped.StartAll();
                }
            }
        }

        public void StopBuffering()
        {
            if (_captureService != null)
            {
                lock (SyncRoot)
                {
                    // Cleared directly rather than waiting for the service's
                    // ReadyToCaptureChanged, so a caller sees false as soon as this returns. These
                    // assignments do not raise ReadyToCaptureChanged for subscribers.
                    IsReadyToCapture = false;
                    _captureService.Wrapped.StopAll();
                }

                IsReadyToCapture = false;
            }
        }

        public void CaptureFromBuffer(TimeInterval captureInterval)
        {
            lock (SyncRoot)
            {
                // Precondition: the service must be buffering. Otherwise the call throws
                // TelnoRenException instead of doing nothing.
                if (!IsBuffering) throw new TelnoRenException(
                    "No buffer exists. Must call StartRunning() before attempting to call CaptureFromBuffer().");

                // A request made while a capture is already running is silently ignored, so only
                // one capture is in progress at a time.
                if (_captureService != null && !Capturing)
                {
                    try
                    {
                        // Only the interval's start and end are handed over. The saved file paths
                        // and completion arrive asynchronously through CaptureSaved and
                        // CaptureComplete, not as a return value.
                        _captureService.Wrapped.StartCapture(captureInterval.Start, captureInterval.End);
                    }
                    catch (System.IO.FileLoadException e)
                    {
                        // A file that cannot be written is only logged at debug level. The caller
                        // sees a normal return with no exception.
                        string message = "Could not save file.\n";
                        message += "Make sure it isn't open in any other applications such as Windows Mediaplayer.\n\n";
                        message += "Error. " + e;

                        Log.Collect.Debug(message);
                        return;
                    }
                    catch (Exception e)
                    {
                        // Any other failure is also logged and swallowed, so the caller gets no
                        // exception from this method.
                        Log.Collect.Debug("Error storing video to file. " + e);
                    }
                }
            }
        }

        public void AddVideoSource(VideoSource device)
        {
            lock (SyncRoot)
            {
                // A null device is ignored. The service itself is assumed to exist, as it does
                // after construction.
                if (device != null)
                {
                    _captureService.Wrapped.AddVideoSource(device);
                }
            }
        }
        public void SetPrioritizedVideoSource(VideoSource videoSourcePrioritized)
        {
            lock (SyncRoot)
            {
                // A null source is ignored, leaving whatever priority the service already has.
                if (videoSourcePrioritized != null)
                {
                    _captureService.Wrapped.SetPrioritizedVideoSource(videoSourcePrioritized);
                }
            }
        }

        public void SetVideoWindowBuffering(VideoSource videoSource, IVideoEndpoint videoElement)
        {
            lock (SyncRoot)
            {
                // Only a null element is rejected here; videoSource is passed on as given, even
                // when null.
                if (_captureService != null && videoElement != null)
                {
                    _captureService.Wrapped.SetVideoBufferingElement(videoSource, videoElement);
                }
            }
        }

        public void SetVideoWindowEncoding(VideoSource videoSource, IVideoEndpoint videoElement)
        {
            lock (SyncRoot)
            {
                if (_captureService != null && videoElement != null)
                {
                    // Same guards as SetVideoWindowBuffering, but binds the element used while
                    // encoding a capture instead of the live buffer.
                    _captureService.Wrapped.SetVideoEncodingElement(videoSource, videoElement);
                }
            }
        }

        public void RemoveAllVideoSources()
        {
            lock (SyncRoot)
            {
                // Unlike the setters above, this does not test the service for null before calling
                // it.
                _captureService.Wrapped.RemoveAllVideoSources();
            }
        }

        public void AbortCapture()
        {
            lock (SyncRoot)
            {
                // The outcome of the abort is reported back through the service's CaptureAborted
                // event, which reaches HandleCaptureAborted.
                _captureService.Wrapped.AbortCapture();
            }
        }

        public bool IsBuffering
        {
            get
            {
                // False when no service exists. Otherwise the service's own state is read without
                // taking SyncRoot.
                if (_captureService == null)
                    return false;

                return _captureService.Direct.IsBuffering;
            }
        }

        public bool Capturing
        {
            get { return _captureService != null && _captureService.Direct.IsCapturing; }
        }

        public bool Ready
        {
            // True whenever a service instance exists, whether or not it is buffering or
            // capturing.
            get { return _captureService != null; }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Like the other handlers this hops to the dispatcher before showing its dialog.
        /// </summary>
        private void HandleDeviceFoundAgain(VideoSource obj)
        {
            // CheckAccess is false on any thread other than the dispatcher's. BeginInvoke then
            // queues this same method with the same argument and returns at once, so the body
            // below runs only on the UI thread, after the raising thread has moved on.
            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(
                    new Action<VideoSource>(HandleDeviceFoundAgain), obj);
                return;
            }

            string message;
            // A null source still produces a dialog, with a generic message in place of the
            // camera's name and angle.
            if (obj != null)
            {
                message = string.Format("The connection to the camera {0}({1}) was found again.",
                                        obj.Name, obj.CameraAngle);
            }
            else
            {
                message = "One or more cameras was found again.";
            }

            MessageDialog.ShowInfoDialog("Camera connection found again", message);
        }

        private void HandleDeviceLost(VideoSource obj)
        {
            // Same dispatcher hop as HandleDeviceFoundAgain.
            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(
                    new Action<VideoSource>(HandleDeviceLost), obj);
                return;
            }

            string message;
            if (obj != null)
            {
                message = string.Format("The connection to the camera {0}({1}) was lost, please plug it back in.",
                                        obj.Name, obj.CameraAngle);
            }
            else
            {
                message = "Camera was lost, please plug it back in";
            }

            // Subscribers are sent a SourceUnaivalable error directly rather than through
            // HandleVideoError, so no error dialog is shown for it here. Only the info dialog
            // below is shown.
            if (_error != null)
            {
                _error(new VideoError(VideoErrorEnum.SourceUnaivalable));
            }

            MessageDialog.ShowInfoDialog("Camera connection was lost", message);
        }

        private void HandleBufferReleaseProgressChanged(VideoSource arg1, double arg2)
        {
            // Same dispatcher hop as the other handlers.
            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(
                    new Action<VideoSource, double>(HandleBufferReleaseProgressChanged), arg1, arg2);
                return;
            }
            // The source argument is dropped, so subscribers of CaptureProgressChanged get one
            // value with no indication of which camera it came from.
            _captureProgressChanged(arg2);
        }

        private void HandleReadyToCaptureChanged(bool value)
        {
            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(
                    new Action<bool>(HandleReadyToCaptureChanged), value);
                return;
            }

            // The property is updated before the event is raised, so a subscriber that reads
            // IsReadyToCapture during the callback sees the new value.
            IsReadyToCapture = value;
            _readyToCaptureChanged(value);
        }

        private void HandleCaptureStart()
        {
            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(
                    new Action(HandleCaptureStart));
                return;
            }
            // Raised on the UI thread after the service reports its capture start.
            _captureStarting();
        }

        private void HandleCaptureSaved(IDictionary<VideoSource, string> captureFiles)
        {
            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(
                    new Action<IDictionary<VideoSource, string>>(HandleCaptureSaved), captureFiles);
                return;
            }
            // The dictionary from the service is passed on as is. It maps each source to a string
            // for that capture.
            _captureSaved(captureFiles);
        }

        private void HandleCaptureComplete(IList<VideoSource> captureDone)
        {
            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(
                    new Action<IList<VideoSource>>(HandleCaptureComplete), captureDone);
                return;
            }
            // Forwards the service's list of sources whose capture finished, unchanged.
            _captureComplete(captureDone);
        }

        private void RecreateVideoCaptureControl()
        {
            lock (SyncRoot)
            {
                // Tearing down an existing service: buffering is stopped first, then every handler
                // attached below is detached. The detach list must mirror the attach list; a
                // handler left attached would let the old instance keep calling into this object.
                if (_captureService != null)
                {
                    if (_captureService.Direct.IsBuffering)
                    {
                        _captureService.Wrapped.StopAll();
                    }

                    // Error lives on the service itself, while the other nine events live on its
                    // Wrapped object.
                    _captureService.Error -= HandleVideoError;
                    _captureService.Wrapped.CaptureStart -= HandleCaptureStart;
                    _captureService.Wrapped.CaptureAborted -= HandleCaptureAborted;
                    _captureService.Wrapped.CaptureComplete -= HandleCaptureComplete;
                    _captureService.Wrapped.CaptureSaved -= HandleCaptureSaved;
                    _captureService.Wrapped.DeviceLost -= HandleDeviceLost;
                    _captureService.Wrapped.DeviceFoundAgain -= HandleDeviceFoundAgain;
                    _captureService.Wrapped.ReadyToCaptureChanged -= HandleReadyToCaptureChanged;
                    _captureService.Wrapped.EncodingProgressChanged -= HandleBufferReleaseProgressChanged;
                    _captureService.Wrapped.BufferingChanged -= HandleBufferingChanged;

                    DisposeUtils.Dispose(ref _captureService);
                }

                // A new instance is created whether or not an old one existed, so calling this
                // always leaves a fresh, idle service behind.
                _captureService = new VideoCaptureService();

                // These ten subscriptions are the only route by which service events reach this
                // class's public events.
                _captureService.Error += HandleVideoError;
                _captureService.Wrapped.CaptureStart += HandleCaptureStart;
                _captureService.Wrapped.CaptureAborted += HandleCaptureAborted;
                _captureService.Wrapped.CaptureComplete += HandleCaptureComplete;
                _captureService.Wrapped.CaptureSaved += HandleCaptureSaved;
                _captureService.Wrapped.DeviceLost += HandleDeviceLost;
                _captureService.Wrapped.DeviceFoundAgain += HandleDeviceFoundAgain;
                _captureService.Wrapped.ReadyToCaptureChanged += HandleReadyToCaptureChanged;
                _captureService.Wrapped.EncodingProgressChanged += HandleBufferReleaseProgressChanged;
                _captureService.Wrapped.BufferingChanged += HandleBufferingChanged;
            }
        }

        private void HandleBufferingChanged(bool arg1)
        {
            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(
                    new Action<bool>(HandleBufferingChanged), arg1);
                return;
            }
            // Raised with the flag exactly as the service reported it. IsBuffering is not cached
            // here, so it is read from the service each time.
            _bufferingChanged(arg1);
        }

        private void HandleCaptureAborted()
        {
            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(
                    new Action(HandleCaptureAborted));
                return;
            }
            // Raised after the service reports an abort, whether the abort came from AbortCapture
            // or from the service itself.
            _captureAborted();
        }

        private void HandleVideoError(IVideoError error, VideoSource videoSource)
        {
            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(
                    new Action<IVideoError, VideoSource>(HandleVideoError), error, videoSource);
                return;
            }

            // Despite its name, the flag only decides whether the Error event is raised below.
            // Nothing is logged in this method.
            bool dontLogError = false;
            switch (error.ErrorType)
            {
                // AlreadyBuffering gets no dialog and no Error event, since starting an already
                // running buffer is treated as harmless.
                case VideoErrorEnum.AlreadyBuffering:
                    dontLogError = true;
                    break;
                case VideoErrorEnum.OutOfMemory:
                    MessageDialog.ShowErrorDialog("Out of memory", "The system ran out of memory while trying to capture video, if the problem persists, please contact support.");
                    break;
                case VideoErrorEnum.TooManyVideoProcessingUnitsInUse:
                    MessageDialog.ShowErrorDialog("Possible hardware problem", "A problem occured when trying to use multiple DV cameras.\nPlease ensure that DV cameras of the same brand/model are used and that there is at most 2 cameras connected to each firewire card.\nIf the problem persists please contact support.");
                    break;
                // The dialog names the source when the service supplied one, and uses a generic
                // wording otherwise.
                case VideoErrorEnum.SourceUnaivalable:
                    if (videoSource != null)
                        MessageDialog.ShowErrorDialog("Missing video input source", "Could not connect to " + videoSource.Name + ". Please reconnect the video source or go to 'Main Menu' > 'Settings' > 'Cameras' to reconfigure your video sources.");
                    else
                        MessageDialog.ShowErrorDialog("Missing video input source", "Could not connect to a video source. Please reconnect the video source or go to 'Main Menu' > 'Settings' > 'Cameras' to reconfigure your video sources.");
                    break;
                default:
                    // Every error type not listed above shows this generic dialog and is then
                    // passed on to subscribers.
                    MessageDialog.ShowErrorDialog("Unspecified error", "Encountered an error when trying to capture video.\nIf the problem persists, please contact support.");
                    break;
            }

            // For all types except AlreadyBuffering, subscribers receive the error once the dialog
            // call has returned.
            if (!dontLogError)
            {
                _error(error);
            }
        }
        #endregion

        internal enum CaptureSource
        {
            NONE, VIDEO_FILE, VIDEO_DEVICE
        }
    }
}
