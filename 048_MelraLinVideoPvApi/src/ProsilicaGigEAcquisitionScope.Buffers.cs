using System;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MotionCatalyst.Logging;

namespace MelraLin.Video.PvApi;

public sealed partial class ProsilicaGigEAcquisitionScope
{
    /// <summary>
    /// Takes one empty image of the acquisition size from the zero-copy pool and queues it with the
    /// camera.
    /// </summary>
    private void EnqueueBuffer()
    {
        var mediaType = ImageMediaType.Cache.CreateCached(
            new ImageFormat(_imageSize.PixelFormat, ColorRange.Full, ColorSpace.UNSPECIFIED),
            _imageSize.Size, false, default(Rational));

        var image = ((IVideoBufferPoolZeroCopy)_videoBufferPool.Value).GetEmptyImage(
            new NativeImageDef(mediaType, _imageSize));

        EnqueueFrame(image, _frameCallback);
    }

    /// <summary>
    /// Stops the acquisition, ends the capture and frees the queued frames. Only an explicit Dispose
    /// releases the managed parts (subscription, subject, clock, its buffer pool reference); the finalizer only frees the
    /// pinned frames.
    /// </summary>
    private void Dispose(bool disposing)
    {
        using var _ = _syncRoot.EnterScope();
        if (_isDisposed)
        {
            return;
        }

        _stoppingAcquisition = true;

        if (disposing)
        {
            try
            {
                _cameraOpenScope.StopAcquisition();
            }
            catch (Exception ex)
            {
                Log.Video.Warn(ex, "StopAcquisition failed");
            }

            try
            {
                _cameraOpenScope.CaptureEnd();
                _cameraOpenScope.ClearQueue();
            }
            catch (Exception ex)
            {
                Log.Video.Warn(ex, "Ending the capture failed");
            }

            _receiveFramesSubscription?.Dispose();
            _receivedFrames.Dispose();
            (_clock as IDisposable)?.Dispose();
            _videoBufferPool.Dispose();

            _cameraOpenScope.RegionWidth.Unlock();
            _cameraOpenScope.RegionHeight.Unlock();
        }

        FreeAllEnqueuedFrames(disposing);
        _isDisposed = true;
    }
}
