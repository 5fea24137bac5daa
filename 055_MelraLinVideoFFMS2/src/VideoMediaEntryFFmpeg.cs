/*
 * Plays one video file against a shared timeline. Load opens the file through the FFmpeg player
 * and sets the timeline's duration and per-frame resolution. When a buffer config is given and the
 * global memory budget allows, Load also starts a background decode producer that fills a frame
 * buffer. After loading, timeline state, the current sink list and sink update requests are
 * combined and delivered to PushFrame on an event-loop scheduler taken from a shared pool under a
 * name unique to the instance. PushFrame takes the frame from the buffer, or decodes it directly,
 * and hands it to each sink's presenter. Load must run before any frame is pushed, and Dispose
 * stops the subscription before releasing the decoder, buffer and player.
 */
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System;
using System.Linq;
using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.Video.FFmpeg.Utils;
using TelnoRen.Utilities.Ref;
using MotionCatalyst.Logging;
using MelraLin.TimeLine;
using TelnoRen.Utilities;
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Playback;
using MelraLin.Video.Playback;
using System.Reactive.Concurrency;
using System.Reactive.Subjects;
using MelraLin.Utils.Extensions;
using System.Reactive.Linq;
using System.Reactive;

namespace MelraLin.Video.FFMS2;

public sealed class VideoMediaEntryFFmpeg : IMediaEntry, IDisposable
{
    /// <summary>
    /// Links the timeline player to this entry's TimeLine; its Enabled backs the Enabled property
    /// and its State stream drives every frame update.
    /// </summary>
    private readonly TimeLineStateObserver2 _observer;
    private readonly Ref<EventLoopScheduler> _scheduler;
    private readonly IVideoPlayerSettings _playerSettings;
    private readonly ITimeLineGroup _rootGroup;

    private bool _isDisposed;
    private bool _isLoaded;

    /// <summary>
    /// A BehaviorSubject, so the pipeline built in Load sees the current list as soon as it
    /// subscribes; a null value is filtered out there. The subject also serves as the lock object
    /// for the Sinks property and Dispose.
    /// </summary>
    private readonly BehaviorSubject<IReadOnlyList<IVideoSink>?> _sinks;
    /// <summary>
    /// Holds the update-request registrations of the last non-null sink list set; it is replaced
    /// whenever a new list is set.
    /// </summary>
    private DisposableGroup? _sinkUpdateRegistration;
    /// <summary>
    /// Shared by all instances and incremented atomically, so each scheduler name carries a
    /// distinct number.
    /// </summary>
    private static int _instanceCounter;

    public bool Enabled
    {
        get => _observer.Enabled;
        set => _observer.Enabled = value;
    }

    /// <summary>
    /// Buffer statistics for diagnostics and memory management.
    /// Null if buffer has not been initialized.
    /// </summary>
    public BufferStatistics? BufferStatistics => _frameBuffer?.Statistics;

    /// <summary>
    /// Keyed by a string; each pooled EventLoopScheduler runs on a background thread named after
    /// the key, so the thread does not keep the process alive.
    /// </summary>
    private static readonly RefObjectPool<EventLoopScheduler, string> RefObjectPool = new(
        (objectParameter) =>
        {
            return new EventLoopScheduler(ts => new Thread(ts)
            {
                IsBackground = true,
                Name = objectParameter
            });
        });

    private readonly VideoPlayerFFmpeg _player;
    private IDisposable? _updateSub;

    // Buffered/decoupled playback components
    private VideoFrameBuffer? _frameBuffer;
    private VideoDecodeProducer? _decodeProducer;
    private PresentationMapper? _presentationMapper;
    private readonly VideoFrameBufferConfig? _bufferConfig;
    /// <summary>
    /// Stays -1 until the first buffered PushFrame; while it is -1 the seek check is skipped, so
    /// the first frame goes through the normal update path.
    /// </summary>
    private int _lastSourceFrameIndex = -1;

    /// <summary>
    /// Guards _isDisposed, _isLoaded and the buffer, mapper and producer state shared by Load,
    /// PushFrame and Dispose.
    /// </summary>
    private readonly Lock _syncRoot = new();
    /// <summary>
    /// Emits each time a sink requests an update, so PushFrame runs again with the latest timeline
    /// position.
    /// </summary>
    private readonly Subject<Unit> _forceUpdate = new();

    public VideoMediaEntryFFmpeg(
        FileInfo file,
        TimeLinePlayer2 player,
        IVideoPlayerSettings playerSettings,
        ITimeLineGroup rootGroup,
        IReadOnlyList<IVideoSink>? videoSink = null,
        VideoFrameBufferConfig? bufferConfig = null)
    {
        _playerSettings = playerSettings;
        // Required because the TimeLine is added to this group here and removed from it in
        // Dispose.
        _rootGroup = rootGroup ?? throw new ArgumentNullException(nameof(rootGroup));
        _bufferConfig = bufferConfig;

        File = file;
        _player = new VideoPlayerFFmpeg(file);

        _sinks = new BehaviorSubject<IReadOnlyList<IVideoSink>?>(videoSink);

        // Named by the file path and added to the root group at once, so it exists with no
        // duration until Load runs.
        TimeLine = new MelraLin.TimeLine.TimeLine(file.ToString());
        _rootGroup.Add(TimeLine);

        _observer = new TimeLineStateObserver2(player, TimeLine);

        // With a file named clip.nut and the third instance created, the name is "Video Decoding
        // FFmpeg [clip.nut #3]".
        _scheduler = RefObjectPool.GetObject(
            $"Video Decoding FFmpeg [{file.Name} #{Interlocked.Increment(ref _instanceCounter)}]");
    }

    public FileInfo File { get; private set; }

    public IReadOnlyList<IVideoSink>? Sinks
    {
        get
        {
            // After Dispose this returns null instead of reading the disposed subject.
            lock (_sinks)
            {
                return _sinks.IsDisposed ? null : _sinks.Value;
            }
        }
        set
        {
            lock (_sinks)
            {
                // Setting the list after Dispose does nothing.
                if (_sinks.IsDisposed)
                    return;

                // Handle unset
                if (value is null)
                {
                    // Publishing null makes the pipeline's filter stop deliveries until a list is
                    // set again.
                    _sinks.OnNext(null);
                    return;
                }

                // Hook update requests
                _sinkUpdateRegistration?.Dispose();
                _sinkUpdateRegistration = new DisposableGroup(
                    value.Select(v => v.RegisterUpdateRequest(() =>
                    {
                        _forceUpdate.OnNext(Unit.Default);
                    })));

                // Published after the new registrations exist, so a request raised right after the
                // change already reaches _forceUpdate.
                _sinks.OnNext(value);
            }
        }
    }

    public MelraLin.TimeLine.TimeLine TimeLine { get; private set; }

    public void Load(IProgress<double> progress, CancellationToken cancellationToken)
    {
        // The lock is held for the whole load, so PushFrame and Dispose wait for it; a second
        // call, or a call after Dispose, returns without doing anything.
        using (_syncRoot.EnterScope())
        {
            if (_isDisposed || _isLoaded)
                return;

            var player = _player;
            player.Load(progress, cancellationToken);
            TimeLine.Duration = player.Duration;

            // Calculate frame duration for state calculations.
            // For interlaced content with frame doubling (each MPEG frame = 2 fields displayed),
            // divide the resolution by 2 to get the actual on-screen frame rate.
            var displayFrameRate = player.Resolution.Invert().ToAVRational();
            // Converts one frame period, the inverted resolution, into 100 ns ticks; a period of
            // 1/25 s gives 400000 ticks. With frame doubling, the timeline resolution below
            // becomes 200000 ticks (20 ms).
            var baseTicks = ffmpeg.av_rescale_q(1, displayFrameRate, new AVRational { num = 1, den = (int)TimeSpan.TicksPerSecond });
            int fieldCountPerFrame = player.IsInterlacedWithFrameDoubling ? 2 : 1; // Interlaced = 2 fields per frame
            TimeLine.Resolution = TimeSpan.FromTicks(baseTicks / fieldCountPerFrame);

            // Initialize buffered playback if enabled
            if (_bufferConfig != null && player.FrameCount > 0)
            {
                var frameDuration = player.FrameDuration;
                var frameCount = player.FrameCount;
                var isFrameDoubling = player.IsInterlacedWithFrameDoubling;
                var estimatedFrameSize = player.EstimatedFrameSizeBytes;

                // Estimate memory from the lookahead and lookbehind frame counts
                var lookaheadFrames = frameDuration.Ticks > 0
                    ? (int)(_bufferConfig.Lookahead.Ticks / frameDuration.Ticks)
                    : 30;
                var lookbehindFrames = frameDuration.Ticks > 0
                    ? (int)(_bufferConfig.Lookbehind.Ticks / frameDuration.Ticks)
                    : 30;
                var combinedFrames = lookaheadFrames + lookbehindFrames;
                // For example, 8 MB per frame over 50 lookahead and 30 lookbehind frames requests
                // 640 MB.
                long estimatedMemory = estimatedFrameSize * combinedFrames;

                // Check global memory budget before allocating
                if (!BufferStatisticsRegistry.TryAllocate(estimatedMemory))
                {
                    // When the budget is refused, the mapper, buffer and producer stay null, and
                    // PushFrame uses the direct decode path for every frame.
                    Log.Video.Warn(
                        $"VideoMediaEntryFFmpeg: Skipping buffered playback - " +
                        $"global memory limit would be exceeded ({estimatedMemory / (1024 * 1024)}MB requested)");
                    // Continue without buffering - fall back to direct decode path
                }
                else
                {
                    // Maps a timeline position to a source frame index and a presentation frame
                    // index, taking frame doubling into account.
                    _presentationMapper = new PresentationMapper(
                        player.Resolution,
                        frameCount,
                        isFrameDoubling);

                    _frameBuffer = new VideoFrameBuffer(
                        frameDuration,
                        frameCount,
                        _bufferConfig,
                        estimatedFrameSize);

                    // Register with global registry
                    BufferStatisticsRegistry.Register(
                        File.FullName,
                        _frameBuffer.Statistics,
                        File.Name,
                        estimatedMemory);

                    // The producer decodes through the same player that the direct path uses. It
                    // is started before the subscription below exists.
                    var decoder = new VideoPlayerFFmpegFrameDecoder(player);
                    _decodeProducer = new VideoDecodeProducer(_frameBuffer, decoder);
                    _decodeProducer.Start();

                    Log.Video.Info(
                        $"VideoMediaEntryFFmpeg: Initialized buffered playback - {frameCount} frames, " +
                        $"frameDuration={frameDuration.TotalMilliseconds:F2}ms, isFrameDoubling={isFrameDoubling}, " +
                        $"estimatedMemory={estimatedMemory / (1024 * 1024)}MB");
                }
            }

            // Emits on any change of timeline state, sink list or update request; StartWith gives
            // the request stream an initial value, so output does not wait for a first request.
            // ObserveLatestOn runs PushFrame on the decoding scheduler and keeps only the newest
            // pending position when decoding falls behind.
            _updateSub = _observer.State.CombineLatest(
                    _sinks,
                    _forceUpdate.StartWith(Unit.Default),
                    (timeLineState, sink, _) => (timeLineState.Pos, sink))
                    .Where(v => v.sink is not null)
                    .ObserveLatestOn(_scheduler.Value)
                    .SubCatchLog(
                        v => PushFrame(v.Item1, v.Item2!));

            // Set only after every step above has succeeded; an exception earlier leaves _isLoaded
            // false.
            _isLoaded = true;
        }
    }

    /// <summary>
    /// Runs on the decoding scheduler in three phases. Under the lock it maps the position and
    /// reads the buffer. Outside the lock it decodes directly when the buffer has no frame. Under
    /// the lock again it applies image transforms and hands the frame to the sinks. Each Ref it
    /// obtains is either passed to a presenter or disposed.
    /// </summary>
    private void PushFrame(TimeSpan time, IReadOnlyList<IVideoSink>? sinks)
    {
        if (sinks is null)
            return;

        IVideoPlayer.VideoPlayerTransforms transforms = default;
        Ref<IVideoFrame>? frame = null;
        Ref<NativeImage>? frameBefore = null;
        Ref<NativeImage>? frameAfter = null;
        // Stays 0 unless the buffered path maps the position; it is only passed on with temporal
        // frames.
        int presentationFrameIndex = 0;

        using (_syncRoot.EnterScope())
        {
            if (_isDisposed)
                return;

            // Set video transform
            if (_playerSettings is not null)
            {
                transforms = new IVideoPlayer.VideoPlayerTransforms(
                    _playerSettings.Rotate,
                    _playerSettings.Flip,
                    _playerSettings.Mirror);
            }

            // Try buffered path first
            if (_frameBuffer is not null && _presentationMapper is not null)
            {
                _presentationMapper.MapToSourceFrame(time, out var sourceFrameIndex, out var presFrame);
                presentationFrameIndex = presFrame;

                // Detect jumps outside the buffered range
                if (_lastSourceFrameIndex >= 0 && !_frameBuffer.IsInBufferRange(sourceFrameIndex))
                {
                    // True seek - flush buffer
                    var seekSuccess = _frameBuffer.SeekTo(sourceFrameIndex, out var byteOffset);
                    _decodeProducer?.NotifySeek(sourceFrameIndex, byteOffset);
                    if (!seekSuccess)
                    {
                        Log.Video.Debug(
                            $"VideoMediaEntryFFmpeg: Seek to frame {sourceFrameIndex}, buffer flushed");
                    }
                }
                else
                {
                    // Normal forward playback or scrubbing in lookahead range
                    _frameBuffer.UpdatePlaybackPosition(sourceFrameIndex);
                    _decodeProducer?.UpdateTarget(sourceFrameIndex);
                }

                _lastSourceFrameIndex = sourceFrameIndex;

                // Try to get frame from buffer (returns with AddRef applied)
                if (_frameBuffer.TryGetWindow(sourceFrameIndex, out frameBefore, out var bufferedFrame, out frameAfter))
                {
                    frame = bufferedFrame;
                    _frameBuffer.Statistics.RecordHit();
                }
            }
        }

        // If buffered path succeeded, frame is already obtained
        if (frame is null)
        {
            // Fallback: direct decode path (no buffer or frame not in buffer)
            _frameBuffer?.Statistics.RecordMiss();
            // Dispose buffer path references before direct decode
            frameBefore?.Dispose();
            // The direct path has no neighbouring frames; the neighbours are set to null below, so
            // the later code takes the non-temporal branches.
            frameAfter?.Dispose();
            frameBefore = null;
            frameAfter = null;
            try
            {
                // Decoding runs outside the lock, so Dispose can run at the same time; that is why
                // ObjectDisposedException is caught here.
                frame = _player.GetFrameClosest(time, transforms);
            }
            catch (ObjectDisposedException)
            {
                // Player disposed during seek operation, exit gracefully.
                return;
            }

            if (frame is null)
                return;
        }

        using (_syncRoot.EnterScope())
        {
            // Dispose may have run while the frame was being decoded; everything obtained so far
            // is released.
            if (_isDisposed)
            {
                frame.Value.Dispose();
                frameBefore?.Dispose();
                frameAfter?.Dispose();
                return;
            }

            // Apply processing transforms
            var disposeFrame = frame.Value;
            // The image settings are overlaid with the frame's own rotate, flip, mirror and
            // deinterlace values, so those stay as decoded. A new frame is built only when the
            // result differs from the frame's transforms.
            if (_playerSettings?.ImageSettingsTransforms is not null)
            {
                var frameTransforms = disposeFrame.Value.ProcessingTransforms;

                var newTransforms = _playerSettings.ImageSettingsTransforms with
                {
                    RotateFilter = frameTransforms?.RotateFilter,
                    Flip = frameTransforms?.Flip == true,
                    Mirror = frameTransforms?.Mirror == true,
                    DeinterlaceFilter = frameTransforms?.DeinterlaceFilter,
                };

                if (newTransforms != frameTransforms)
                {
                    // The new frame shares the image, and the old Ref is released in finally even
                    // if building the new one throws.
                    var diposeMe = disposeFrame;
                    try
                    {
                        disposeFrame = new VideoFrame(
                            diposeMe.Value.ShareImage(),
                            diposeMe.Value.MediaTimeStart,
                            diposeMe.Value.MediaTimeEnd,
                            processingTransforms: newTransforms,
                            interlaced: diposeMe.Value.Interlaced)
                            .Own<IVideoFrame>();
                    }
                    finally
                    {
                        diposeMe.Dispose();
                    }
                }
            }

            // Distribute frame to all sinks
            bool released = false;
            try
            {
                // Neighbours only exist when the buffered path returned a window.
                bool hasTemporal = frameBefore is not null || frameAfter is not null;

                // Fast path: single sink
                if (sinks.Count == 1 && sinks[0].VideoPresenter is not null)
                {
                    if (hasTemporal)
                    {
                        // Use temporal method with first sink
                        sinks[0].VideoPresenter!.NotifyNewFrameWithTemporal(disposeFrame, frameBefore, frameAfter, presentationFrameIndex, canDelayCopy: true);
                        // The neighbours now belong to the presenter, so they are set to null and
                        // the catch handler below will not dispose them.
                        frameBefore = null;
                        frameAfter = null;
                    }
                    else
                    {
                        sinks[0].VideoPresenter!.NotifyNewFrame(disposeFrame, canDelayCopy: true);
                    }
                    return;
                }

                // Distribute to sinks with reference counting
                var toDispose = disposeFrame;
                var beforeToDispose = frameBefore;
                var afterToDispose = frameAfter;
                try
                {
                    foreach (var sink in sinks)
                    {
                        if (hasTemporal)
                        {
                            var presenter = sink.VideoPresenter;
                            // Sinks without a presenter are skipped on both branches: here by
                            // continue, below by the null-conditional call.
                            if (presenter is null)
                                continue;

                            // Share references for each sink
                            var sinkFrame = new VideoFrame(
                                disposeFrame.Value.ShareImage(),
                                disposeFrame.Value.MediaTimeStart,
                                disposeFrame.Value.MediaTimeEnd,
                                disposeFrame.Value.ProcessingTransforms,
                                disposeFrame.Value.Interlaced)
                                .Own<IVideoFrame>();

                            var sinkBefore = frameBefore?.Share();
                            var sinkAfter = frameAfter?.Share();

                            presenter.NotifyNewFrameWithTemporal(sinkFrame, sinkBefore, sinkAfter, presentationFrameIndex, canDelayCopy: true);
                        }
                        else
                        {
                            sink.VideoPresenter?.NotifyNewFrame(new VideoFrame(
                                disposeFrame.Value.ShareImage(),
                                disposeFrame.Value.MediaTimeStart,
                                disposeFrame.Value.MediaTimeEnd,
                                disposeFrame.Value.ProcessingTransforms,
                                disposeFrame.Value.Interlaced)
                                .Own<IVideoFrame>(), canDelayCopy: true);
                        }
                    }
                }
                finally
                {
                    // Marked before disposing, so the catch handler does not release the same
                    // references again.
                    released = true;
                    toDispose.Dispose();
                    // Temporal references are owned by each sink, but we still need to dispose originals
                    beforeToDispose?.Dispose();
                    afterToDispose?.Dispose();
                }
            }
            catch (ObjectDisposedException)
            {
                // Reached when a presenter was disposed during hand-off; references not yet
                // released are released here.
                Log.Video.Warn("Skipped. Presenter was disposed.");
                if (!released)
                {
                    disposeFrame.Dispose();
                    frameBefore?.Dispose();
                    frameAfter?.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// Stops frame delivery first, then the decoding behind it, and finally takes the timeline out of
    /// the root group and releases the player and the decoding scheduler.
    /// </summary>
    public void Dispose()
    {
        using (_syncRoot.EnterScope())
        {
            if (_isDisposed)
            {
                return;
            }

            // Set under the lock, so a PushFrame in progress sees it at its next locked phase and
            // releases its frames.
            _isDisposed = true;
        }

        // The subscription goes first, so no new PushFrame is scheduled while the decoder and
        // player are being released.
        _updateSub?.Dispose();
        _observer.Dispose();

        // Takes the same lock as the Sinks property, so a concurrent set cannot register on a
        // disposed subject.
        lock (_sinks)
        {
            _sinkUpdateRegistration?.Dispose();
            _sinks.Dispose();
        }

        _forceUpdate.Dispose();

        // The producer stops before the buffer it fills is released.
        _decodeProducer?.Dispose();
        _frameBuffer?.Dispose();

        _rootGroup.Remove(TimeLine);
        _player.Dispose();
        // Releases this entry's reference to the pooled scheduler.
        _scheduler.Dispose();
    }
}
