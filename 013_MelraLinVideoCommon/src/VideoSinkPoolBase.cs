/*
 * Collects incoming video frames into a queue-backed buffer, counts received and dropped frames,
 * publishes sampled statistics, and returns the frames that fall in a requested time interval once
 * a stop condition is met. VideoSinkPoolBase owns the shared locks, the statistics subjects and
 * the stop logic. Subclasses decide how a frame enters the queue by overriding HandleNewFrame. The
 * copying variants copy each frame into pooled images and let a size strategy trim the queue by
 * frame count or by duration, while the preallocated variant enqueues frames as given and hands
 * out a batch of pooled images under a lock. Stop installs an IStopConfiguration, and each later
 * frame time is fed to it until the capture interval end is reached.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Common.Extensions;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Utils.Utils;
using MelraLin.Video.Core;
using MotionCatalyst.Logging;

namespace MelraLin.Video.Common
{

    /// <summary>
    /// Whenever both locks are needed, SyncRoot is taken first and Queue second; two threads taking
    /// them in the opposite order could deadlock.
    /// </summary>
    public abstract class VideoSinkPoolBase : IVideoSinkPool
    {

        [NotNull]
        protected readonly NativeImageBaseAllocator ImageAllocator;
        /// <summary>
        /// Shared with subclasses and size strategies, and also used as its own lock object around
        /// enqueue, snapshot and interval reads.
        /// </summary>
        [NotNull]
        protected readonly IVideoSinkFrameQueue<IVideoFrame> Queue = new VideoSinkFrameQueue();
        [NotNull]
        protected readonly object SyncRoot = new();
        /// <summary>
        /// Running total of dropped frames. A BehaviorSubject is used so that Value can be read and
        /// incremented; every update happens under SyncRoot.
        /// </summary>
        [NotNull]
        private readonly BehaviorSubject<int> _numFramesDropped = new(0);
        /// <summary>
        /// Emits the media start time of each frame that FrameReceived handled without error. It
        /// feeds the received count, FrameTime, the per-frame average and the hardware monitor
        /// batches.
        /// </summary>
        [NotNull]
        private readonly Subject<TimeSpan> _frameTimeObs = new();
        private IMediaSinkConsumer _consumer;
        private bool _isDisposed;
        [NotNull]
        private readonly IObservable<TimeSpan> _averageTimePerFrameProp;
        [NotNull]
        private readonly IDisposable _statCheckObs;
        private readonly TimeSpan _statCheckWindow;
        private readonly HardwareDataMonitor _hardwareDataMonitor;
        private readonly IDisposable _hardwareDataMonitorObs;
        /// <summary>
        /// Set once by Stop. While it is non-null, FrameReceived checks ShouldStop before handling
        /// a frame and passes each handled frame time to UpdateStopTrigger.
        /// </summary>
        private IStopConfiguration _stopConfiguration;

        protected VideoSinkPoolBase([NotNull] NativeImageBaseAllocator imageAllocator, string name,
            [NotNull] ISchedulers schedulers)
        {
            if (schedulers == null) throw new ArgumentNullException(nameof(schedulers));
            ImageAllocator = imageAllocator ?? throw new ArgumentNullException(nameof(imageAllocator));

            _hardwareDataMonitor = new HardwareDataMonitor($"Video {name}");
            // The index turns the frame-time stream into a zero-based count, so the third frame
            // emits 2. Publish().RefCount() lets the sampled property and the stat check share one
            // upstream subscription.
            var numFramesReceivedProp = _frameTimeObs.Select((_, i) => i).Publish().RefCount();
            // Sampling every 100 ms gives observers at most ten updates per second, and only the
            // latest value of each period.
            NumFramesDropped = _numFramesDropped.Sample(100.ms(), schedulers.Default);
            NumFramesReceived = numFramesReceivedProp.Sample(100.ms(), schedulers.Default);
            FrameTime = _frameTimeObs.Sample(100.ms(), schedulers.Default);

            _statCheckWindow = 1.s();
            // Once per window, current and previous totals of dropped and received frames are
            // paired. CombineLatest runs DoStatCheck when either stream ticks, and the trailing
            // Subscribe keeps this pipeline alive until Dispose.
            _statCheckObs = _numFramesDropped.Sample(_statCheckWindow, schedulers.Default).PairWithPrevious()
                .CombineLatest(numFramesReceivedProp.Sample(_statCheckWindow, schedulers.Default).PairWithPrevious(),
                    (d, r) =>
                    {
                        DoStatCheck(d.current, r.current, d.previous, r.previous);
                        return global::System.Reactive.Unit.Default;
                    }).Subscribe();

            const int sampleTime = 100;
            // Groups frame times into 100 ms lists. One shared buffer feeds both the average frame
            // time and the hardware monitor.
            var batches =
                _frameTimeObs.Buffer(sampleTime.ms(), schedulers.Default).Publish().RefCount();
            _averageTimePerFrameProp = FrameRateMeasurement
                .CreateAvgFrameTime(1.s(), batches).Publish()
                .RefCount();
            // This subscription keeps the batches flowing even when nobody observes
            // AverageTimePerFrame.
            _hardwareDataMonitorObs = batches.Subscribe(v => { _hardwareDataMonitor.OnBatchReceived(v); });
        }

        private void DoStatCheck(int numFramesDropped, int numFramesReceived, int lastNumFramesDropped,
            int lastnumFramesReceived)
        {
            // Works on the change within the window, not on the totals. For example, dropped 10→13
            // and received 100→140 gives 3/40 = 7.5%, which is above the 5% limit and logs a
            // warning.
            double framesDroppedThisWindow = numFramesDropped - lastNumFramesDropped;
            double framesReceivedThisWindow = numFramesReceived - lastnumFramesReceived;
            var framesDroppedFraction =
                (framesDroppedThisWindow / (framesReceivedThisWindow ))
                .Clamp(0, 1);

            const double limit = 0.05;
            if (framesDroppedFraction > limit)
            {
                Log.Video.Warn(
                    $"Frame dropping during last {_statCheckWindow.TotalSeconds:0.00}s is {framesDroppedFraction:0.0%}, above limit of {limit:0.0%}, dropped {framesDroppedThisWindow}, received {framesReceivedThisWindow}");
            }
        }

        /// <summary>
        /// Runs under SyncRoot. The flag is set in finally, so a dispose step that throws is not
        /// retried, and any steps after it are skipped.
        /// </summary>
        public virtual void Dispose()
        {
            lock (SyncRoot)
            {
                if (_isDisposed) return;
                try
                {
                    _hardwareDataMonitorObs.Dispose();
                    _frameTimeObs.Dispose();
                    _statCheckObs.Dispose();
                    _numFramesDropped.Dispose();
                    Queue.Dispose();
                }
                finally
                {
                    _isDisposed = true;
                }
            }
        }

        /// <summary>
        /// Callers hold SyncRoot, because the flag is written under that lock.
        /// </summary>
        protected void CheckDisposed()
        {
            if (_isDisposed) throw new ObjectDisposedException(nameof(VideoSinkPoolBase));
        }

        /// <summary>
        /// Implementations take over the passed reference. They must return FramePushedToConsumer
        /// or FramePushedToRingBuffer, because FrameReceived throws on any other value.
        /// </summary>
        protected abstract FrameHandlingResultEnum HandleNewFrame([NotNull] IRef<IVideoFrame> videoFrame, bool canDelayCopy = false);

        /// <summary>
        /// On success the reference passes to HandleNewFrame. On any exception the frame is counted
        /// as dropped and disposed here before the exception is rethrown.
        /// </summary>
        public void FrameReceived(IRef<IVideoFrame> videoFrame, bool canDelayCopy)
        {
            lock (SyncRoot)
            {
                TimeSpan time;
                try
                {
                    CheckDisposed();
                    // Once a stop configuration exists, a frame is rejected with
                    // VideoSinkClosedException when the queue already covers the capture interval.
                    // The catch block then counts it and disposes it.
                    if (_stopConfiguration != null)
                    {
                        lock (Queue)
                        {
                            if (_stopConfiguration.ShouldStop(Queue.CurrentTimeInterval))
                            {
                                throw new VideoSinkClosedException();
                            }
                        }
                    }

                    // The time is read before HandleNewFrame, because the handler may dispose the
                    // reference.
                    time = videoFrame.Value.MediaTimeStart;
                    var result = HandleNewFrame(videoFrame, canDelayCopy);

                    switch (result)
                    {
                        case FrameHandlingResultEnum.FramePushedToConsumer:
                            break;
                        // The frame was queued but the consumer was not notified, so it counts
                        // toward the dropped total.
                        case FrameHandlingResultEnum.FramePushedToRingBuffer:
                            FramesDropped(1); 
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                catch (Exception)
                {
                    FramesDropped(1);
                    videoFrame.Dispose();
                    throw;
                }

                // Only frames that got through without an exception reach this point. Failed
                // frames therefore affect neither the received count nor the stop trigger.
                _frameTimeObs.OnNext(time);
                _stopConfiguration?.UpdateStopTrigger(time);

            }
        }

        /// <summary>
        /// A dropped frame is still queued through HandleNewFrame using a shared reference, while
        /// the using block releases the caller's reference. The counter is incremented first, and
        /// the handler's result is ignored, so a FramePushedToRingBuffer result is not counted
        /// twice.
        /// </summary>
        public void FrameDropped(IRef<IVideoFrame> videoFrame)
        {
            using (videoFrame)
            {
                lock (SyncRoot)
                {
                    CheckDisposed();
                    _numFramesDropped.OnNext(_numFramesDropped.Value + 1);
                    HandleNewFrame(videoFrame.Share());
                }
            }
        }

        /// <summary>
        /// Zero returns before locking or checking disposal. The sum is computed as uint and then
        /// cast to int.
        /// </summary>
        public void FramesDropped(uint num)
        {
            if (num == 0) return;
            lock (SyncRoot)
            {
                CheckDisposed();
                _numFramesDropped.OnNext((int)(_numFramesDropped.Value + num));
            }
        }

        public IObservable<int> NumFramesReceived { get; }
        public IObservable<int> NumFramesDropped { get; }

        /// <summary>
        /// Copies a snapshot of the queue under the Queue lock, then filters it while still holding
        /// SyncRoot. Frames are kept when their buffers are valid and their start time lies within
        /// the interval, ends inclusive. They come back sorted, each as a new shared reference the
        /// caller must dispose. For example, the interval [2s,3s] over frames at 1.9, 2.0, 3.0 and
        /// 3.1 s returns the frames at 2.0 and 3.0 s.
        /// </summary>
        public IRef<IVideoFrame>[] GetFramesFromQueue(TimeInterval timeInterval)
        {
            if (timeInterval.Start > timeInterval.End) throw new ArgumentException("Start must not be greater than stop.");
            var validFrames = new List<IRef<IVideoFrame>>();
            lock (SyncRoot)
            {
                CheckDisposed();
                lock (Queue)
                {
                    validFrames = Queue.ToList();
                }

                var framesInFrameBuffer = validFrames
                    .Where(a => a.Value.Image.Buffers.AllValid())
                    .Where(frame =>
                        frame.Value.MediaTimeStart >= timeInterval.Start &&
                        frame.Value.MediaTimeStart <= timeInterval.End)
                    .OrderBy(frame => frame.Value.MediaTimeStart)
                    .Select(v => v.Share())
                    .ToArray();

                // An empty match is logged as an error, and an empty array is returned rather than
                // null.
                if (!framesInFrameBuffer.Any())
                {
                    Log.Video.Error($"Video buffer has no frames for interval [{timeInterval}]!");
                    return framesInFrameBuffer;
                }

                var start = framesInFrameBuffer.First().Value.MediaTimeStart;
                var end = framesInFrameBuffer.Last().Value.MediaTimeStart;
                var dur = end - start;
                if (dur.TotalSeconds < 0)
                {
                    Log.Video.Error($"Duration [{dur}] was negative.");
                }

                Log.Video.Debug($"Video buffer stats. Start: [{start}] End: [{end}] Duration: [{dur}]");
                return framesInFrameBuffer;
            }
        }

        public IMediaSinkConsumer Consumer { get => _consumer; set => _consumer = value; }
        public IObservable<TimeSpan> AverageTimePerFrame => _averageTimePerFrameProp;
        public IObservable<TimeSpan> FrameTime { get; }

        /// <summary>
        /// Takes only the Queue lock and does not check disposal.
        /// </summary>
        public TimeInterval GetRingBufferTimeInterval()
        {
            lock (Queue)
            {
                return Queue.CurrentTimeInterval;
            }
        }
        /// <summary>
        /// Works in three phases. First it installs the configuration under the locks and seeds it
        /// with the current buffer end. It then awaits outside the locks, so incoming frames can
        /// keep driving the trigger. Finally it collects the interval's frames. A second call
        /// throws, even after cancellation, because the configuration stays installed.
        /// </summary>
        public async Task<IRef<IVideoFrame>[]> Stop(IStopConfiguration stopConfiguration, CancellationToken ct = default)
        {
            ArgumentNullException.ThrowIfNull(stopConfiguration, nameof(stopConfiguration));
            lock (SyncRoot)
            {
                if (_stopConfiguration != null)
                    throw new InvalidOperationException("VideoSinkPoolBase already has a stop configuratino");
                _stopConfiguration = stopConfiguration;

                lock (Queue)
                {
                    // Seeding with the buffer end makes progress count from content that is
                    // already buffered, not from zero.
                    _stopConfiguration.UpdateStopTrigger(Queue.CurrentTimeInterval.End);
                }
            }

            await stopConfiguration.AwaitStop(ct);


            lock (SyncRoot)
            {
                // Monitor locks are reentrant, so GetFramesFromQueue can take SyncRoot again here.
                return GetFramesFromQueue(stopConfiguration.IntervalToCapture);
            }
            
        }


    }

    /// <summary>
    /// Completes its stop task when a reported frame time reaches the end of IntervalToCapture, and
    /// reports progress toward that end along the way.
    /// </summary>
    public sealed class StopConfigurationFromInterval : IStopConfiguration
    {
        private readonly TaskCompletionSource<global::System.Reactive.Unit> _tcs;
        private readonly IProgress<double> _progress;
        /// <summary>
        /// The first time passed to UpdateStopTrigger, fixed as the zero point for progress.
        /// </summary>
        private TimeSpan? _progressOffset;
        private readonly IProgress<TimeSpan> _progressDuration;

        public StopConfigurationFromInterval(TimeInterval timeInterval, IProgress<TimeSpan> progressDuration = null, IProgress<double> progress = null)
        {
            IntervalToCapture = timeInterval;
            _progressDuration = progressDuration;
            _progress = progress;
            _tcs = new TaskCompletionSource<global::System.Reactive.Unit>();
        }

        /// <summary>
        /// With an end of 10s and a first time of 4s, the offset is 4s. A later time of 7s gives a
        /// total of 6s, an elapsed time of 3s, 3s remaining and a progress of 0.5. Both reports
        /// happen only when the fraction progress is set, and a time of 10s or more completes the
        /// task.
        /// </summary>
        public void UpdateStopTrigger(TimeSpan time)
        {
            if (_progressOffset == null) _progressOffset = time;

            if (_progress != null)
            {
                var totalDuration = IntervalToCapture.End - _progressOffset.Value;
                var elapsedDuration = time - _progressOffset.Value;
                var remainingDuration = totalDuration - elapsedDuration;
                _progressDuration?.Report(remainingDuration);
                _progress?.Report(elapsedDuration.TotalSeconds/totalDuration.TotalSeconds);
            }

            if (time >= IntervalToCapture.End)
                _tcs?.TrySetResult(global::System.Reactive.Unit.Default);
        }

        public TimeInterval IntervalToCapture { get; }

        public async Task AwaitStop(CancellationToken ct)
        {
            // The registration is released after the await. If cancellation comes first, the task
            // is cancelled and the await throws.
            using var a = ct.Register(() => _tcs.TrySetCanceled());
            await _tcs.Task;
        }

        /// <summary>
        /// A default interval never stops the sink. Otherwise stopping depends on whether the
        /// queue's current interval spans the capture interval.
        /// </summary>
        public bool ShouldStop(TimeInterval currentTimeInterval)
        {
            return IntervalToCapture != default && currentTimeInterval.Spans(IntervalToCapture);

        }
    }

    /// <summary>
    /// Copies each incoming frame into a pooled image and queues the copy. The incoming reference
    /// is released when HandleNewFrame finishes.
    /// </summary>
    public abstract class VideoSinkPoolCopying : VideoSinkPoolBase, IVideoSinkPoolCopying
    {
        /// <summary>
        /// Set by the concrete subclass constructors. HandleNewFrame calls ReleaseOld on it, so it
        /// has to be assigned.
        /// </summary>
        protected IPoolSizeStrategyPurging _sizeStrategy;
        private readonly NativeImageRefPool _imagePoolBitmap;
        private bool _isDisposed;
        private readonly NativeImageCompressedRefPool _imagePoolCompressed;

        protected VideoSinkPoolCopying([NotNull] NativeImageBaseAllocator imageAllocator,
            [NotNull] NativeCompressedImageAllocator compressedImageAllocator,
            string name, [NotNull] ISchedulers schedulers) : base(imageAllocator, name, schedulers)
        {
            if (imageAllocator == null) throw new ArgumentNullException(nameof(imageAllocator));
            _imagePoolBitmap = new NativeImageRefPool(imageAllocator);
            _imagePoolCompressed = new NativeImageCompressedRefPool(compressedImageAllocator);
        }

        /// <summary>
        /// The pools are disposed before base.Dispose, and the base still runs if a pool's Dispose
        /// throws.
        /// </summary>
        public override void Dispose()
        {
            if (_isDisposed) return;
            try
            {
                _imagePoolBitmap.Dispose();
                _imagePoolCompressed.Dispose();
            }
            finally
            {
                base.Dispose();
                _isDisposed = true;
            }
        }

        /// <summary>
        /// The copy is enqueued. If the queue does not report FramePushedToConsumer, the method
        /// returns early, skipping both the consumer notification and ReleaseOld. Otherwise the
        /// consumer gets an extra share, and old frames are trimmed outside the Queue lock.
        /// </summary>
        protected override FrameHandlingResultEnum HandleNewFrame(IRef<IVideoFrame> videoFrameRef, bool canDelayCopy = false)
        {
            if (videoFrameRef == null) throw new ArgumentNullException(nameof(videoFrameRef));
            using (videoFrameRef)
            {
                CheckDisposed();
                IRef<IVideoFrame> share;
                share = AllocateCopy(videoFrameRef);

                lock (Queue)
                {
                    var req = Queue.Enqueue(share);
                    if (req != FrameHandlingResultEnum.FramePushedToConsumer) return req;
                }
   
                (Consumer?.VideoPresenter as IVideoPresenterFramePush)?.NotifyNewFrame(share.Share(), true);
            }

            _sizeStrategy.ReleaseOld();
            return FrameHandlingResultEnum.FramePushedToConsumer;
        }

        /// <summary>
        /// Pre-allocates into the bitmap pool while holding the Queue lock.
        /// </summary>
        public void PreAllocate(int count, NativeImageSize imageSize)
        {
            lock (Queue) _imagePoolBitmap.PreAllocate(count, imageSize);
        }

        /// <summary>
        /// The compressed pool is used only when the pixel format is compressed and the image
        /// really is a NativeCompressedImage, sized by its compressed size. All other frames use
        /// the bitmap pool and the image size. If the copy fails, the new frame is disposed and the
        /// exception reaches FrameReceived, which counts it as dropped.
        /// </summary>
        private Ref<VideoFrame> AllocateCopy(IRef<IVideoFrame> videoFrame)
        {
            Ref<NativeImageBase> GetImage()
            {
                if (videoFrame.Value.MediaType.VideoFormat.PixelFormat ==
                    VideoPixelFormatEnum.CompressedMediaBufferImage)
                    if (videoFrame.Value.Image is NativeCompressedImage i)
                        return _imagePoolCompressed.GetObject(i.CompressedSize);
                return _imagePoolBitmap.GetObject(videoFrame.Value.Image.Size);
            }

            var copy = new VideoFrame(GetImage(), videoFrame.Value.MediaType, videoFrame.Value.MediaTimeStart,
                videoFrame.Value.MediaTimeEnd, videoFrame.Value.ProcessingTransforms, videoFrame.Value.Interlaced);
            try
            {
                ImageAllocator.CopyImage(videoFrame.Value, copy);
            }
            catch
            {
                copy.Dispose();
                throw;
            }

            // Wraps the copy in a reference owned by the caller.
            return copy.Own();
        }
    }

    /// <summary>
    /// A copying sink whose capacity is a fixed number of frames.
    /// </summary>
    public sealed class VideoSinkPoolCopyingConstSize : VideoSinkPoolCopying, IVideoSinkPoolCopyingConstSize
    {
        private readonly ConstantSizeStrategy _sizeStrategyConstSize;

        public VideoSinkPoolCopyingConstSize(NativeImageBaseAllocator imageAllocator,
            NativeCompressedImageAllocator compressedImageAllocator,
            string name,
            ISchedulers schedulers) : base(imageAllocator, compressedImageAllocator, name, schedulers)
        {
            // Both fields point to the same strategy. The base field serves HandleNewFrame, and
            // the typed field serves Resize and Size.
            _sizeStrategy = _sizeStrategyConstSize = new ConstantSizeStrategy(Queue);
        }

        public void Resize(uint bufferFrames)
        {
            lock (SyncRoot)
            {
                CheckDisposed();
                Log.Video.Info($"Resizing Capacity to {bufferFrames} frames");
                _sizeStrategyConstSize.Resize(bufferFrames);

            }
        }

        /// <summary>
        /// Pre-allocates one bitmap per frame of the current capacity. The locks are nested
        /// SyncRoot first, then Queue inside PreAllocate.
        /// </summary>
        public void PreAllocate(NativeImageSize imageSize)
        {
            lock (SyncRoot)
            {
                PreAllocate((int)_sizeStrategyConstSize.Size, imageSize);
            }
        }
    }

    /// <summary>
    /// A copying sink whose capacity is set by a maximum duration instead of a frame count.
    /// </summary>
    public sealed class VideoSinkPoolCopyingDurationSize : VideoSinkPoolCopying, IVideoSinkPoolCopyingDurationSize
    {
        private readonly DurationSizeStrategy _sizeStrategyDuration;

        public VideoSinkPoolCopyingDurationSize(NativeImageBaseAllocator imageAllocator,
            NativeCompressedImageAllocator compressedImageAllocator,
            string name,
            ISchedulers schedulers) : base(imageAllocator, compressedImageAllocator, name,
            schedulers)
        {
            _sizeStrategy = _sizeStrategyDuration = new DurationSizeStrategy(Queue);
        }

        public void Resize(TimeSpan maxDuration)
        {
            lock (SyncRoot)
            {
                CheckDisposed();
                Log.Video.Info($"Resizing to {maxDuration}");
                _sizeStrategyDuration.Resize(maxDuration);

            }
        }
    }

    /// <summary>
    /// Enqueues frames without copying, and hands out pooled images through
    /// LockAndPreAllocateBuffers.
    /// </summary>
    public sealed class VideoSinkPoolPreAllocated : VideoSinkPoolBase, IVideoSinkPoolPreAllocate
    {
        /// <summary>
        /// True from LockAndPreAllocateBuffers until its returned handle is disposed; a second lock
        /// attempt in that time throws.
        /// </summary>
        private bool _locked;
        private uint _size;
        private readonly NativeImageRefPool _imagePool;
        private bool _isDisposed;

        public VideoSinkPoolPreAllocated([NotNull] NativeImageBaseAllocator imageAllocator,
            string name,
            [NotNull] ISchedulers schedulers) : base(imageAllocator, name,
            schedulers)
        {
            _imagePool = new NativeImageRefPool(imageAllocator);
        }

        public override void Dispose()
        {
            if (_isDisposed) return;
            try
            {
                _imagePool.Dispose();
            }
            finally
            {
                base.Dispose();
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Checks disposal, so disposing the handle after the sink has been disposed throws
        /// ObjectDisposedException.
        /// </summary>
        private void Unlock()
        {
            lock (SyncRoot)
            {
                CheckDisposed();
                _locked = false;
            }
        }

        /// <summary>
        /// For example, numFrames 3 fills the output array with three pooled images of framesize. A
        /// numFrames of 0 returns an empty array but still locks the sink until the handle is
        /// disposed.
        /// </summary>
        public IDisposable LockAndPreAllocateBuffers(uint numFrames, NativeImageSize framesize,
            out Ref<NativeImageBase>[] images)
        {
            lock (SyncRoot)
            {
                CheckDisposed();
                CheckLocked();

                _size = numFrames;
                _locked = true;

                images = new Ref<NativeImageBase>[_size];

                for (var i = 0; i < _size; i++)
                {
                    var o = _imagePool.GetObject(framesize);
                    images[i] = o;
                }

                return Disposable.Create(Unlock);
            }
        }

        /// <summary>
        /// The queue keeps the passed reference itself, and the consumer gets an extra share along
        /// with the caller's canDelayCopy. No size strategy trims the queue here.
        /// </summary>
        protected override FrameHandlingResultEnum HandleNewFrame(IRef<IVideoFrame> videoFrame, bool canDelayCopy = false)
        {
            if (videoFrame == null) throw new ArgumentNullException(nameof(videoFrame));

            lock (Queue)
            {
                var req = Queue.Enqueue(videoFrame);
                if (req != FrameHandlingResultEnum.FramePushedToConsumer)
                    return req;
            }

            (Consumer?.VideoPresenter as IVideoPresenterFramePush)?.NotifyNewFrame(videoFrame.Share(), canDelayCopy);
            
            return FrameHandlingResultEnum.FramePushedToConsumer;
        }

        /// <summary>
        /// Called under SyncRoot by LockAndPreAllocateBuffers.
        /// </summary>
        private void CheckLocked()
        {
            if (_locked) throw new InvalidOperationException("VideoSinkPoolBase is locked");
        }



    }
}
