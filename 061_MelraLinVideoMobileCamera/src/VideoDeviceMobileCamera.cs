/*
 * Wraps a mobile device's streamer as an IVideoDevice with bindable status properties. The
 * streamer is created on first open, and its state stream is pushed into a subject of observables.
 * Switch follows whichever stream is current, and UpdateState maps each state onto IsOpen,
 * IsBuffering and ActivePixelFormat. StartAsync opens the device, builds a buffer pool with the
 * given sinks and starts the streamer. It then keeps the acquisition scope and asks the service to
 * start preview on the device. Open and most start failures are stored in VideoError and rethrown,
 * while close and stop failures are wrapped in VideoException.
 */
using System.Reactive.Linq;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;
using VideoException = MelraLin.Video.Core.VideoException;
using MelraLin.Video.MobileCamera.Models;
using ReactiveUI;
using Log = MotionCatalyst.Logging.Log;
using System.Reactive.Subjects;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using TelnoRen.Utilities.Time;
using IVideoError = MelraLin.MotionCatalyst.DomainModel.Video.IVideoError;

namespace MelraLin.Video.MobileCamera
{
    public class VideoDeviceMobileCamera : ReactiveObject, IVideoDevice
    {
        private readonly MobileDevice _device;
        private readonly MobileCameraService _service;
        private readonly HwSystem _hwSystem;
        private readonly DisposableGroup _subscriptions = new();
        /// <summary>
        /// Holds the acquisition scope of the current start; it is cleared on start and stop and
        /// disposed in Dispose.
        /// </summary>
        private readonly StartScopeHolder _startScope = new();
        /// <summary>
        /// Seeded with a single Closed value, so CurrentState reports Closed before any streamer
        /// exists; OpenAsync later pushes the streamer's own state stream.
        /// </summary>
        private readonly BehaviorSubject<IObservable<StreamerState>> _currentState;
        private bool _hasVideoError;
        private bool _isBuffering;
        private bool _isBusy;
        private bool _isOpen;
        private bool _isDisposed;
        private IVideoError? _videoError;
        private ImagePixelFormatEnum? _activePixelFormat;
        private Streamer? _streamer;
        /// <summary>
        /// Scope returned by the last start; it is disposed before the next start, on close and on
        /// dispose.
        /// </summary>
        private AcquisitionScope? _acqScope;
        private readonly IVideoFrameRateMeasurement _frameRate;
        public VideoDeviceMobileCamera(
            MobileDevice device,
            HwSystem hwSystem,
            IPrecisionClockFactory clockFactory,
            ISchedulers schedulers)
        {
            _device = device ?? throw new ArgumentNullException(nameof(device));
            _hwSystem = hwSystem ?? throw new ArgumentNullException(nameof(hwSystem));
            _service = hwSystem.Service;
            ArgumentNullException.ThrowIfNull(clockFactory);
            VideoSource = device.VideoSource ?? throw new ArgumentException("Device VideoSource is null", nameof(device));
            
            _currentState = new(Observable.Return(StreamerState.Closed));
            // Switch drops the previous inner stream when a new one is pushed, so only the latest
            // streamer's states reach UpdateState.
            CurrentState = _currentState.Switch().CastToNonBlocking();
            _subscriptions.Add(CurrentState.Subscribe(UpdateState));
            _frameRate = new FrameRateMeasurement(device, schedulers);
            
            Log.Video.Info($"VideoDeviceMobileCamera created for: {device.DeviceName}");
        }

        public VideoSource VideoSource { get; }

        public MobileDevice Device => _device;

        public HwSystem HwSystem => _hwSystem;

        public IVideoError? VideoError
        {
            get => _videoError;
            // Setting null also clears HasVideoError; any non-null error sets it true.
            private set
            {
                this.RaiseAndSetIfChanged(ref _videoError, value);
                HasVideoError = value != null;
            }
        }

        public bool HasVideoError
        {
            get => _hasVideoError;
            private set => this.RaiseAndSetIfChanged(ref _hasVideoError, value);
        }

        public bool IsOpen
        {
            get => _isOpen;
            private set => this.RaiseAndSetIfChanged(ref _isOpen, value);
        }

        public bool IsBuffering
        {
            get => _isBuffering;
            private set => this.RaiseAndSetIfChanged(ref _isBuffering, value);
        }

        public IVideoFrameRateMeasurement FrameRate => _frameRate;

        public bool IsBusy
        {
            get => _isBusy;
            private set => this.RaiseAndSetIfChanged(ref _isBusy, value);
        }

        public ImagePixelFormatEnum? ActivePixelFormat
        {
            get => _activePixelFormat;
            private set => this.RaiseAndSetIfChanged(ref _activePixelFormat, value);
        }

        public IPixelFormatSelector? PixelFormatSelector => null;

        public INonBlockingObservable<StreamerState> CurrentState { get; }

        public IVideoSourceConfigurator? GetConfig() => null;

        public async Task OpenAsync()
        {
            // After Dispose this returns silently, whereas StartAsync throws.
            if (_isDisposed) return;
            
            try
            {
                IsBusy = true;
                // The streamer is created once and reused. A failed TryCreateStreamer, or a result
                // that isn't a Streamer (the as cast gives null), throws here and is recorded as a
                // DeviceOpen error.
                if (_streamer == null)
                {
                    _streamer = _hwSystem.StreamerFactory.TryCreateStreamer(_device.Identifier) as Streamer;
                    if (_streamer == null)
                    {
                        throw new InvalidOperationException($"Failed to create streamer for {_device.DeviceName}");
                    }
                    // From here on, CurrentState follows this streamer's states.
                    _currentState.OnNext(_streamer.CurrentState);
                }

                await _streamer.OpenAsync(VideoSource);
                
                VideoError = null;
                Log.Video.Info($"VideoDeviceMobileCamera: Opened {_device.DeviceName}");
            }
            catch (Exception ex)
            {
                Log.Video.Error(ex, $"VideoDeviceMobileCamera: Failed to open {_device.DeviceName}");
                VideoError = new VideoError(
                    new VideoException(VideoErrorEnum.DeviceOpen, ex, VideoSource));
                throw;
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async Task CloseAsync()
        {
            if (_isDisposed) return;
            
            try
            {
                // Stops and releases the acquisition scope before the streamer is closed.
                await StopAsync();
                _acqScope?.Dispose();
                _acqScope = null;

                if (_streamer != null)
                {
                    await _streamer.CloseAsync();
                }

                VideoError = null;
                Log.Video.Info($"VideoDeviceMobileCamera: Closed {_device.DeviceName}");
            }
            catch (Exception ex)
            {
                Log.Video.Warn(ex, $"VideoDeviceMobileCamera: Failed to close {_device.DeviceName}");
                // Close failures are wrapped and thrown but, unlike open failures, are not stored
                // in VideoError.
                throw new VideoException(VideoErrorEnum.DeviceClose, ex, VideoSource);
            }
        }

        public async Task<IVideoDeviceStartScope> StartAsync(TimeSpan bufferingTime, IReadOnlyList<IVideoSink>? videoSinks, CancellationToken ct = default)
        {
            // Throws after Dispose rather than returning quietly.
            ObjectDisposedException.ThrowIf(_isDisposed, this);
            
            Log.Video.Info($"VideoDeviceMobileCamera: Starting {_device.DeviceName} with buffer size {bufferingTime}");
            
            try
            {
                IsBusy = true;
                ct.ThrowIfCancellationRequested();

                await OpenAsync();

                // Drops the previous start's scope before a new one is created.
                _startScope.Clear();
                _acqScope?.Dispose();

                if (_streamer == null)
                {
                    throw new InvalidOperationException($"Streamer is null for {_device.DeviceName}");
                }

                // The sinks travel with the pool. `using` disposes this local reference when the
                // method exits by either path, while the streamer receives
                // videoBufferPoolRef.Share().
                using var videoBufferPoolRef = _streamer.CreateVideoBufferPool(bufferingTime);
                videoBufferPoolRef.Value.Sinks = videoSinks;

                await _streamer.StartAsync(bufferingTime, videoBufferPoolRef.Share());
                // A missing scope after start is treated as failure.
                _acqScope = _streamer.AcquisitionScope ?? throw new InvalidOperationException("AcquisitionScope is null after start");
                _startScope.Set(_acqScope);

                VideoError = null;
                // Preview is requested only after local acquisition is set up. Because of
                // ConfigureAwait(false), the log line and the finally block may run on a
                // thread-pool thread.
                await _service.SendStartPreviewAsync(_device.DeviceId, ct).ConfigureAwait(false);

                Log.Video.Info($"VideoDeviceMobileCamera: Started {_device.DeviceName}");
                return _acqScope;
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                Log.Video.Info($"Start of {_device.DeviceName} was cancelled");
                throw;
            }
            catch (Exception ex) when (ex is not ObjectDisposedException and not InvalidOperationException)
            {
                Log.Video.Error(ex, $"VideoDeviceMobileCamera: Failed to start {_device.DeviceName}");
                VideoError = new VideoError(
                    new VideoException(VideoErrorEnum.DeviceStart, ex, VideoSource));
                throw;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// VideoError is cleared only if both steps succeed; otherwise the error set by the failing
        /// step stays and the exception propagates.
        /// </summary>
        public async Task RestartAsync(TimeSpan bufferingTime)
        {
            await OpenAsync();
            await StartAsync(bufferingTime, null);
            VideoError = null;
        }

        /// <summary>
        /// _startScope is cleared only after a successful stop, because a failure throws before the
        /// final line.
        /// </summary>
        public async Task StopAsync()
        {
            if (_isDisposed) return;
            
            try
            {
                if (_streamer != null)
                {
                    await _streamer.StopAsync();
                }
                Log.Video.Info($"VideoDeviceMobileCamera: Stopped {_device.DeviceName}");
            }
            catch (Exception ex)
            {
                Log.Video.Error(ex, $"VideoDeviceMobileCamera: Failed to stop {_device.DeviceName}");
                // Wraps the failure as DeviceStop and attaches VideoSource through AddData.
                throw new VideoException(VideoErrorEnum.DeviceStop, "Failed to stop streamer", ex).AddData(VideoSource);
            }
            _startScope.Clear();
        }

        /// <summary>
        /// Devices are equal when their VideoSource values are equal, so two wrappers around one
        /// source compare equal; GetHashCode uses the same value to stay consistent.
        /// </summary>
        public bool Equals(IVideoDevice? other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            return Equals(VideoSource, other.VideoSource);
        }

        public override bool Equals(object? obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The object overload accepts only VideoDeviceMobileCamera instances, while the
            // IVideoDevice overload accepts any implementation.
            return obj is VideoDeviceMobileCamera other && Equals((IVideoDevice)other);
        }

        public override int GetHashCode()
        {
            return VideoSource?.GetHashCode() ?? 0;
        }

        /// <summary>
        /// Releases resources without calling CloseAsync. The subscriptions are disposed before the
        /// subject and streamer, so late states no longer reach UpdateState. A second call is a
        /// no-op.
        /// </summary>
        public virtual void Dispose()
        {
            if (_isDisposed) return;
            _isDisposed = true;
            
            _startScope.Dispose();
            _subscriptions.Dispose();
            _currentState.Dispose();
            _acqScope?.Dispose();
            _streamer?.Dispose();
            IsOpen = false;
            IsBuffering = false;
            IsBusy = false;
            
            Log.Video.Info($"VideoDeviceMobileCamera: Disposed {_device.DeviceName}");
        }

        /// <summary>
        /// Mapping: Closed, Failed and Stopped clear both flags. Stalled counts as open but not
        /// buffering, and Buffering and Acquisition set both flags. An unknown value throws inside
        /// the subscription callback. ActivePixelFormat is re-read on every state and stays null
        /// until a streamer exists.
        /// </summary>
        private void UpdateState(StreamerState streamerState)
        {
            Log.Video.Trace($"VideoDeviceMobileCamera: {_device.DeviceName} state: {streamerState}");
            
            switch (streamerState)
            {
                case StreamerState.Closed:
                case StreamerState.Failed:
                case StreamerState.Stopped:
                    IsBuffering = false;
                    IsOpen = false;
                    break;
                case StreamerState.Open:
                case StreamerState.Stalled:
                    IsBuffering = false;
                    IsOpen = true;
                    break;
                case StreamerState.Buffering:
                    IsBuffering = true;
                    IsOpen = true;
                    break;
                case StreamerState.Acquisition:
                    IsBuffering = true;
                    IsOpen = true;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(streamerState), streamerState, null);
            }

            ActivePixelFormat = _streamer?.ActivePixelFormat;
        }
    }
}
