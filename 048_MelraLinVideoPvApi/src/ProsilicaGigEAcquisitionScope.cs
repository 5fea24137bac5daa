/*
 * Runs one continuous capture session on an opened Prosilica GigE camera. The constructor sizes
 * the buffer pool, locks the region size, starts capture, queues a batch of native frames and
 * starts acquisition. Each queued frame is pinned and recorded in a dictionary keyed by its pinned
 * address. The native callback looks that address up, timestamps the frame and pushes it onto a
 * subject, which is observed on the task pool and batched every sixtieth of a second. Each batch
 * tops the native queue back up and hands frames to the buffer pool, while any unexpected status
 * reports the whole batch through the error callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Video.Common;
using MelraLin.Video.Common.Buffering;
using MelraLin.Video.Core;
using MelraLin.Video.PvApi.Error;
using MelraLin.Video.PvApi.Interop;
using IVideoFrame = MelraLin.Video.Core.IVideoFrame;
using VideoException = MelraLin.Video.Core.VideoException;
using Lock = System.Threading.Lock;
using MotionCatalyst.Logging;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using TelnoRen.Utilities.Time;

namespace MelraLin.Video.PvApi;

public sealed partial class ProsilicaGigEAcquisitionScope : ICameraAcquisitionScope, IDisposable
{
    /// <summary>
    /// Lower bound on queued native frames, so slow cameras still get at least this many.
    /// </summary>
    private const int MinimumFramesToEnqueue = 20;

    /// <summary>
    /// Because this is static, all instances share it, and only the first callback thread to run in
    /// the process gets renamed.
    /// </summary>
    private static bool _hasSetCallbackThreadName;

    private readonly ProsilicaGigECameraOpenScope _cameraOpenScope;
    private readonly IPrecisionClock _clock;
    private readonly Action<Exception> _errorCallback;
    /// <summary>
    /// Holding the callback delegate in a field keeps one instance reachable for the scope's whole
    /// life, which a delegate given to native code needs.
    /// </summary>
    private readonly tFrameCallback _frameCallback;
    private readonly int _framesToEnqueue;
    private readonly MelraLin.Video.Core.NativeImageSize _imageSize;
    private readonly IDisposable _receiveFramesSubscription;
    private readonly ITimeStampingStrategy<tFrame> _timestampStrategy;
    private readonly VideoSourceProsilicaGigE _videoSource;
    private bool _isDisposed;
    /// <summary>
    /// Checked together with _isDisposed before each batch; when either is set, the batch's images
    /// are released and nothing is queued.
    /// </summary>
    private volatile bool _stoppingAcquisition;
    internal readonly Ref<IVideoBufferPool> _videoBufferPool;
    /// <summary>
    /// Maps each pinned frame address, which is the pointer the native callback receives, to the
    /// pin and image share that must stay alive until the frame comes back.
    /// </summary>
    private readonly Dictionary<nint, EnqueuedFrame> _enqueuedBuffers = new Dictionary<nint, EnqueuedFrame>();
    private readonly ThreadSafeCounter _queueCounter = new ThreadSafeCounter(0L);
    private readonly Subject<ReceivedFrame> _receivedFrames = new Subject<ReceivedFrame>();
    private readonly Lock _syncRoot = new Lock();

    public ProsilicaGigEAcquisitionScope(
        ProsilicaGigECameraOpenScope cameraOpenScope,
        VideoSourceProsilicaGigE videoSource,
        Ref<IVideoBufferPool> videoBufferPoolRef,
        IPrecisionClockFactory clock,
        TimeSpan bufferingTime,
        bool useSystemClockTimestamping,
        Action<Exception> errorCallback
    )
    {
        ArgumentNullException.ThrowIfNull(videoSource);

        _cameraOpenScope =
            cameraOpenScope ?? throw new ArgumentNullException(nameof(cameraOpenScope));
        _videoSource = videoSource;
        BufferingTime = bufferingTime;
        _videoBufferPool = videoBufferPoolRef;
        _errorCallback = errorCallback ?? throw new ArgumentNullException(nameof(errorCallback));
        _frameCallback = FrameCallback;

        _clock = clock.CreateClock(highPrecision: true);
        if (useSystemClockTimestamping)
        {
            _timestampStrategy = new SystemTimeWhenFrameReceivedTimestampStrategy<tFrame>();
        }
        else
        {
            _timestampStrategy = new ProsilicaTimestampingStrategy(
                _clock,
                cameraOpenScope.Handle
            );
        }
        // Holding the lock for the whole setup makes any batch handler that fires meanwhile wait
        // until construction ends.
        using var _ = _syncRoot.EnterScope();
        try
        {
            _stoppingAcquisition = false;

            // Zero, negative or infinite rates are rejected because they would give a meaningless
            // pool size below.
            if (
                _cameraOpenScope.GetCurrentSettingsMaxFps() <= 0
                || double.IsInfinity(_cameraOpenScope.GetCurrentSettingsMaxFps())
            )
            {
                throw new InvalidOperationException(
                    $"maxFps is {_cameraOpenScope.GetCurrentSettingsMaxFps()}"
                );
            }

            // Pool capacity is the number of frames expected during the buffering time, rounded
            // up: 100 fps for 2.5 s gives 250.
            var maxBufferSize = (uint)
                Math.Ceiling(_cameraOpenScope.GetCurrentSettingsMaxFps() * bufferingTime.TotalSeconds);

            // Once pool is created the size is fixed until it's disposed
            ((IVideoBufferPoolZeroCopy)_videoBufferPool.Value).ResizePoolSize(maxBufferSize);

            // Lock these -- I haven't seen them change when acquiring. We will lock when capturing so client will get errors if there is an attempt to change these
            _cameraOpenScope.RegionWidth.Lock();
            _cameraOpenScope.RegionHeight.Lock();

            // The pixel format value becomes a tImageFormat member name by prefixing eFmt; a value
            // with no matching member makes Enum.Parse throw, which goes to the catch below.
            var imagePixelFormat = ProsilicaGigEPixelFormatHelper.GetImagePixelFormatApproximate(
                (tImageFormat)
                    Enum.Parse(
                        typeof(tImageFormat),
                        $"eFmt{_cameraOpenScope.PixelFormat.Value}"
                    )
            );

            _imageSize = new MelraLin.Video.Core.NativeImageSize(
                new MelraLin.Utils.Types.Size(
                    (int)_cameraOpenScope.RegionWidth.Value,
                    (int)_cameraOpenScope.RegionHeight.Value
                ),
                imagePixelFormat,
                1
            );

            // start the capture before we create and queue a frame and begin acquisition
            // not sure why this is an issue but it is
            _cameraOpenScope.CaptureStart();

            // The queue covers about 250 ms at the camera's top frame rate and never drops below
            // the minimum. A 120 fps maximum gives 0.12 frames per ms, so 30 frames are queued. A
            // 60 fps maximum gives 15, which is raised to 20.
            var framesPerMillisecond =
                _cameraOpenScope.FrameRate.MinMaxIncRange.Max / 1.0.s().TotalMilliseconds;

            var numberOfFramesToEnqueue = (int)
                Math.Ceiling(250.0.ms().TotalMilliseconds * framesPerMillisecond);

            _framesToEnqueue = Math.Max(MinimumFramesToEnqueue, numberOfFramesToEnqueue);

            Log.Video.Info($"Set FramesToEnqueue to {_framesToEnqueue}");

            for (var i = _queueCounter.Counter; i < _framesToEnqueue; i++)
            {
                EnqueueBuffer();
            }

            var pool = TaskPoolScheduler.Default;
            // The native callback only pushes onto the subject; the queue top-up and pool hand-off
            // run on the task pool in time-based groups instead of once per frame.
            _receiveFramesSubscription = _receivedFrames
                .ObserveOn(pool)
                .Buffer((1.0 / 60.0).s())
                .SubCatchLog(HandleNewFrames);

            // The timestamp strategy is called immediately before and after StartAcquisition; keep
            // these three calls in this order.
            _timestampStrategy.BeforeStartCapture();
            _cameraOpenScope.StartAcquisition();
            _timestampStrategy.AfterStartCapture();
        }
        catch (Exception ex)
        {
            // Any setup failure, including a pool that is not an IVideoBufferPoolZeroCopy,
            // releases what was built and rethrows the original exception; a failing cleanup is
            // only logged.
            Log.Video.Warn(ex);

            try
            {
                Dispose(true);
            }
            catch (Exception innerException)
            {
                Log.Video.Error(innerException, "Failed to Dispose after ctor exception");
            }

            throw;
        }
    }

    public TimeSpan BufferingTime { get; }

    public IPrecisionClock Clock => _clock;

    /// <summary>
    /// Finds the frame by its pinned address, removes it and lowers the count. The frame data is
    /// read before the pin is released at the end of the using block. The caller receives the image
    /// reference and must dispose it. An unknown address yields the default tuple.
    /// </summary>
    private (Ref<MelraLin.Video.Core.NativeImage>, tFrame) DequeueBuffer(
        IntPtr pFrame
    )
    {
        lock (_enqueuedBuffers)
        {
            if (
                _enqueuedBuffers.TryGetValue(pFrame, out var enqueuedFrame)
            )
            {
                using (enqueuedFrame.Pin)
                {
                    _enqueuedBuffers.Remove(pFrame);
                    _queueCounter.Decrease();

                    return new(enqueuedFrame.Image, enqueuedFrame.Pin.Obj);
                }
            }
        }

        return default;
    }

    /// <summary>
    /// The caller's image reference is disposed when this method ends, but the dictionary keeps its
    /// own share, so the buffer stays alive while the camera writes into it.
    /// </summary>
    private void EnqueueFrame(Ref<MelraLin.Video.Core.NativeImage> image, tFrameCallback frameCallback)
    {
        using (image)
        {
            var nativeBuffer = image.Value[0];

            // Prepare frame
            var frame = new tFrame();
            frame.Context.Field0 = _cameraOpenScope.Handle.DangerousGetHandle();
            frame.ImageBuffer = (IntPtr)nativeBuffer;
            frame.ImageBufferSize = (uint)nativeBuffer.Size;

            var pinnedFrame = new PinObject<tFrame> { Obj = frame };

            var enqueuedFrame = new EnqueuedFrame(pinnedFrame, image.Share());

            // The entry is added before CaptureQueueFrame, so a callback that arrives right after
            // queueing finds it. If queueing fails, the method throws and the entry stays in the
            // dictionary.
            lock (_enqueuedBuffers)
            {
                _enqueuedBuffers.Add(pinnedFrame.Ptr, enqueuedFrame);

                _queueCounter.Increase();
            }

            var qErr = Pv.CaptureQueueFrame(_cameraOpenScope.Handle, pinnedFrame.Ptr, frameCallback);

            ProsilicaGigEError.ThrowExceptionForError(qErr, "CaptureQueueFrame failed");
        }
    }

    private void FrameCallback(IntPtr pFrame)
    {
        // System time is read first, before any lookup work, so it is as close to the frame's
        // arrival as this callback can get.
        TimeSpan systemTime = _clock.GetTimeSpan();

        _timestampStrategy.ImageEvent();

        (Ref<MelraLin.Video.Core.NativeImage>, tFrame) capturedEvent;
        try
        {
            // A lookup failure is logged and the frame is dropped; nothing is rethrown into the
            // native caller.
            capturedEvent = DequeueBuffer(pFrame);
        }
        catch (Exception innerEx)
        {
            Log.Video.Error(innerEx, "received callback for a frame we do not have in our queue");
            return;
        }

        // The dequeued reference is disposed here, and the ReceivedFrame carries a new share that
        // the batch handler owns.
        using (capturedEvent.Item1)
        {
            TimeSpan? actualTime = _timestampStrategy.GetFrameTime(capturedEvent.Item2, systemTime);

            if (!_hasSetCallbackThreadName)
            {
                Thread.CurrentThread.Name = "ProsilicaGigEAcquisitionScope Frame Callback";
                _hasSetCallbackThreadName = true;
            }

            _receivedFrames.OnNext(
                new ReceivedFrame(capturedEvent.Item1.Share(), capturedEvent.Item2, actualTime)
            );
        }
    }

    /// <summary>
    /// Frees every frame still queued, and on an explicit Dispose also its image reference. A
    /// failure on one frame is logged, and the remaining frames are still freed.
    /// </summary>
    private void FreeAllEnqueuedFrames(bool disposing)
    {
        // The counter drops for each entry, and the dictionary is cleared after the loop, so
        // entries that fail to free are still removed.
        lock (_enqueuedBuffers)
        {
            foreach (var enqueuedFrame in _enqueuedBuffers)
            {
                try
                {
                    enqueuedFrame.Value.Pin.Dispose();
                    if (disposing)
                        enqueuedFrame.Value.Image.Dispose();
                    _queueCounter.Decrease();
                }
                catch (Exception ex)
                {
                    Log.Video.Error(ex);
                }
            }

            _enqueuedBuffers.Clear();
        }
    }

    private void HandleNewFrame(ReceivedFrame receivedFrame)
    {
        // Disposing at the end releases this frame's share whichever switch branch runs; the
        // VideoFrame holds a separate share.
        using var frameImage = receivedFrame.Image; // Manage the lifetime of the image here.

        // Without a received time, the frame time stays zero and a successful frame is skipped
        // below instead of being sent to the pool.
        TimeSpan frameTime = default;
        var pts = TimeSpan.Zero;
        if (receivedFrame.ReceivedTime != null)
        {
            frameTime = receivedFrame.ReceivedTime.Value;
        }

        try
        {
            IVideoFrame frame = new VideoFrame(
                receivedFrame.Image.Share(),
                frameTime,
                pts,
                _videoSource.ImageSettingsTransforms,
                default
            );

            // Lost or missing data is reported to the pool as a dropped frame, and unplugged or
            // cancelled frames are skipped without a report. Any other status is reported as
            // dropped and logged.
            switch (receivedFrame.Frame.Status)
            {
                case tErr.eErrSuccess:
                    if (receivedFrame.ReceivedTime is null)
                    {
                        break;
                    }
                    _videoBufferPool.Value.FrameReceived(frame.Own(), canDelayCopy: true);
                    break;
                case tErr.eErrDataLost:
                case tErr.eErrDataMissing:
                    _videoBufferPool.Value.FrameDropped(frame.Own());
                    break;
                case tErr.eErrUnplugged:
                    break;
                case tErr.eErrCancelled:
                    break;
                default:
                    _videoBufferPool.Value.FrameDropped(frame.Own());
                    Log.Video.Error(FormattableStringFactory.Create("frame.Status was not ok: {0}", receivedFrame.Frame.Status));
                    break;
            }
        }
        catch (VideoBufferPoolClosedException)
        {
            // VideoBufferPool told us they are closed; acknowledge that we are finishing
            _cameraOpenScope.StopAcquisition();
        }
    }

    /// <summary>
    /// Lost or missing data counts as acceptable, so such frames are reported as drops instead of
    /// failing the batch.
    /// </summary>
    internal static bool IsOkFrameStatus(tFrame frame)
    {
        var status = frame.Status;
        return status == tErr.eErrSuccess
            || status == tErr.eErrDataLost
            || status == tErr.eErrDataMissing;
    }

    /// <summary>
    /// Runs on the task pool for each time-based batch, which may be empty; an empty batch still
    /// refills the native queue.
    /// </summary>
    private void HandleNewFrames(IList<ReceivedFrame> receivedFrames)
    {
        try
        {
            using var _ = _syncRoot.EnterScope();
            if (_isDisposed || _stoppingAcquisition)
            {
                foreach (var receivedFrame in receivedFrames)
                {
                    receivedFrame.Image.Dispose();
                }
                return;
            }

            var badFrameStatuses = receivedFrames
                .Where(v => !IsOkFrameStatus(v.Frame))
                .Select(v => v.Frame.Status)
                .ToList();

            // Refilling happens before the frames are handed on; the count already fell by one per
            // dequeued frame, so with a target of 30 and a count of 26 the loop queues 4.
            if (badFrameStatuses.Count == 0)
            {
                for (var i = _queueCounter.Counter; i < _framesToEnqueue; i++)
                {
                    EnqueueBuffer();
                }
            }
            else
            {
                var errorStatus = badFrameStatuses.First();

                // BUGFIX: discard all remaining frames!
                foreach (var receivedFrame in receivedFrames)
                {
                    var frameImage = receivedFrame.Image;
                    frameImage.Dispose();
                }

                // One bad status fails the whole batch. The first bad status found is attached to
                // the exception, and the handlers below pass the exception to the error callback.
                throw new VideoException(
                    "One or more of the received frames did not have OK status"
                ).AddData(errorStatus, "firstBadFrame");
            }

            foreach (var receivedFrame in receivedFrames)
            {
                HandleNewFrame(receivedFrame);
            }
        }
        catch (VideoExceptionProsilicaGigE ex)
            when (ex.GigeError == tErr.eErrUnplugged)
        {
            // An unplugged camera is logged as a warning rather than an error, and both paths
            // report it through the error callback.
            Log.Video.Warn(ex, "Failed");
            _errorCallback(ex);
        }
        catch (Exception ex)
        {
            Log.Video.Error(ex, "Failed");
            _errorCallback(ex);
        }
    }

    #region IDisposable implementation

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    ~ProsilicaGigEAcquisitionScope()
    {
        Dispose(false);
    }

    #endregion

    /// <summary>
    /// Keeps a queued frame's pin and image share together, so both can be released when the frame
    /// returns or when every queued frame is freed.
    /// </summary>
    private readonly struct EnqueuedFrame
    {
        public EnqueuedFrame(PinObject<tFrame> pin, Ref<MelraLin.Video.Core.NativeImage> image)
        {
            Pin = pin;
            Image = image;
        }

        public PinObject<tFrame> Pin { get; }

        public Ref<MelraLin.Video.Core.NativeImage> Image { get; }
    }

    /// <summary>
    /// Carries one frame from the native callback to the batch handler. It holds the frame's image
    /// share, a copy of the native frame with its status, and the strategy's time, which may be
    /// null.
    /// </summary>
    private readonly struct ReceivedFrame
    {
        public ReceivedFrame(Ref<MelraLin.Video.Core.NativeImage> image, tFrame frame, TimeSpan? receivedTime)
        {
            Image = image;
            Frame = frame;
            ReceivedTime = receivedTime;
        }

        public Ref<MelraLin.Video.Core.NativeImage> Image { get; }

        public tFrame Frame { get; }

        public TimeSpan? ReceivedTime { get; }
    }
}
