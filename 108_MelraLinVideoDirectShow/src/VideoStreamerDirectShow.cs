using DirectShowLib;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Rx;
using MelraLin.Video.Common.Buffering;
using MelraLin.Video.Core;
using MelraLin.Video.DirectShow.Graph;
using MelraLin.Video.DirectShow.Misc;
using MelraLin.Video.FFmpeg;
using MelraLin.Win32.CustomDispatcher;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Ref;
using TelnoRen.Utilities.Time;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;
using VideoException = MelraLin.Video.Core.VideoException;

namespace MelraLin.Video.DirectShow;

/// <summary>
/// Streams one DirectShow capture device. Opening binds the device's source filter by its moniker
/// display name and reads the formats of its capture pin; starting builds a capture graph that
/// connects the capture pin to a sample grabber and runs it.
/// </summary>
public sealed class VideoStreamerDirectShow : VideoStreamerTypedBase<VideoSourceDirectShow, DirectShowOpenScope, DirectShowAcquisitionScope>
{
    private readonly IDSGraphSettings _dsGraphSettings;
    private readonly ISchedulers _schedulers;
    private readonly WindowMessagePumpDispatcher _messagePump;

    public VideoStreamerDirectShow(
        VideoSourceIdentifier videoSourceIdentifier,
        IHardwareSystemVideo hardwareSystem,
        IPrecisionClockFactory clockFactory,
        IPrecisionTimerFactory timerFactory,
        IDSGraphSettings dsGraphSettings,
        ISchedulers schedulers,
        WindowMessagePumpDispatcher messagePump)
        : base(videoSourceIdentifier, hardwareSystem.Initializer, clockFactory, timerFactory, true)
    {
        _dsGraphSettings = dsGraphSettings ?? throw new ArgumentNullException(nameof(dsGraphSettings));
        _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));
        _messagePump = messagePump;
    }

    /// <summary>
    /// The capture pin's formats read at open; null while the device is not open.
    /// </summary>
    public IDictionary<int, MediaTypeDS> MediaTypes
    {
        get
        {
            lock (SyncRoot)
                return OpenScope?.MediaTypes;
        }
    }

    /// <summary>
    /// COM objects are created and used on the message pump thread when there is one.
    /// </summary>
    private TaskFactory GraphTaskFactory => _messagePump?.TaskFactory ?? Task.Factory;

    /// <summary>
    /// Samples are only valid during the grabber's callback, so the pool copies each frame; it
    /// holds the buffer duration.
    /// </summary>
    public override Ref<IVideoBufferPool> CreateVideoBufferPool(TimeSpan videoBufferLength)
    {
        var allocator = new NativeImageAllocator();
        var videoBufferPool = new VideoBufferPoolCopyingDurationSize(allocator, allocator, VideoSourceIdentifier.ToString(), _schedulers);
        videoBufferPool.Resize(videoBufferLength);
        return Ref.Own<IVideoBufferPool>(videoBufferPool);
    }

    /// <summary>
    /// No configurator: the device property interfaces (processing amplifier, camera control,
    /// video decoder) are not reachable here.
    /// </summary>
    public override IVideoSourceConfigurator GetConfig() => null;

    /// <summary>
    /// The nominal frame rate of the connected format; null while no graph runs.
    /// </summary>
    public override VideoStreamerStatistics? GetStatistics()
    {
        lock (SyncRoot)
        {
            var frameRate = AcquisitionScope?.ConnectedMediaType?.FrameRate;
            return frameRate is { } rate ? new VideoStreamerStatistics(rate, rate) : null;
        }
    }

    protected override Task HandleOpenAsync(VideoSource videoSource)
    {
        if (videoSource is not VideoSourceDirectShow)
            throw new ArgumentException("Videosource is not of type VideoSourceDirectShow", nameof(videoSource));

        return RunOnPump(() => base.HandleOpenAsync(videoSource));
    }

    protected override Task HandleStartAsync(TimeSpan bufferDuration, Ref<IVideoBufferPool> videoBufferPoolRef) =>
        RunOnPump(() => base.HandleStartAsync(bufferDuration, videoBufferPoolRef));

    protected override Task HandleStopAsync() => RunOnPump(() => base.HandleStopAsync());

    protected override Task HandleCloseAsync() => RunOnPump(() => base.HandleCloseAsync());

    protected override DirectShowOpenScope CreateOpenScope(VideoSourceDirectShow videoSource)
    {
        // The identifier of a DirectShow device is its moniker display name.
        var filter = DSFilter.CreateFilter<IBaseFilter>(videoSource.Identifier)
            ?? throw new VideoException(VideoErrorEnum.CouldNotConnectToVideoSource, $"DirectShow device \"{videoSource.Name}\" could not be found");

        return new DirectShowOpenScope(videoSource, filter);
    }

    protected override DirectShowAcquisitionScope CreateAcquisitionScope(
        DirectShowOpenScope openScope,
        TimeSpan bufferDuration,
        Ref<IVideoBufferPool> videoBufferPoolRef,
        VideoSourceDirectShow videoSource)
    {
        return new DirectShowAcquisitionScope(openScope, videoBufferPoolRef, ClockFactory, this, GraphTaskFactory);
    }

    private Task RunOnPump(Func<Task> action) => GraphTaskFactory.StartNew(action).Unwrap();
}
