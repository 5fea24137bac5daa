/*
 * Drives one video source through a streamer that is created on first open and then reused, and
 * exposes the result as reactive flags (open, buffering, busy, error). The streamer's state stream
 * is pushed into `_currentState`. `Switch` follows only the latest pushed stream, and
 * `UpdateState` turns each state into `IsOpen`, `IsBuffering`, the active pixel format and the
 * busy flag. Busy is derived from a counter of in-flight operations plus the streamer's
 * transitional states. `StartAsync` opens the device, replaces any earlier acquisition scope and
 * publishes the new scope on `_workerStartScope`, which the frame-rate measurement also observes.
 * Setting a non-null `VideoError` zeroes the operation counter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Video;
using MelraLin.Collect.Video.Capture;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Time;
using IVideoError = MelraLin.MotionCatalyst.DomainModel.Video.IVideoError;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;
using VideoException = MelraLin.Video.Core.VideoException;

namespace MelraLin.Collect.Video;

public class VideoDevice : ReactiveObject, IDisposable, IVideoDevice {
    #region private field

    private readonly DisposableGroup _subscriptions = new();
    private readonly MelraLin.Collect.Core.IStreamerFactory<VideoSourceIdentifier, IVideoSourceStreamer> _streamerFactory;
    /// <summary>
    /// Starts as a single `Initial` value, so `UpdateState` runs once during construction;
    /// `OpenAsync` later pushes the streamer's own state stream here.
    /// </summary>
    private readonly BehaviorSubject<IObservable<StreamerState>> _currentState = new(Observable.Return(StreamerState.Initial));
    /// <summary>
    /// Holds the scope from the latest start, or null when stopped. The frame-rate measurement
    /// receives this subject, so every replacement or clearing is visible to it.
    /// </summary>
    private readonly BehaviorSubject<IVideoDeviceStartScope?> _workerStartScope = new(null);
    /// <summary>
    /// Serialises reading, nulling and disposing `_workerStartScope` in `ClearWorkerStartScope`.
    /// </summary>
    private readonly object _workerStartScopeGate = new();
    private bool _hasVideoError;
    private bool _isBuffering;
    private bool _isBusy;
    /// <summary>
    /// Count of running operations, changed through `Interlocked`; a value above zero keeps
    /// `IsBusy` true.
    /// </summary>
    private int _busyOperations;
    /// <summary>
    /// Last state seen by `UpdateState`; `IsStreamerBusy` reads it, and the `VideoError` setter
    /// resets it to `Initial`.
    /// </summary>
    private StreamerState _currentStreamerState;
    private bool _isDisposed;
    private bool _isOpen;
    private IVideoError? _videoError;
    private readonly IVideoFrameRateMeasurement _frameRate;
    private IVideoSourceStreamer? _streamer;
    /// <summary>
    /// Scope from the most recent successful `StartAsync`; it is disposed before a new start and on
    /// close and dispose.
    /// </summary>
    private AcquisitionScope? _acqScope;
    private readonly ISCLogger _logger;
    private ImagePixelFormatEnum? _activePixelFormat;

    #endregion

    public VideoDevice(
        VideoSource videoSource,
        MelraLin.Collect.Core.IStreamerFactory<VideoSourceIdentifier, IVideoSourceStreamer> streamerFactory,
        IPrecisionClockFactory clockFactory,
        ISchedulers schedulers) {
        ArgumentNullException.ThrowIfNull(videoSource);
        ArgumentNullException.ThrowIfNull(streamerFactory);
        ArgumentNullException.ThrowIfNull(clockFactory);
        ArgumentNullException.ThrowIfNull(schedulers);

        VideoSource = videoSource;
        _streamerFactory = streamerFactory;

        _logger = Log.Video.CreatePrefixedLogger($"{VideoSource.Name} ({VideoSource.Identifier})");

        // `WhenAnyValue` emits the current value on subscription, but at that point `IsBuffering`
        // is false, so only a later change to false while buffering triggers a stop.
        _subscriptions.Add(
            VideoSource.WhenAnyValue(v => v.CanBeEnabled)
                .Subscribe(async v => {
                    // Stops only while buffering; stop failures are logged here, because no caller
                    // observes this async void handler.
                    if (!v && IsBuffering) {
                        try {
                            await StopAsync();
                        } catch (Exception e) {
                            _logger.Warn(e, "Failed to stop after source can no longer be enabled");
                        }
                    }
                })
        );

        // `Switch` drops the previous inner stream whenever `OpenAsync` pushes a new one, so only
        // the current streamer's states reach `UpdateState`.
        CurrentState = _currentState.Switch().CastToNonBlocking();

        _subscriptions.Add(
            CurrentState.Subscribe(UpdateState)
        );

        // The measurement sees each scope published by `StartAsync` and the null published by stop
        // and dispose.
        _frameRate = new VideoFrameRateMeasurement(this, schedulers, VideoSource, _workerStartScope);
    }

    public IVideoFrameRateMeasurement FrameRate => _frameRate;
    public bool HasVideoError {
        get => _hasVideoError;
        private set => this.RaiseAndSetIfChanged(ref _hasVideoError, value);
    }
    public bool IsBuffering {
        get => _isBuffering;
        private set {
            if (_isBuffering != value) _logger.Debug($"IsBuffering: {_isBuffering} => {value} (streamer: {_currentStreamerState})");
            this.RaiseAndSetIfChanged(ref _isBuffering, value);
        }
    }
    public bool IsBusy {
        get => _isBusy;
        private set {
            if (_isBusy != value) _logger.Debug($"IsBusy: {_isBusy} => {value} (operations: {_busyOperations}, streamer: {_currentStreamerState})");
            this.RaiseAndSetIfChanged(ref _isBusy, value);
        }
    }
    public bool IsOpen {
        get => _isOpen;
        private set => this.RaiseAndSetIfChanged(ref _isOpen, value);
    }
    public IVideoError? VideoError {
        get => _videoError;
        // A non-null error zeroes the operation count and treats the streamer as `Initial`, so
        // `IsBusy` drops to false at once even though operation scopes are still outstanding.
        private set {
            this.RaiseAndSetIfChanged(ref _videoError, value);
            HasVideoError = value != null;
            if (value != null) {
                Interlocked.Exchange(ref _busyOperations, 0);
                _currentStreamerState = StreamerState.Initial;
                UpdateBusyState();
            }
        }
    }
    public VideoSource VideoSource { get; }
    public INonBlockingObservable<StreamerState> CurrentState { get; }
    public ImagePixelFormatEnum? ActivePixelFormat {
        get => _activePixelFormat;
        private set => this.RaiseAndSetIfChanged(ref _activePixelFormat, value);
    }
    /// <summary>
    /// Null when there is no streamer yet, or when the streamer does not implement the selector.
    /// </summary>
    public IPixelFormatSelector? PixelFormatSelector => _streamer as IPixelFormatSelector;

    /// <summary>
    /// Stops first, which also clears the published start scope. Then the acquisition scope is
    /// disposed and the streamer closed. A failure here is rethrown as a `VideoException`, so
    /// `VideoError` is cleared only when closing succeeds.
    /// </summary>
    public async Task CloseAsync() {
        await StopAsync();
        if (!_isDisposed) {
            try {
                _acqScope?.Dispose();
                await (_streamer?.CloseAsync() ?? Task.CompletedTask);
            } catch (Exception e) {
                _logger.Warn(e, "Failed to close");
                throw new VideoException(VideoErrorEnum.StreamerCloseFailedException, e, VideoSource);
            }
        }

        VideoError = null;
    }

    /// <summary>
    /// The start scope is cleared and its subject disposed first, so observers see null before the
    /// subscriptions and streamer go away. `_isDisposed` is set in `finally`, so a throwing dispose
    /// still makes later calls no-ops.
    /// </summary>
    public virtual void Dispose() {
        if (_isDisposed) return;
        try {
            ClearWorkerStartScope(disposeSubject: true);
            _subscriptions.Dispose();

            _currentState.Dispose();

            _acqScope?.Dispose();
            _streamer?.Dispose();

            IsOpen = false;
            IsBuffering = false;
            Interlocked.Exchange(ref _busyOperations, 0);
            IsBusy = false;
        } finally {
            _isDisposed = true;
        }
    }

    /// <summary>
    /// Identity is the `VideoSource`, so two device instances for the same source compare equal;
    /// `GetHashCode` matches this.
    /// </summary>
    public bool Equals(IVideoDevice? other) {
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;
        return Equals(VideoSource, other.VideoSource);
    }

    public override bool Equals(object? obj) {
        if (obj is null) return false;
        if (ReferenceEquals(this, obj)) return true;
        return obj is VideoDevice other && Equals(other);
    }

    /// <summary>
    /// Only available after `OpenAsync` has created a streamer; otherwise this throws.
    /// </summary>
    public IVideoSourceConfigurator GetConfig() {
        return _streamer?.GetConfig() ?? throw new VideoException(VideoErrorEnum.StreamerOpenFailedException, "Can not return config if device is not open");
    }

    public override int GetHashCode() {
        return VideoSource?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// The streamer is created once, on a pool thread through `Task.Run`, and reused by later
    /// calls. Its state stream is re-pushed and `OpenAsync` called on every call. A disposed device
    /// does nothing.
    /// </summary>
    public async Task OpenAsync() {
        try {
            if (!_isDisposed) {
                if (_streamer is null) {
                    _logger.Debug("Creating streamer");
                    // Keep device busy while streamer creation happens, because this is a potentially lengthy operation
                    using var _ = BeginOperation();
                    _streamer = await Task.Run(() => _streamerFactory.TryCreateStreamer(VideoSource))
                        ?? throw new InvalidOperationException("Failed to create streamer").AddData(VideoSource);
                }

                _currentState.OnNext(_streamer.CurrentState);

                await _streamer.OpenAsync(VideoSource);
            }
        } catch (Exception e) {
            _logger.Warn(e, $"Failed to open");
            // A missing-WiFi error is recorded as is; any other failure is recorded wrapped with a
            // user message. In both cases the caller receives the original exception.
            if (e is VideoException { ErrorType: VideoErrorEnum.NoWiFiException }) {
                VideoError = new VideoError(e);
                throw;
            }

            var msg = $"There is a problem opening \"{VideoSource.Name}\". Please try a different camera.";
            VideoError = new VideoError(new VideoException(VideoErrorEnum.StreamerOpenFailedException, msg, e, VideoSource));
            throw;
        }
    }

    /// <summary>
    /// One operation is counted for the whole call, plus a second one around opening when sinks are
    /// given. For example, with two sinks the count goes 1, 2, back to 1 after open, and stays 1
    /// until the streamer first reports `Streaming` or the returned scope is disposed. Without
    /// sinks, the count returns to 0 before the method returns.
    /// </summary>
    public async Task<IVideoDeviceStartScope?> StartAsync(TimeSpan bufferingTime, IReadOnlyList<IVideoSink>? videoSinks, CancellationToken ct = default) {
        _logger.Info($"Starting {VideoSource} with buffer size {bufferingTime}");
        var operation = BeginOperation();
        try {
            // `using` accepts a null resource, so the extra operation exists only when sinks are
            // present.
            using (videoSinks?.Count > 0 ? BeginOperation() : null) {
                await OpenAsync();
            }

            var syncCorrection = VideoSource.SettingsCommon.VideoDelay;
            _logger.Info($"{VideoSource.Name} SyncCorrection: {syncCorrection}");

            // Kill existing scope
            _workerStartScope.NullAndDisposeValue();
            _acqScope?.Dispose();

            var acquisitionScope = await AcquisitionScope.StartStreamerAndCreateAsync(
                    VideoSource, 
                    videoSinks, 
                    _streamer ?? throw new NullReferenceException("_streamer is null"), 
                    bufferingTime, 
                    syncCorrection, 
                    0L);
            
            _acqScope = acquisitionScope;
            
            // With sinks, the start operation is handed to the wrapper scope instead of being
            // ended here.
            if (videoSinks?.Count > 0) {
                var extendedScope = new OperationExtendedAcquisitionScope(_acqScope, operation, this);
                _workerStartScope.OnNext(extendedScope);
                VideoError = null;
                return extendedScope;
            } else {
                _workerStartScope.OnNext(_acqScope);
                VideoError = null;
                operation.Dispose();
                return _acqScope;
            }

        } catch (VideoException e) when (e.ErrorType != VideoErrorEnum.NoError) {
            operation.Dispose();
            VideoError = new VideoError(e);
            throw;
        } catch (ObjectDisposedException e) {
            operation.Dispose();
            _logger.Warn(e, $"Failed to start video device. Object has been disposed.");
            Interlocked.Exchange(ref _busyOperations, 0);
            UpdateBusyState();
            return null;
        } catch (Exception e) {
            operation.Dispose();
            _logger.Warn(e, $"Failed to start video device");
            var msg = $"There is a problem starting capture with \"{VideoSource.Name}\". Please try a different camera.";
            var videoException = new VideoException(VideoErrorEnum.StreamerStartFailedException, msg, e, VideoSource);
            VideoError = new VideoError(videoException);
            throw videoException;
        }
    }

    /// <summary>
    /// `StartAsync` opens again itself, and passing no sinks means its operation ends before it
    /// returns.
    /// </summary>
    public async Task RestartAsync(TimeSpan bufferingTime) {
        try {
            await OpenAsync();
            await StartAsync(bufferingTime, null);
            VideoError = null;
        } catch (VideoException e) {
            VideoError = new VideoError(e);
            throw;
        }
    }

    /// <summary>
    /// The published start scope is cleared only after the streamer stops; if stopping throws, the
    /// scope stays published. The subject is kept so a later start can publish again.
    /// </summary>
    public async Task StopAsync() {
        if (_isDisposed) return;
        try {
            if (_streamer != null) {
                await _streamer.StopAsync();
            }
        } catch (Exception e) {
            _logger.Error(e, $"Failed to stop streamer");
            throw new VideoException(VideoErrorEnum.StreamerStopFailedException, "Failed to stop streamer", e).AddData(VideoSource);
        }

        ClearWorkerStartScope(disposeSubject: false);
    }

    /// <summary>
    /// Swaps the value to null under the lock but disposes the previous scope outside it, so that
    /// scope's dispose code never runs while the gate is held. Once the subject is disposed, later
    /// calls return early.
    /// </summary>
    private void ClearWorkerStartScope(bool disposeSubject) {
        IVideoDeviceStartScope? previous = null;
        lock (_workerStartScopeGate) {
            if (_workerStartScope.IsDisposed) return;
            previous = _workerStartScope.Value;
            _workerStartScope.OnNext(null);
            if (disposeSubject) _workerStartScope.Dispose();
        }
        previous?.Dispose();
    }

    public VideoStreamerStatistics? GetStatistics() {
        return _streamer?.GetStatistics();
    }

    #region busy state

    /// <summary>
    /// Each call must be paired with one dispose of the returned scope, which decrements the count
    /// once.
    /// </summary>
    private OperationScope BeginOperation() {
        Interlocked.Increment(ref _busyOperations);
        UpdateBusyState();
        return new OperationScope(this);
    }

    private void EndOperation() {
        Interlocked.Decrement(ref _busyOperations);
        UpdateBusyState();
    }

    /// <summary>
    /// After dispose, the flag is only ever turned off. Otherwise it is true while operations are
    /// counted or while the streamer is in a transitional state.
    /// </summary>
    private void UpdateBusyState() {
        if (_isDisposed) {
            if (_isBusy) IsBusy = false;
            return;
        }

        var isBusy = _busyOperations > 0 || IsStreamerBusy();
        if (_isBusy != isBusy) {
            IsBusy = isBusy;
        }
    }

    private bool IsStreamerBusy() => _currentStreamerState is StreamerState.Opening
        or StreamerState.Buffering
        or StreamerState.Closing
        or StreamerState.Starting;

    /// <summary>
    /// Repeated `Dispose` calls end the operation only once, and exceptions from ending it are
    /// swallowed.
    /// </summary>
    private sealed class OperationScope : IDisposable {
        private readonly VideoDevice _device;
        private bool _disposed;

        public OperationScope(VideoDevice device) {
            _device = device;
        }

        public void Dispose() {
            if (_disposed) return;
            try {
                _device.EndOperation();
            } catch {
                // Ignore callback issues during cleanup.
            } finally {
                _disposed = true;
            }
        }
    }

    /// <summary>
    /// Wraps an acquisition scope so the start operation keeps the device busy until streaming
    /// begins, then forwards every data request to the inner scope.
    /// </summary>
    private sealed class OperationExtendedAcquisitionScope : IVideoDeviceStartScope {
        private readonly IVideoDeviceStartScope _innerScope;
        private readonly OperationScope _operation;
        private readonly IDisposable _stateSubscription;
        private bool _disposed;
        private bool _operationEnded;

        public OperationExtendedAcquisitionScope(IVideoDeviceStartScope innerScope, OperationScope operation, VideoDevice device) {
            _innerScope = innerScope ?? throw new ArgumentNullException(nameof(innerScope));
            _operation = operation ?? throw new ArgumentNullException(nameof(operation));

            // `Take(1)` reacts only to the first `Streaming` state after construction.
            _stateSubscription = device.CurrentState
                .Where(static state => state == StreamerState.Streaming)
                .Take(1)
                .Subscribe(_ => EndOperationOnce());
        }

        /// <summary>
        /// Both the state subscription and `Dispose` may call this; the flag makes the operation
        /// end once.
        /// </summary>
        private void EndOperationOnce() {
            if (_operationEnded) return;
            _operationEnded = true;
            _operation.Dispose();
        }

        public IVideoDeviceStartScope InnerScope => _innerScope;

        public IVideoBufferPool BufferPool => _innerScope.BufferPool;

        /// <summary>
        /// Requires the inner scope to implement `IBufferingDataIntervalDevice`; otherwise the cast
        /// throws `InvalidCastException`.
        /// </summary>
        public MelraLin.Utils.Types.TimeInterval GetAvailableDataInterval() => ((IBufferingDataIntervalDevice)_innerScope).GetAvailableDataInterval();

        public System.Threading.Tasks.Task<TelnoRen.Utilities.Ref.Ref<IVideoFramesForInterval>> RequestVideoFramesForInterval(MelraLin.Utils.Types.TimeInterval captureInterval, TimeSpan timeout, CancellationTokenSource cts, IProgress<TimeSpan>? gatherProgressDuration = null, IProgress<double>? gatherProgress = null) => _innerScope.RequestVideoFramesForInterval(captureInterval, timeout, cts, gatherProgressDuration, gatherProgress);

        /// <summary>
        /// The `finally` block ends the operation even if disposing the inner scope throws, so the
        /// busy count cannot stay raised.
        /// </summary>
        public void Dispose() {
            if (_disposed) return;
            try {
                _stateSubscription?.Dispose();
                _innerScope.Dispose();
            } finally {
                EndOperationOnce();
                _disposed = true;
            }
        }
    }

    #endregion

    /// <summary>
    /// Maps each streamer state to the open and buffering flags; `Buffering` and `Streaming` both
    /// count as buffering. An unknown state throws. The pixel format and busy flag are refreshed on
    /// every state.
    /// </summary>
    private void UpdateState(StreamerState streamerState) {
        _logger.Trace($"{VideoSource.Name} {streamerState}");
        _currentStreamerState = streamerState;
        switch (streamerState) {
            case StreamerState.Initial:
            case StreamerState.Closing:
            case StreamerState.Opening:
                IsBuffering = false;
                IsOpen = false;
                break;
            case StreamerState.Starting:
            case StreamerState.Stopping:
            case StreamerState.Opened:
                IsBuffering = false;
                IsOpen = true;
                break;
            case StreamerState.Buffering:
                IsBuffering = true;
                IsOpen = true;
                break;
            case StreamerState.Streaming:
                IsBuffering = true;
                IsOpen = true;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(streamerState), streamerState, null);
        }

        ActivePixelFormat = _streamer?.ActivePixelFormat;
        UpdateBusyState();
    }
}
