using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Rx;
using MelraLin.Video.Common.Buffering;
using MelraLin.Video.Core;
using MelraLin.Video.FFmpeg;
using MelraLin.Video.MobileCamera.Models;
using MelraLin.Video.MobileCamera.Transport;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Ref;
using TelnoRen.Utilities.Time;

namespace MelraLin.Video.MobileCamera;

/// <summary>
/// The streamer of one mobile camera. The phone pushes its frames over its connection; the frame delivery
/// service decodes them and hands them to <see cref="DeliverFrame"/>, which passes them to the acquisition
/// scope while the streamer is started (and drops them otherwise). The clock sync filter of the phone's
/// current connection and the phone's recording rate are kept here and handed to every new scope.
/// </summary>
public sealed class Streamer : VideoStreamerTypedBase<VideoSourceMobileCamera, OpenScope, AcquisitionScope>
{
    private readonly MobileDevice _device;
    private readonly ISchedulers _schedulers;
    private readonly Action<VideoSourceIdentifier>? _onDisposed;
    private readonly Lock _frameLock = new();

    private ClockSyncFilter? _clockSyncFilter;
    private double? _recordingFps;
    private ImagePixelFormatEnum? _activePixelFormat;
    private bool _isDisposed;

    // Received-rate measurement: frames counted over windows of at least one second of device time.
    private ulong? _rateWindowStartUs;
    private int _rateWindowFrames;

    public Streamer(
        VideoSourceIdentifier videoSourceIdentifier,
        MobileDevice device,
        IPrecisionClockFactory clockFactory,
        IPrecisionTimerFactory timerFactory,
        IHardwareSystemInitializer initializer,
        Connectivity connectivity,
        ISchedulers schedulers,
        Action<VideoSourceIdentifier>? onDisposed = null)
        : base(videoSourceIdentifier, initializer, clockFactory, timerFactory, true)
    {
        _device = device ?? throw new ArgumentNullException(nameof(device));
        ArgumentNullException.ThrowIfNull(connectivity);
        _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));
        _onDisposed = onDisposed;
    }

    /// <summary>The acquisition scope of the current start, or null while not started.</summary>
    public new AcquisitionScope? AcquisitionScope
    {
        get
        {
            lock (SyncRoot)
                return base.AcquisitionScope;
        }
    }

    /// <summary>The pixel format of the last delivered frame; null before the first frame.</summary>
    public ImagePixelFormatEnum? ActivePixelFormat
    {
        get
        {
            lock (_frameLock)
                return _activePixelFormat;
        }
    }

    /// <summary>
    /// A pool with a fixed number of frames: the acquisition scope sizes it from the recording rate and
    /// resizes it when the phone reports its actual rate.
    /// </summary>
    public override Ref<IVideoBufferPool> CreateVideoBufferPool(TimeSpan videoBufferLength)
    {
        var allocator = new FFNativeImageAllocator(null);
        return Ref.Own<IVideoBufferPool>(
            new VideoBufferPoolCopyingConstSize(allocator, allocator, VideoSourceIdentifier.ToString(), _schedulers));
    }

    protected override OpenScope CreateOpenScope(VideoSourceMobileCamera videoSource) => new(_device, videoSource);

    protected override AcquisitionScope CreateAcquisitionScope(OpenScope openScope, TimeSpan bufferDuration,
        Ref<IVideoBufferPool> videoBufferPoolRef, VideoSourceMobileCamera videoSource)
    {
        ClockSyncFilter? filter;
        double? fps;
        lock (_frameLock)
        {
            filter = _clockSyncFilter;
            fps = _recordingFps;
        }

        var scope = new AcquisitionScope(openScope, videoBufferPoolRef, ClockFactory, videoSource, bufferDuration, filter);
        if (fps is { } rate)
            scope.UpdateFrameRate(rate);
        return scope;
    }

    /// <summary>Mobile cameras have no settings this side can change.</summary>
    public override IVideoSourceConfigurator GetConfig() => null;

    /// <summary>No statistics are collected for mobile cameras; callers must handle null.</summary>
    public override VideoStreamerStatistics? GetStatistics() => null;

    /// <summary>
    /// Takes a decoded frame of the phone (timestamp in device microseconds). The frame reference is always
    /// released here; while started, the acquisition scope keeps its own.
    /// </summary>
    public void DeliverFrame(Ref<IVideoFrame> frame, ulong deviceTimestampUs)
    {
        AcquisitionScope? scope;
        lock (_frameLock)
        {
            _activePixelFormat = frame.Value.MediaType.ImageFormat.PixelFormat;
            MeasureFrameRate(deviceTimestampUs);
            scope = _isDisposed ? null : AcquisitionScope;
        }

        if (scope is null)
        {
            frame.Dispose();
            return;
        }

        scope.DeliverFrame(frame, deviceTimestampUs);
    }

    /// <summary>
    /// The clock sync filter of the phone's current connection (null when it disconnects); the current scope
    /// re-anchors on it, and later scopes start with it.
    /// </summary>
    public void SetClockSyncFilter(ClockSyncFilter? filter)
    {
        lock (_frameLock)
            _clockSyncFilter = filter;
        AcquisitionScope?.SetClockSyncFilter(filter);
    }

    /// <summary>
    /// The rate the phone records at; the current scope's buffer is resized to it, and later scopes start
    /// with it.
    /// </summary>
    public void UpdateRecordingFps(double fps)
    {
        if (fps <= 0)
            return;
        lock (_frameLock)
            _recordingFps = fps;
        AcquisitionScope?.UpdateFrameRate(fps);
    }

    private void MeasureFrameRate(ulong deviceTimestampUs)
    {
        if (_rateWindowStartUs is not { } start || deviceTimestampUs < start)
        {
            _rateWindowStartUs = deviceTimestampUs;
            _rateWindowFrames = 0;
            return;
        }

        _rateWindowFrames++;
        var elapsedUs = deviceTimestampUs - start;
        if (elapsedUs >= 1_000_000)
        {
            // Frames after the first over the device time they span, e.g. 30 frames in 1.0 s is 30 fps.
            _device.CurrentFrameRate = _rateWindowFrames * 1_000_000.0 / elapsedUs;
            _rateWindowStartUs = deviceTimestampUs;
            _rateWindowFrames = 0;
        }
    }

    public override void Dispose()
    {
        lock (_frameLock)
        {
            if (_isDisposed)
                return;
            _isDisposed = true;
        }

        try
        {
            base.Dispose();
        }
        finally
        {
            _device.CurrentFrameRate = 0;
            Log.Video.Debug($"Mobile camera streamer disposed: {_device.DeviceName}");
            _onDisposed?.Invoke(VideoSourceIdentifier);
        }
    }
}
