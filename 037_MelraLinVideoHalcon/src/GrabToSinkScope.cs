/*
 * Converts each grabbed Halcon frame into a video frame and pushes it into the video buffer pool.
 * HandleImage stamps the frame by mapping its Halcon image time onto the application clock through
 * _clockSync. It wraps the native pixel buffer with the current pixel format and routes the frame
 * to FrameReceived or, when the camera flagged the buffer incomplete, to FrameDropped.
 * Camera-reported underrun increments are then forwarded to the pool separately.
 */
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.Common;
using MelraLin.Video.Common.Buffering;
using MelraLin.Video.Core;
using MelraLin.Video.FFmpeg;
using MelraLin.Win32.Time;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using MelraLin.Collect.Core;
using MelraLin.Utils;
using TelnoRen.Utilities.Ref;
using TelnoRen.Utilities.Time;
using IVideoFrame = MelraLin.Video.Core.IVideoFrame;

namespace MelraLin.Video.Halcon;

public sealed partial class GrabToSinkScope : IDisposable, ICameraAcquisitionScope
{
    private readonly IPrecisionClock _clock;
    private readonly GrabToSinkClockSync _clockSync;
    private readonly Subject<GrabScope.Image> _frames;
    private readonly IDisposable _framesSubscription;
    private readonly DependentCompositeDisposable<GrabScope> _grabScope;
    private readonly ValuedCompositeDisposable<ImagePixelFormatEnum> _pixelFormat;
    private readonly EventLoopScheduler _scheduler;
    private readonly Ref<IVideoBufferPool> _videoBufferPool;
    private readonly VideoSource _videoSource;
    private bool _isDisposed;

    public IPrecisionClock Clock => _clock;

    private void HandleImage(GrabScope.Image obj)
    {
        // The frame is copied into the pool below (canDelayCopy: false), so the grabbed image is
        // released when this handler ends.
        using var halconImage = obj.HalconImage;

        //Get time for frame using a synched clock
        var syncRes = _clockSync.Sync(obj);
        // Returning here leaves the frame unreported; the using above still releases the Halcon
        // image.
        if (syncRes == null) return;

        //Determine frame parameters
        var format = new ImageFormat(_pixelFormat.Value, ColorRange.Limited, ColorSpace.Bt709);
        var imageMediaType = ImageMediaType.Cache.CreateCached(format, obj.Size, false, default);

        //Wrap native frame buffer
        using (var outBuffer = new NativeBufferDummy(obj.BufPtr, (uint)obj.BufSize))
        {
            var frame = new VideoFrame(
                Ref.Own(FFNativeImageHelper.FromBuffer(outBuffer, imageMediaType, swapUv: false)),
                syncRes.Value,
                TimeSpan.Zero,
                _videoSource.ImageSettingsTransforms);
            var vb = _videoBufferPool.Value;
            // Once the pool is closed, its exception is swallowed and the frame is simply not
            // delivered.
            try
            {
                // A null flag, from a camera that does not report it, counts as complete.
                if (obj.IsIncomplete.GetValueOrDefault())
                {
                    vb.FrameDropped(frame.Own<IVideoFrame>());
                }
                else
                {
                    vb.FrameReceived(frame.Own<IVideoFrame>(), false);
                }
            }
            catch (VideoBufferPoolClosedException) { }
        }

        //VBP, from Halcon frame count
        if (obj.NewFramesDropped is { } framesDropped && framesDropped > 0)
            _videoBufferPool.Value.FramesDropped(framesDropped);
    }
}
