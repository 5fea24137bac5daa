/*
 * Wraps a capture worker for one video source and republishes its state as bindable ReactiveUI
 * properties. The streamer's state stream feeds UpdateState, which sets the busy, buffering and
 * open flags for each state. StartAsync publishes the worker's start scope into a BehaviorSubject
 * that the frame-rate measurement follows; StopAsync and Dispose clear it. Open, start and restart
 * record a VideoException as VideoError before rethrowing, and a successful start or close clears
 * it. Two devices are equal when their VideoSource values are equal.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Time;
using MelraLin.Utils.Rx;
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using TelnoRen.Services.Logging;
using TelnoRen.Video.Capture;
using ReactiveUI;

namespace TelnoRen.Video
{
    public class VideoDevice : ReactiveObject, IVideoDevice
    {
        /// <summary>
        /// Created and owned by this device and disposed in Dispose.
        /// </summary>
        private readonly IVideoCaptureWorker _worker;
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        /// <summary>
        /// Holds the current start scope or null when not started; seeding it with null lets
        /// frame-rate subscribers see the idle values straight away.
        /// </summary>
        private readonly BehaviorSubject<IVideoCaptureWorkerStartScope> _workerStartScope = new BehaviorSubject<IVideoCaptureWorkerStartScope>(null);

        private bool _hasVideoError;

        private bool _isBuffering;

        private bool _isBusy;

        private bool _isDisposed;

        private bool _isOpen;

        private IVideoError _videoError;

        public VideoDevice(
            VideoSource videoSource,
            IDeviceConnectivityVideo device,
            IPrecisionClockFactory clockFactory,
            ISchedulers schedulers)
        {
            if (videoSource == null)
                throw new ArgumentNullException("videoSource");
            if (device == null)
                throw new ArgumentNullException("device");
            if (clockFactory == null)
                throw new ArgumentNullException("clockFactory");
            if (schedulers == null)
                throw new ArgumentNullException("schedulers");

            VideoSource = videoSource;

            // Stops capture when the source can no longer be enabled while it is buffering; if it
            // is only open, the device is left open.
            _subscriptions.Add(
                VideoSource.WhenAnyValue(v => v.CanBeEnabled)
                    .Subscribe(
                        async v =>
                            {
                                if (!v && IsBuffering)
                                {
                                    await StopAsync();
                                }
                            }));

            _worker = new VideoCaptureWorker(videoSource, device);
            // From here on every streamer state change drives IsBusy, IsBuffering and IsOpen
            // through UpdateState.
            _subscriptions.Add(_worker.Streamer.CurrentState.Subscribe(UpdateState));

            // Gets the start-scope subject as an observable so its measurements switch to each
            // newly published scope.
            _frameRate = new VideoFrameRateMeasurement(_worker, schedulers, VideoSource, _workerStartScope);
        }


        private readonly IVideoFrameRateMeasurement _frameRate;
        public IVideoFrameRateMeasurement FrameRate => _frameRate;

        public bool HasVideoError
        {
            get { return _hasVideoError; }
            private set { this.RaiseAndSetIfChanged(ref _hasVideoError, value); }
        }

        public bool IsBuffering
        {
            get { return _isBuffering; }
            private set { this.RaiseAndSetIfChanged(ref _isBuffering, value); }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            private set { this.RaiseAndSetIfChanged(ref _isBusy, value); }
        }

        public bool IsOpen
        {
            get { return _isOpen; }
            private set { this.RaiseAndSetIfChanged(ref _isOpen, value); }
        }

        public IVideoError VideoError
        {
            get { return _videoError; }
            // Any assignment, including null, also clears IsBusy, and HasVideoError tracks whether
            // the new value is null.
            private set
            {
                this.RaiseAndSetIfChanged(ref _videoError, value);

                HasVideoError = value != null;

                IsBusy = false;
            }
        }

        public VideoSource VideoSource { get; }

        public async Task CloseAsync()
        {
            // Stopping first releases the current start scope before the worker closes; the error
            // is cleared only after both steps succeed.
            await StopAsync();
            await _worker.CloseAsync();

            VideoError = null;
        }

        public virtual void Dispose()
        {
            if (_isDisposed)
                return;

            try
            {
                // The scope is released and the subject disposed before the subscriptions and
                // worker, and the flags are then reset so bindings show a closed, idle device.
                _workerStartScope.NullAndDisposeValue();
                _workerStartScope.Dispose();

                _subscriptions.Dispose();
                _worker.Dispose();

                IsOpen = false;
                IsBuffering = false;
                IsBusy = false;
            }
            finally
            {
                _isDisposed = true;
            }
        }

        public bool Equals(IVideoDevice other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Compares by VideoSource, in step with GetHashCode, so two devices for equal sources
            // count as equal.
            return object.Equals(VideoSource, other.VideoSource);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // Objects that are not a VideoDevice become null through the as cast and compare
            // unequal.
            return Equals(obj as VideoDevice);
        }

        public IVideoSourceConfigurator GetConfig()
        {
            // A null config from the streamer is turned into a VideoException instead of being
            // returned.
            return _worker.Streamer.GetConfig() ??
                   throw new VideoException(
                       VideoErrorEnum.InvalidOperation,
                       "Can not return config if device is not open");
        }

        public override int GetHashCode()
        {
            // Uses 0 for a null source; otherwise equal devices share their source's hash.
            return VideoSource?.GetHashCode() ?? 0;
        }

        public async Task OpenAsync()
        {
            try
            {
                await _worker.OpenAsync();
            }
            catch (VideoException e)
            {
                // Recording the error before rethrowing lets both bound views and the caller see
                // the failure.
                VideoError = new VideoError(e);
                throw;
            }
        }

        public async Task<IVideoCaptureWorkerStartScope> StartAsync(TimeSpan bufferingTime, IMediaSinkConsumer sinkConsumer)
        {
            try
            {
                // Opens the worker first so StartAsync can be called on a closed device.
                await _worker.OpenAsync();
                var scope = await _worker.StartAsync(bufferingTime, sinkConsumer);
                // Publishing the scope switches the frame-rate streams to the new buffer sink.
                _workerStartScope.OnNext(scope);
                VideoError = null;
                return scope;
            }
            catch (VideoException e)
            {
                VideoError = new VideoError(e);
                throw;
            }
        }

        /// <summary>
        /// Unlike StartAsync this passes no sink consumer and publishes no scope, so the subject
        /// keeps its previous value.
        /// </summary>
        public async Task RestartAsync(TimeSpan bufferingTime)
        {
            try
            {
                await _worker.OpenAsync();
                await _worker.StartAsync(bufferingTime, null);
                VideoError = null;
            }
            catch (VideoException e)
            {
                VideoError = new VideoError(e);
                throw;
            }
        }

        public async Task StopAsync()
        {
            if(_isDisposed) return;
            await _worker.StopAsync();
            // Checked after the await because Dispose can run while the worker is stopping and
            // dispose the subject first.
            if (!_workerStartScope.IsDisposed)
            {
                _workerStartScope.NullAndDisposeValue();
            }
        }

        private void UpdateState(StreamerState streamerState)
        {
            Log.Video.Debug($"{VideoSource.Name} {streamerState}");

            // Unbuffering is the only state with both busy and buffering set, Closing is busy but
            // not open, and Buffering is open, buffering and idle; any other value throws.
            switch (streamerState)
            {
                case StreamerState.BufferingStarting:
                    IsBusy = true;
                    IsBuffering = false;
                    IsOpen = true;
                    break;
                case StreamerState.Closed:
                    IsBusy = false;
                    IsBuffering = false;
                    IsOpen = false;
                    break;
                case StreamerState.Closing:
                    IsBusy = true;
                    IsBuffering = false;
                    IsOpen = false;
                    break;
                case StreamerState.Open:
                    IsBusy = false;
                    IsBuffering = false;
                    IsOpen = true;
                    break;
                case StreamerState.Opening:
                    IsBusy = true;
                    IsBuffering = false;
                    IsOpen = true;
                    break;
                case StreamerState.Buffering:
                    IsBusy = false;
                    IsBuffering = true;
                    IsOpen = true;
                    break;
                case StreamerState.Unbuffering:
                    IsBusy = true;
                    IsBuffering = true;
                    IsOpen = true;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("streamerState", streamerState, null);
            }
        }
    }
}
