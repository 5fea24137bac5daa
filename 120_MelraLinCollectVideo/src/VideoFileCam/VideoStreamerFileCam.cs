/*
 * Streams from file-based sources on top of VideoStreamerTypedBase. It supplies the per-camera
 * buffer pool and the open and acquisition scopes the base class uses. The open, start, stop and
 * close hooks pass through to the base implementation, except when their emulation flag is set:
 * then each throws once, which drives the failure paths.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;

using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Rx;
using MelraLin.Video.Common;
using MelraLin.Video.Common.Buffering;
using MelraLin.Video.Core;
using MelraLin.Video.FFmpeg;
using MelraLin.Video.Windows;
using MelraLin.Collect.Video.DebugCam;

using MotionCatalyst.Logging;

using TelnoRen.Utilities.Extensions;
using TelnoRen.Utilities.Ref;
using TelnoRen.Utilities.Time;

namespace MelraLin.Collect.Video.VideoFileCam;

/// <inheritdoc cref="IVideoStreamer{TVideoSource,TOpenScope,TAcqScope}" />
public sealed class VideoStreamerFileCam : VideoStreamerTypedBase<VideoSourceFile, OpenScope, AcqScope>
{
    /// <summary>
    /// Each flag, when true, makes its lifecycle hook throw an InvalidOperationException the first
    /// time it runs.
    /// </summary>
    private readonly bool EMULATE_ONE_TIME_CAMERA_FAILURE_AT_START = false;
    private readonly bool EMULATE_ONE_TIME_CAMERA_FAILURE_AT_STOP = false;
    private readonly bool EMULATE_ONE_TIME_CAMERA_FAILURE_AT_CLOSE = false;
    private readonly bool EMULATE_ONE_TIME_CAMERA_FAILURE_AT_OPEN = false;

    /// <summary>
    /// The same configurator instance is returned on every GetConfig call.
    /// </summary>
    private readonly FileCamConfigurator _configurator;
    private readonly Random _rand = new Random();

    /// <summary>
    /// Latches that limit each emulated failure to once per streamer instance.
    /// </summary>
    private bool _alreadyCrashedAtStart;
    private bool _alreadyCrashedAtStop;
    private bool _alreadyCrashedAtClose;
    private bool _alreadyCrashedAtOpen;

    /// <summary>
    /// Passed to every buffer pool this streamer creates.
    /// </summary>
    private readonly ISchedulers _schedulers;

    /// <summary>
    ///     Creates a new instance for a file-based camera
    /// </summary>
    public VideoStreamerFileCam(
        VideoSourceIdentifier videoSourceIdentifier,
        IPrecisionClockFactory clockFactory,
        IPrecisionTimerFactory timerFactory,
        IHardwareSystemInitializer initializer,
        ISchedulers schedulers) : base(videoSourceIdentifier, initializer, clockFactory, timerFactory, true)
    {
        ArgumentNullException.ThrowIfNull(clockFactory);
        _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));

        _configurator = new FileCamConfigurator();
    }

    /// <summary>
    /// Every call builds a new allocator and pool, named after the source identifier, and returns
    /// it wrapped in an owning reference.
    /// </summary>
    public override Ref<IVideoBufferPool> CreateVideoBufferPool(TimeSpan videoBufferLength)
    {
        Log.Video.Debug();

        var allocator = new FFNativeImageAllocator(null);

        return Ref.Own<IVideoBufferPool>(
            new VideoBufferPoolCopyingDurationSize(
                allocator,
                allocator,
                VideoSourceIdentifier.ToString(),
                _schedulers
            )
        );
    }

    /// <summary>
    /// The acquisition scope receives the pool reference supplied by the base class, plus the
    /// streamer's clock and timer factories.
    /// </summary>
    protected override AcqScope CreateAcquisitionScope(
        OpenScope openScope,
        TimeSpan bufferDuration,
        Ref<IVideoBufferPool> videoBufferPoolRef,
        VideoSourceFile videoSource) =>
        new(
            videoSource,
            bufferDuration,
            ClockFactory,
            TimerFactory,
            videoBufferPoolRef);


    protected override OpenScope CreateOpenScope(VideoSourceFile videoSource)
    {
        return new OpenScope(
            videoSource);
    }

    public override IVideoSourceConfigurator GetConfig()
    {
        return _configurator;
    }

    /// <summary>
    /// This streamer reports no statistics.
    /// </summary>
    public override VideoStreamerStatistics? GetStatistics()
    {
        return null;
    }

    protected override Task HandleCloseAsync()
    {
        Log.Video.Debug();
        // Sets the latch before throwing, so a later close passes through to the base.
        if (EMULATE_ONE_TIME_CAMERA_FAILURE_AT_CLOSE && !_alreadyCrashedAtClose)
        {
            _alreadyCrashedAtClose = true;
            throw new InvalidOperationException("Emulated camera failure while closing");
        }
        return base.HandleCloseAsync();
    }

    protected override Task HandleOpenAsync(VideoSource videoSource)
    {
        Log.Video.Debug();
        // The first open fails only when the flag is set; later opens go to the base.
        if (EMULATE_ONE_TIME_CAMERA_FAILURE_AT_OPEN && !_alreadyCrashedAtOpen)
        {
            _alreadyCrashedAtOpen = true;
            throw new InvalidOperationException("Emulated camera failure while opening");
        }
        return base.HandleOpenAsync(videoSource);
    }

    protected override Task HandleStartAsync(TimeSpan bufferDuration, Ref<IVideoBufferPool> videoBufferPoolRef)
    {
        Log.Video.Debug();
        // An emulated start failure happens before the base starts anything, and only once.
        if (EMULATE_ONE_TIME_CAMERA_FAILURE_AT_START && !_alreadyCrashedAtStart)
        {
            _alreadyCrashedAtStart = true;
            throw new InvalidOperationException("Emulated camera failure while starting");
        }
        return base.HandleStartAsync(bufferDuration, videoBufferPoolRef);
    }

    protected override Task HandleStopAsync()
    {
        Log.Video.Debug();
        // Sets the latch before throwing, so a retried stop reaches the base implementation.
        if (EMULATE_ONE_TIME_CAMERA_FAILURE_AT_STOP && !_alreadyCrashedAtStop)
        {
            _alreadyCrashedAtStop = true;
            throw new InvalidOperationException("Emulated camera failure while stopping");
        }
        return base.HandleStopAsync();
    }
}
