/*
 * Delivers frames by polling on a dedicated thread instead of a native callback. Start launches
 * RetrieveImageLoop on a single-thread scheduler and blocks for up to five seconds until a start
 * result is posted to _startRet. It converts an error result into an exception and a missed
 * deadline into a TimeoutException. RetrieveImage creates an image, blocks in fc2RetrieveBuffer,
 * lets the strategy accept or reject the frame, and passes accepted frames to the scope's handler.
 * The image is destroyed afterwards on every exit path.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Video.Core;
using MelraLin.Video.PointGrey.Error;
using MelraLin.Video.PointGrey.Interop;
using static MelraLin.Video.PointGrey.Interop.FlyCapture2_C;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using TelnoRen.Utilities.Time;

namespace MelraLin.Video.PointGrey;

internal sealed partial class AcquisitionPoll : IAcquisition
{
    readonly Throttler _logThrottler = new Throttler(null, 1.s());
    readonly Ref<IPrecisionClock> _clock;
    readonly PointGreyContextHandle _pContext;
    readonly CancellationTokenSource _retrieveCts;
    readonly object _retrieveLock = new object();
    readonly SingleThreadTaskScheduler _retrieveTaskScheduler;
    /// <summary>
    /// Start waits on this value and throws through PointGreyError if it is not a success code.
    /// </summary>
    readonly BlockingValue<fc2Error> _startRet = new BlockingValue<fc2Error>();
    readonly Common.ITimeStampingStrategy<fc2TimeStamp> _timestampStrategy;
    readonly Ref<IVideoBufferPool> _videoBufferPool;
    readonly PointGreyAcquisitionScope.ReceivedFrameDelegate _handleNewFrame;
    bool _isDisposed;
    Task _retrieveTask;
    /// <summary>
    /// Start returns this once the start result has arrived.
    /// </summary>
    TimeSpan _startTime;

    public AcquisitionPoll(PointGreyContextHandle pContext, Common.ITimeStampingStrategy<fc2TimeStamp> timestampStrategy, Ref<IPrecisionClock> clock,
        Ref<IVideoBufferPool> videoBufferPoolRef,
        PointGreyAcquisitionScope.ReceivedFrameDelegate handleNewFrame)
    {
        _pContext = pContext ?? throw new ArgumentNullException(nameof(pContext));
        _timestampStrategy = timestampStrategy ?? throw new ArgumentNullException(nameof(timestampStrategy));
        _clock = clock;
        _videoBufferPool = videoBufferPoolRef;
        _handleNewFrame = handleNewFrame ?? throw new ArgumentNullException(nameof(handleNewFrame));


        // One named MTA thread, so blocking retrieve calls never occupy thread-pool threads.
        _retrieveTaskScheduler = new SingleThreadTaskScheduler(name: $"Point Grey Acquisition",
            apartmentState: ApartmentState.MTA);

        _retrieveCts = new CancellationTokenSource();
    }

    ~AcquisitionPoll() => Dispose(false);

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Poll mode applies the config unchanged.
    /// </summary>
    public fc2Config SetConfig(fc2Config config) => config;

    public TimeSpan Start()
    {
        // LongRunning on the custom scheduler; _retrieveCts provides the token for cancelling the
        // loop.
        _retrieveTask = Task.Factory.StartNew(RetrieveImageLoop, _retrieveCts.Token, TaskCreationOptions.LongRunning,
            _retrieveTaskScheduler);

        try
        {
            // The temporary token source cancels after five seconds. That cancellation surfaces as
            // OperationCanceledException and is rethrown below as a timeout.
            PointGreyError.ThrowExceptionForError(_startRet.GetValue(new CancellationTokenSource(5.s()).Token));
        }
        catch (OperationCanceledException)
        {
            throw new TimeoutException("Timeout while waiting for image loop start");
        }

        return _startTime;
    }

    unsafe void RetrieveImage()
    {
        // The image struct lives on this method's stack, so the pointer passed to the handler is
        // valid only until this call returns.
        fc2Image image = default;
        fc2Image* pImage = &image;

        try
        {
            PointGreyError.ThrowExceptionForError(FlyCapture2_C.fc2CreateImage(pImage));

            // Blocks until the camera hands over a buffer; Configure sets grabTimeout to -1
            // (infinite).
            PointGreyError.ThrowExceptionForError(FlyCapture2_C.fc2RetrieveBuffer(_pContext, pImage));

            if (!_timestampStrategy.ImageEvent())
                return;

            // Unlike callback mode, the clock is read only after the strategy has accepted the
            // frame.
            var time = (TimeSpan?)_clock.Value.GetTimeSpan();

            _handleNewFrame(pImage, time.Value);
        }
        catch (ReferenceCounterDisposedException)
        {
            //ignore
        }
        finally
        {
            // Runs on every exit, including the early return for a rejected frame. The data the
            // handler saw is released here.
            PointGreyError.ThrowExceptionForError(FlyCapture2_C.fc2DestroyImage(pImage));
        }
    }
}
