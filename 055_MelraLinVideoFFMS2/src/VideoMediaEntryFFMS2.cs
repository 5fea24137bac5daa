/*
 * Plays a video file through an FFMS2-backed player as one entry on a timeline. The constructor
 * adds a new timeline to the root group, creates the player and takes a pooled decoding scheduler.
 * Load opens the file, sets the timeline's duration and step, and may set up PTS mapping, a frame
 * buffer and a background decode producer. It then subscribes to timeline position, the sink list
 * and forced updates, so that PushFrame runs on the scheduler and hands frames to presenters. One
 * lock guards disposal and decoding state, while the sink subject is guarded by locking on itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using FFmpeg.AutoGen.Bindings.DllImport;
using MelraLin.TimeLine;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Common;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Playback;
using MelraLin.Video.FFmpeg.Utils;
using MelraLin.Video.Playback;
using MotionCatalyst.Logging;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;

namespace MelraLin.Video.FFMS2
{
    public sealed class VideoMediaEntryFFMS2 : IMediaEntry
    {
        /// <summary>
        /// Schedulers are pooled by name, and each one runs on a background thread named after its
        /// key; the constructor builds each key with an incrementing counter, so entries do not
        /// share a key.
        /// </summary>
        private static readonly RefObjectPool<System.Reactive.Concurrency.EventLoopScheduler, string> RefObjectPool = new(objectParameter => new(ts => new(ts)
        {
            IsBackground = true,
            Name = objectParameter,
        }));

        /// <summary>
        /// Guards the disposed and loaded flags, the buffer, mapper and temporal cache, and the
        /// last frame index; PushFrame holds it only while touching that state, not while decoding
        /// through GetFrameClosest.
        /// </summary>
        private readonly Lock _syncRoot = new Lock();

        private readonly TimeLineStateObserver2 _observer;

        /// <summary>
        /// A sink's update request pushes here to re-render the current position; Load prefixes it
        /// with StartWith so that CombineLatest can emit before any request arrives.
        /// </summary>
        private readonly Subject<Unit> _forceUpdate = new();

        private readonly Ref<System.Reactive.Concurrency.EventLoopScheduler> _scheduler;

        private readonly IVideoPlayerSettings _playerSettings;

        private readonly ITimeLineGroup _rootGroup;
        private bool _isDisposed;
        private bool _isLoaded;
        /// <summary>
        /// Replays the current sink list to the CombineLatest in Load; a null list is filtered out
        /// there, which stops frame delivery.
        /// </summary>
        private readonly BehaviorSubject<IReadOnlyList<IVideoSink>> _sinks;
        /// <summary>
        /// Holds the update-request registrations of the sink list last set through the setter;
        /// sinks passed to the constructor get no such registration.
        /// </summary>
        private DisposableGroup _sinkUpdateRegistration;

        /// <summary>
        /// Static, so the counter is shared by all instances and keeps scheduler names distinct.
        /// </summary>
        private static int _instanceCounter;

        public VideoMediaEntryFFMS2(
            FileInfo file,
            TimeLinePlayer2 player,
            IVideoPlayerSettings playerSettings,
            ITimeLineGroup rootGroup,
            IReadOnlyList<IVideoSink> videoSink = null,
            VideoFrameBufferConfig bufferConfig = null)
        {
            _playerSettings = playerSettings;
            // The root group is required because the timeline is added here and removed again in
            // Dispose; player settings may be null, since PushFrame checks for that.
            _rootGroup = rootGroup ?? throw new ArgumentNullException(nameof(rootGroup));
            _bufferConfig = bufferConfig;
            File = file;
            _player = new(file);
            _sinks = new(videoSink);
            TimeLine = new(file.ToString());

            _rootGroup.Add(TimeLine);

            _observer = new(player, TimeLine);

            // The scheduler reference is taken last and released at the end of Dispose.
            _scheduler = RefObjectPool.GetObject($"Video Decoding [{file.Name} #{Interlocked.Increment(ref _instanceCounter)}]");
        }

        public bool Enabled
        {
            get => _observer.Enabled;

            set => _observer.Enabled = value;
        }

        /// <summary>
        /// Gets the buffer statistics for this media entry.
        /// Returns null if buffered playback is not active or has not been initialized.
        /// </summary>
        public BufferStatistics? BufferStatistics => _frameBuffer?.Statistics;

        public FileInfo File { get; private set; }

        private readonly VideoPlayerFFMS2 _player;

        public IReadOnlyList<IVideoSink> Sinks
        {
            get
            {
                lock (_sinks)
                {
                    // After Dispose this returns null instead of touching the disposed subject.
                    return _sinks.IsDisposed
                        ? null
                        : _sinks.Value;
                }
            }
            set
            {
                lock (_sinks)
                {
                    if (_sinks.IsDisposed)
                    {
                        return;
                    }

                    // Setting null leaves the previous update registrations in place and only
                    // halts delivery through the null filter.
                    if (value == null)
                    {
                        _sinks.OnNext(null);
                        return;
                    }

                    // Old registrations are released before the new ones are made, so replaced
                    // sinks can no longer force updates.
                    _sinkUpdateRegistration?.Dispose();
                    _sinkUpdateRegistration = new(value.Select(v => v.RegisterUpdateRequest(()
                        =>
                    {
                        _forceUpdate.OnNext(System.Reactive.Unit.Default);
                    })));

                    _sinks.OnNext(value);
                }
            }
        }

        /// <inheritdoc />
        public MelraLin.TimeLine.TimeLine TimeLine { get; private set; }

        private IDisposable _updateSub;

        // Frame buffering
        private VideoFrameBuffer _frameBuffer;
        private VideoDecodeProducer _decodeProducer;
        private PresentationMapper _presentationMapper;
        private readonly VideoFrameBufferConfig _bufferConfig;
        private TemporalFrameCache _temporalCache;
        private IVideoPlayer.VideoPlayerTransforms _cachedPlayerTransforms;

        /// <inheritdoc />
        public void Load(IProgress<double> progress, CancellationToken cancellationToken)
        {
            // The lock is held for the whole load, including player.Load, so PushFrame and Dispose
            // wait until loading finishes.
            using var _ = _syncRoot.EnterScope();
            
            if (_isDisposed || _isLoaded)
            {
                return;
            }

            var player = _player;

            player.Load(progress, cancellationToken);

            TimeLine.Duration = player.Duration;

            // Inverts Resolution and rescales one unit of it into 100 ns ticks; for a 25/1 rate, 1
            // × (1/25) ÷ (1/10,000,000) gives 400,000 ticks, which is 40 ms.
            var rescale = ffmpeg.av_rescale_q(1, _player.Resolution.Invert().ToAVRational(),
                new AVRational {num = 1, den = 10_000_000}); // 1s

            // With frame doubling each source frame is shown twice, so the timeline step halves:
            // 400,000 ticks becomes 200,000 (20 ms).
            var frameRate = player.IsInterlacedWithFrameDoubling ? 2 : 1;

            TimeLine.Resolution = TimeSpan.FromTicks(rescale / frameRate);

            // Initialize presentation mapper for PTS-based frame selection
            if (player.FrameCount > 0)
            {
                _presentationMapper = new(player.Resolution,
                    player.FrameCount, player.IsInterlacedWithFrameDoubling);
            }

            // Initialize frame buffering if enabled
            if (_bufferConfig != null && player.FrameCount > 0 && _presentationMapper != null)
            {
                // Buffer sizing turns the Lookahead and Lookbehind durations into whole frame
                // counts by integer division, falling back to 30 each when the frame duration is
                // zero; a 2 s lookahead with 40 ms frames gives 20,000,000 / 400,000 = 50 frames.
                var frameDuration = player.FrameDuration;
                var frameCount = player.FrameCount;
                var isInterlaced = player.IsInterlacedWithFrameDoubling;
                var estimatedFrameSize = player.EstimatedFrameSizeBytes;

                // Check memory limits before allocating
                var lookaheadFrames = frameDuration.Ticks > 0
                    ? (int)(_bufferConfig.Lookahead.Ticks / frameDuration.Ticks)
                    : 30;
                var lookbehindFrames = frameDuration.Ticks > 0
                    ? (int)(_bufferConfig.Lookbehind.Ticks / frameDuration.Ticks)
                    : 30;
                // For example, 50 ahead plus 25 behind makes 75 frames, which at an estimated 8 MB
                // each asks the registry for 600 MB.
                var totalFrames = lookaheadFrames + lookbehindFrames;
                var estimatedMemoryBytes = estimatedFrameSize * totalFrames;

                // When the registry refuses, _frameBuffer stays null, and PushFrame then uses the
                // mapper with the temporal cache.
                if (!BufferStatisticsRegistry.TryAllocate(estimatedMemoryBytes))
                {
                    // Memory limit would be exceeded, skip buffered playback for this entry
                    // The player will fall back to non-buffered mode
                    Log.Video.Warn("VideoMediaEntryFFMS2: Skipping buffered playback - " +
                        $"global memory limit would be exceeded ({estimatedMemoryBytes / (1024 * 1024)}MB requested)");
                }
                else
                {
                    _frameBuffer = new(frameDuration, frameCount, _bufferConfig, estimatedFrameSize);

                    // Register statistics with the global registry
                    BufferStatisticsRegistry.Register(
                        File.FullName,
                        _frameBuffer.Statistics,
                        File.Name,
                        estimatedMemoryBytes);

                    // Start decode producer
                    VideoPlayerFrameDecoder frameDecoder = new(player);
                    // The producer decodes into the buffer through its own decoder wrapping the
                    // same player, and starts while the load lock is still held.
                    _decodeProducer = new(_frameBuffer, frameDecoder);
                    _decodeProducer.Start();

                    Log.Video.Info($"VideoMediaEntryFFMS2: Initialized buffered playback - {frameCount} frames, " +
                        $"frameDuration={frameDuration.TotalMilliseconds:F2}ms, isFrameDoubling={isInterlaced}, " +
                        $"estimatedMemory={estimatedMemoryBytes / (1024 * 1024)}MB");
                }
            }

            // Any change to timeline state, sinks or forced updates yields a (position, sinks)
            // pair; entries whose sinks are null are dropped, and PushFrame runs on this entry's
            // scheduler. The subscription is the first thing Dispose releases.
            _updateSub = _observer.State
                .CombineLatest(_sinks, _forceUpdate.StartWith(System.Reactive.Unit.Default), (timeLineState, sink, _) => (timeLineState.Pos, sink))
                .Where(v => v.sink != null)
                .ObserveLatestOn(_scheduler.Value)
                .SubCatchLog(v => PushFrame(v.Pos, v.sink));

            // If player.Load throws, this flag stays false and a later Load call runs again.
            _isLoaded = true;
        }

        /// <summary>
        /// -1 means no frame has been shown yet, so the first PushFrame is never treated as a seek.
        /// </summary>
        private int _lastSourceFrameIndex = -1;

        /// <summary>
        /// Chooses a frame for the given time from the buffer, the temporal cache or the player,
        /// then hands it to each presenter. The lock is taken in two separate scopes, so disposal
        /// can happen between them.
        /// </summary>
        private void PushFrame(TimeSpan time, IReadOnlyList<IVideoSink> sinks)
        {
            if (sinks == null)
            {
                return;
            }

            // Default transforms apply when no player settings exist.
            var videoPlayerTransforms = new IVideoPlayer.VideoPlayerTransforms();

            Ref<IVideoFrame>? refVideoFrame = null;
            Ref<NativeImage>? previousFrame = null;
            Ref<NativeImage>? next2Frame = null;
            var cadence = 0;

            using (_syncRoot.EnterScope())
            {
                if (_isDisposed)
                {
                    return;
                }

                // Get video transforms
                if (_playerSettings != null)
                {
                    videoPlayerTransforms = new(_playerSettings.Rotate, _playerSettings.Flip,
                        _playerSettings.Mirror);
                }

                // Invalidate temporal cache if transforms changed (temporal frames have transforms baked in)
                if (!videoPlayerTransforms.Equals(_cachedPlayerTransforms))
                {
                    // Cached temporal frames have the old transforms baked in, and the cache's
                    // decode lambda captured them too, so the cache is dropped and rebuilt on
                    // change.
                    _temporalCache?.Dispose();
                    _temporalCache = null;
                    _cachedPlayerTransforms = videoPlayerTransforms;
                }

                // Try buffered playback first if buffer and presentation mapper are available
                if (_frameBuffer != null && _presentationMapper != null)
                {
                    // Map PTS to source frame index
                    _presentationMapper.MapToSourceFrame(time, out var sourceFrameIndex, out cadence);

                    // Detect seeks and update buffer accordingly
                    if (_lastSourceFrameIndex >= 0 && !_frameBuffer.IsInBufferRange(sourceFrameIndex))
                    {
                        // This is a seek - buffer doesn't contain the target frame
                        var needsTargetDecode = _frameBuffer.SeekTo(sourceFrameIndex, out var targetFramePts);
                        // The producer is told the target frame and its PTS; needsTargetDecode
                        // only decides whether the flush is logged.
                        _decodeProducer?.NotifySeek(sourceFrameIndex, targetFramePts);

                        if (!needsTargetDecode)
                        {
                            Log.Video.Debug($"VideoMediaEntryFFMS2: Seek to frame {sourceFrameIndex}, buffer flushed");
                        }
                    }
                    else
                    {
                        // Normal playback - update position for look-ahead
                        _frameBuffer.UpdatePlaybackPosition(sourceFrameIndex);
                        _decodeProducer?.UpdateTarget(sourceFrameIndex);
                    }

                    // Remembering the index lets the next call tell normal playback from a seek.
                    _lastSourceFrameIndex = sourceFrameIndex;

                    // Try to get frames from buffer
                    if (_frameBuffer.TryGetWindow(sourceFrameIndex, out previousFrame, out var cfRef, out next2Frame))
                    {
                        // Buffer hit
                        refVideoFrame = cfRef;
                        // On a hit the window supplies the current frame and its neighbours; on a
                        // miss any neighbours it returned are disposed in the fallback below.
                        _frameBuffer.Statistics.RecordHit();
                    }
                    // else: Buffer miss, fall through to non-buffered path
                }
                else if (_presentationMapper != null)
                {
                    // Legacy mode: use PTS mapping without buffer, with temporal caching
                    _presentationMapper.MapToSourceFrame(time, out var sourceFrameIndex, out cadence);

                    // Initialize temporal cache if needed
                    if (_temporalCache == null)
                    {
                        // The lambda captures this call's transforms, which is why the cache is
                        // reset when they change.
                        _temporalCache = new(idx => _player.GetFrameByIndex(idx, videoPlayerTransforms),
                            _player.IsInterlacedWithFrameDoubling);
                    }

                    (var current, var previous, var next2) = _temporalCache.GetFrame(sourceFrameIndex);
                    refVideoFrame = current;
                    previousFrame = previous;
                    next2Frame = next2;
                }
            }

            // Non-buffered path (buffer miss, no buffer, or no presentation mapper)
            if (refVideoFrame == null)
            {
                // Only buffered mode records misses. Neighbour frames are released because they
                // cannot be paired with a frame fetched by time.
                _frameBuffer?.Statistics.RecordMiss();
                previousFrame?.Dispose();
                next2Frame?.Dispose();
                previousFrame = null;
                next2Frame = null;

                try
                {
                    // Decoding happens outside the lock; an ObjectDisposedException means the
                    // player was disposed meanwhile, and the frame is silently skipped.
                    refVideoFrame = _player.GetFrameClosest(time, videoPlayerTransforms);
                }
                catch (ObjectDisposedException)
                {
                    return;
                }

                if (refVideoFrame == null)
                {
                    return;
                }
            }

            using (_syncRoot.EnterScope())
            {
                if (_isDisposed)
                {
                    // Disposal happened between the two lock scopes, so every reference this call
                    // holds is released here.
                    refVideoFrame.Value.Dispose();
                    previousFrame?.Dispose();
                    next2Frame?.Dispose();
                    return;
                }

                var mediaFrame = refVideoFrame.Value;

                // Apply media entry transform overlay (supports zoom and look)
                if (_playerSettings?.ImageSettingsTransforms != null)
                {
                    // The settings' zoom and look apply, while rotation, flip, mirror and
                    // deinterlace stay as they are on the frame itself.
                    var originalTransforms = mediaFrame.Value.ProcessingTransforms;

                    // Overlay transforms: keep per-frame properties, use media entry for zoom/look
                    ImageProcessingTransforms imageProcessingTransforms
                        = _playerSettings.ImageSettingsTransforms with
                        {
                            RotateFilter = originalTransforms?.RotateFilter,
                            Flip = originalTransforms?.Flip == true,
                            Mirror = originalTransforms?.Mirror == true,
                            DeinterlaceFilter = originalTransforms?.DeinterlaceFilter,
                        };

                    // A new frame is built only when the result differs; it shares the same image,
                    // and the using releases the old reference when this block ends.
                    if (imageProcessingTransforms != originalTransforms)
                    {
                        var videoFrame = mediaFrame.Value;
                        using var oldMediaFrame = mediaFrame;
                        mediaFrame = new VideoFrame(
                            videoFrame.ShareImage(),
                            videoFrame.MediaTimeStart,
                            videoFrame.MediaTimeEnd,
                            imageProcessingTransforms,
                            videoFrame.Interlaced).Own<IVideoFrame>();
                    }
                }

                // Marks when the using declarations below own the references, so the catch block
                // does not release them a second time.
                var releasedByScope = false;
                try
                {
                    bool hasTemporalFrames = previousFrame != null || next2Frame != null;

                    // With one presenter the frame and its neighbours are handed over without
                    // sharing, and the presenter takes ownership; neighbour locals are nulled
                    // after the call so nothing releases them again.
                    if (sinks.Count == 1 && sinks[0].VideoPresenter != null)
                    {
                        if (hasTemporalFrames)
                        {
                            // Transfer ownership of previous/next to presenter
                            sinks[0].VideoPresenter.NotifyNewFrameWithTemporal(
                                mediaFrame, previousFrame, next2Frame, cadence, canDelayCopy: true);
                            previousFrame = null;
                            next2Frame = null;
                        }
                        else
                        {
                            sinks[0].VideoPresenter.NotifyNewFrame(mediaFrame, canDelayCopy: true);
                        }

                        // A single sink whose presenter is null falls through to the loop, which
                        // skips it, and the using declarations release the frame.
                        return;
                    }

                    // Duplicate for multiple sinks - need to share temporal frames too
                    using var oldMediaFrame = mediaFrame;
                    using Ref<NativeImage>? prevToShare = previousFrame;
                    using Ref<NativeImage>? nextToShare = next2Frame;
                    // From here the using declarations release the originals, and each presenter
                    // gets its own shared copies.
                    releasedByScope = true;

                    // Each presenter receives a new VideoFrame over a shared image and its own
                    // Share of each neighbour; sinks without a presenter are skipped.
                    foreach (var videoSink in sinks)
                    {
                        if (videoSink.VideoPresenter != null)
                        {
                            if (hasTemporalFrames)
                            {
                                videoSink.VideoPresenter.NotifyNewFrameWithTemporal(
                                    new VideoFrame(
                                        mediaFrame.Value.ShareImage(),
                                        mediaFrame.Value.MediaTimeStart,
                                        mediaFrame.Value.MediaTimeEnd,
                                        mediaFrame.Value.ProcessingTransforms,
                                        mediaFrame.Value.Interlaced).Own<IVideoFrame>(),
                                    prevToShare?.Share(),
                                    nextToShare?.Share(),
                                    cadence,
                                    canDelayCopy: true);
                            }
                            else
                            {
                                videoSink.VideoPresenter.NotifyNewFrame(
                                    new VideoFrame(
                                        mediaFrame.Value.ShareImage(),
                                        mediaFrame.Value.MediaTimeStart,
                                        mediaFrame.Value.MediaTimeEnd,
                                        mediaFrame.Value.ProcessingTransforms,
                                        mediaFrame.Value.Interlaced).Own<IVideoFrame>(),
                                    canDelayCopy: true);
                            }
                        }
                    }
                }
                catch (ObjectDisposedException)
                {
                    Log.Video.Warn("Skipped. Presenter was disposed.");

                    if (!releasedByScope)
                    {
                        mediaFrame.Dispose();
                        previousFrame?.Dispose();
                        next2Frame?.Dispose();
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
            // Only the flag is set under the lock; the teardown runs outside it, so a PushFrame
            // waiting on the lock sees the flag and exits.
            using (_syncRoot.EnterScope())
            {
                if (_isDisposed)
                {
                    return;
                }

                _isDisposed = true;
            }

            _updateSub?.Dispose();
            _observer.Dispose();

            // Disposing the subject under its own lock means the Sinks getter and setter see
            // IsDisposed instead of racing with it.
            lock (_sinks)
            {
                _sinkUpdateRegistration?.Dispose();
                _sinks.Dispose();
            }

            _forceUpdate.Dispose();

            // The producer writes into the buffer, so it is disposed before the buffer; the player
            // outlives both because the producer's decoder wraps it.
            _decodeProducer?.Dispose();
            _frameBuffer?.Dispose();
            _temporalCache?.Dispose();

            _rootGroup.Remove(TimeLine);
            _player.Dispose();
            _scheduler.Dispose();
        }
    }
}
